// Stand-in for MonoMac's NSGraphicsContext (MonoMac.AppKit): drawing into the image that has the focus
// (NSImage.LockFocus) through a System.Drawing Graphics. The context keeps Cocoa's coordinates: origin
// at the lower left, y up.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MonoMac.AppKit
{
	public enum NSImageInterpolation
	{
		Medium = 4,
	}

	public class NSGraphicsContext
	{
		[ThreadStatic]
		private static Stack<NSGraphicsContext> focusStack;
		private readonly Stack<GraphicsState> savedStates = new Stack<GraphicsState>();
		internal readonly Graphics Graphics;
		internal Color Color = Color.Black;

		private NSGraphicsContext(Bitmap target)
		{
			Graphics = Graphics.FromImage(target);
			Graphics.Transform = new Matrix(1, 0, 0, -1, 0, target.Height);
		}

		/// <summary>The context of the image that has the focus; null when no image has it.</summary>
		public static NSGraphicsContext CurrentContext
		{
			get { return focusStack != null && focusStack.Count > 0 ? focusStack.Peek() : null; }
		}

		internal static void Push(Bitmap target)
		{
			if (focusStack == null)
				focusStack = new Stack<NSGraphicsContext>();
			focusStack.Push(new NSGraphicsContext(target));
		}

		internal static void Pop()
		{
			focusStack.Pop().Graphics.Dispose();
		}

		public NSImageInterpolation ImageInterpolation
		{
			set { Graphics.InterpolationMode = value == NSImageInterpolation.Medium ? InterpolationMode.Bilinear : InterpolationMode.Default; }
		}

		public bool ShouldAntialias
		{
			set { Graphics.SmoothingMode = value ? SmoothingMode.AntiAlias : SmoothingMode.None; }
		}

		public void SaveGraphicsState()
		{
			savedStates.Push(Graphics.Save());
		}

		public void RestoreGraphicsState()
		{
			Graphics.Restore(savedStates.Pop());
		}
	}
}
