// Stand-in for MonoMac's NSAffineTransform (MonoMac.Foundation): a System.Drawing Matrix; each step
// applies before the ones already in it, and Concat applies it before the focused context's transform.
using System.Drawing.Drawing2D;
using MonoMac.AppKit;

namespace MonoMac.Foundation
{
	public class NSAffineTransform : NSObject
	{
		private readonly Matrix matrix = new Matrix();

		public void Translate(float deltaX, float deltaY)
		{
			matrix.Translate(deltaX, deltaY, MatrixOrder.Prepend);
		}

		public void RotateByDegrees(float angle)
		{
			matrix.Rotate(angle, MatrixOrder.Prepend);
		}

		public void Concat()
		{
			NSGraphicsContext.CurrentContext.Graphics.MultiplyTransform(matrix, MatrixOrder.Prepend);
		}
	}
}
