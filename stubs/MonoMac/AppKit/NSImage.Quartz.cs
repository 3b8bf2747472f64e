// Stand-in for MonoMac's NSImage (MonoMac.AppKit), continued: the members the artwork code calls; an
// image from a file URL or from a CGImage, and Draw (drawInRect:fromRect:operation:fraction:).
using System.Drawing;
using System.Drawing.Drawing2D;
using MonoMac.CoreGraphics;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
	public partial class NSImage
	{
		public NSImage(NSUrl url) : this(url.Path)
		{
		}

		/// <summary>The picture of the CGImage, scaled to size.</summary>
		public NSImage(CGImage image, SizeF size)
		{
			bitmap = NewBitmap(size);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(image.bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			}
		}

		public void Draw(RectangleF rect, RectangleF fromRect, NSCompositingOperation op, float delta)
		{
			DrawInRect(rect, fromRect, op, delta);
		}
	}
}
