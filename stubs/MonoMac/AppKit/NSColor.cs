// Stand-in for MonoMac's NSColor (MonoMac.AppKit): a System.Drawing Color; Set makes it the colour the
// focused image's context strokes with.
using System;
using System.Drawing;

namespace MonoMac.AppKit
{
	public class NSColor : MonoMac.Foundation.NSObject
	{
		private readonly Color color;

		private NSColor(Color color)
		{
			this.color = color;
		}

		public static NSColor FromCalibratedRgba(float red, float green, float blue, float alpha)
		{
			Func<float, int> channel = v => (int)Math.Round(Math.Max(0f, Math.Min(1f, v)) * 255);
			return new NSColor(Color.FromArgb(channel(alpha), channel(red), channel(green), channel(blue)));
		}

		public void Set()
		{
			NSGraphicsContext.CurrentContext.Color = color;
		}
	}
}
