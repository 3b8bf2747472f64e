// Stand-in for MonoMac's NSBezierPath (MonoMac.AppKit): a System.Drawing GraphicsPath used on the
// focused image's context (clip and stroke with the colour last set).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MonoMac.AppKit
{
	public enum NSWindingRule
	{
		NonZero = 0,
		EvenOdd = 1,
	}

	public class NSBezierPath : MonoMac.Foundation.NSObject
	{
		private readonly GraphicsPath path = new GraphicsPath();

		public NSWindingRule WindingRule
		{
			set { path.FillMode = value == NSWindingRule.EvenOdd ? FillMode.Alternate : FillMode.Winding; }
		}

		public void AppendPathWithRoundedRect(RectangleF rect, float xRadius, float yRadius)
		{
			float rx = Math.Min(xRadius, rect.Width / 2), ry = Math.Min(yRadius, rect.Height / 2);
			if (rx <= 0 || ry <= 0)
			{
				path.AddRectangle(rect);
				return;
			}
			path.StartFigure();
			path.AddArc(rect.Right - 2 * rx, rect.Top, 2 * rx, 2 * ry, 270, 90);
			path.AddArc(rect.Right - 2 * rx, rect.Bottom - 2 * ry, 2 * rx, 2 * ry, 0, 90);
			path.AddArc(rect.Left, rect.Bottom - 2 * ry, 2 * rx, 2 * ry, 90, 90);
			path.AddArc(rect.Left, rect.Top, 2 * rx, 2 * ry, 180, 90);
			path.CloseFigure();
		}

		public void AddClip()
		{
			NSGraphicsContext.CurrentContext.Graphics.SetClip(path, CombineMode.Intersect);
		}

		public void Stroke()
		{
			NSGraphicsContext context = NSGraphicsContext.CurrentContext;
			// The pen is always one unit wide; AppKit strokes with the path's LineWidth, which
			// this stub lacks.
			using (Pen pen = new Pen(context.Color, 1f))
				context.Graphics.DrawPath(pen, path);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				path.Dispose();
		}
	}
}
