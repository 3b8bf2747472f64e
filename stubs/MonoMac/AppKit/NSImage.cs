// Stand-in for MonoMac's NSImage and NSBitmapImageRep (MonoMac.AppKit): an image held in a
// System.Drawing Bitmap (libgdiplus). LockFocus makes it the target of NSGraphicsContext drawing;
// setting Size scales the picture to the new size.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace MonoMac.AppKit
{
	public enum NSCompositingOperation
	{
		Copy = 1,
		SourceOver = 2,
	}

	public class NSImageRep : MonoMac.Foundation.NSObject
	{
	}

	public class NSBitmapImageRep : NSImageRep
	{
		private readonly Bitmap bitmap;

		internal NSBitmapImageRep(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}

		public int PixelsWide
		{
			get { return bitmap.Width; }
		}

		public int PixelsHigh
		{
			get { return bitmap.Height; }
		}
	}

	public partial class NSImage : MonoMac.Foundation.NSObject
	{
		private Bitmap bitmap;

		/// <summary>An unreadable file gives an image that is not valid, as in Cocoa.</summary>
		public NSImage(string fileName)
		{
			try
			{
				using (Image picture = Image.FromFile(fileName))
					bitmap = new Bitmap(picture);
			}
			catch (Exception)
			{
				bitmap = null;
			}
		}

		/// <summary>Bytes that are no image give an image that is not valid, as in Cocoa.</summary>
		public NSImage(MonoMac.Foundation.NSData data)
		{
			try
			{
				using (System.IO.MemoryStream stream = new System.IO.MemoryStream(data.bytes))
				using (Image picture = Image.FromStream(stream))
					bitmap = new Bitmap(picture);
			}
			catch (Exception)
			{
				bitmap = null;
			}
		}

		public NSImage(SizeF size)
		{
			bitmap = NewBitmap(size);
		}

		public bool IsValid
		{
			get { return bitmap != null; }
		}

		public SizeF Size
		{
			get { return bitmap == null ? SizeF.Empty : new SizeF(bitmap.Width, bitmap.Height); }
			set
			{
				Bitmap scaled = NewBitmap(value);
				if (bitmap != null)
				{
					using (Graphics g = Graphics.FromImage(scaled))
					{
						g.InterpolationMode = InterpolationMode.HighQualityBicubic;
						g.DrawImage(bitmap, new Rectangle(0, 0, scaled.Width, scaled.Height));
					}
					bitmap.Dispose();
				}
				bitmap = scaled;
			}
		}

		public NSImageRep[] Representations()
		{
			return bitmap == null ? new NSImageRep[0] : new NSImageRep[] { new NSBitmapImageRep(bitmap) };
		}

		public void LockFocus()
		{
			if (bitmap == null)
				throw new InvalidOperationException("NSImage has no picture to draw into");
			NSGraphicsContext.Push(bitmap);
		}

		public void UnlockFocus()
		{
			NSGraphicsContext.Pop();
		}

		/// <summary>Draws srcRect of this image (Cocoa coordinates, y up) into dstRect of the focused image.</summary>
		public void DrawInRect(RectangleF dstRect, RectangleF srcRect, NSCompositingOperation op, float delta)
		{
			Graphics g = NSGraphicsContext.CurrentContext.Graphics;
			RectangleF src = new RectangleF(srcRect.X, bitmap.Height - srcRect.Bottom, srcRect.Width, srcRect.Height);
			using (ImageAttributes attributes = new ImageAttributes())
			using (Matrix saved = g.Transform)
			{
				attributes.SetColorMatrix(new ColorMatrix { Matrix33 = delta });
				g.CompositingMode = op == NSCompositingOperation.Copy ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
				// A unit square mapped onto dstRect with the picture's top row at its top (y up); libgdiplus
				// applies the context's transform to this form of DrawImage, not to the one taking corners.
				g.TranslateTransform(dstRect.Left, dstRect.Bottom);
				g.ScaleTransform(dstRect.Width, -dstRect.Height);
				g.DrawImage(bitmap, new Rectangle(0, 0, 1, 1), src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel, attributes);
				g.Transform = saved;
			}
		}

		private static Bitmap NewBitmap(SizeF size)
		{
			return new Bitmap(Math.Max(1, (int)Math.Ceiling(size.Width)), Math.Max(1, (int)Math.Ceiling(size.Height)), PixelFormat.Format32bppArgb);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && bitmap != null)
				bitmap.Dispose();
			bitmap = null;
		}
	}
}
