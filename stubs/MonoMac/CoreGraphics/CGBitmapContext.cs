// Stand-in for MonoMac's CGBitmapContext (MonoMac.CoreGraphics): drawing into a new picture of the given
// size through System.Drawing, in Quartz's coordinates (origin at the lower left, y up). It keeps the row
// length it was made with, so the image it gives back hands out its pixels in the same layout (CGImage).
// The callers pass no memory of their own (data is null).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace MonoMac.CoreGraphics
{
	public class CGBitmapContext : MonoMac.Foundation.NSObject
	{
		private Bitmap bitmap;
		private readonly int bytesPerRow;

		public CGBitmapContext(byte[] data, int width, int height, int bitsPerComponent, int bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
		{
			this.bytesPerRow = bytesPerRow;
			bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(Color.Black);
		}

		public void DrawImage(RectangleF rect, CGImage image)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
			using (ImageAttributes edges = new ImageAttributes())
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.PixelOffsetMode = PixelOffsetMode.HighQuality;
				edges.SetWrapMode(WrapMode.TileFlipXY);
				Rectangle target = Rectangle.Round(new RectangleF(rect.X, bitmap.Height - rect.Bottom, rect.Width, rect.Height));
				g.DrawImage(image.bitmap, target, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, edges);
			}
		}

		/// <summary>A copy of what has been drawn so far.</summary>
		public CGImage ToImage()
		{
			return new CGImage(new Bitmap(bitmap), bytesPerRow);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && bitmap != null)
				bitmap.Dispose();
			bitmap = null;
		}
	}
}
