// Stand-in for MonoMac's CGImage (MonoMac.CoreGraphics): an image held in a System.Drawing Bitmap. Its raw
// pixels, read from and handed out through a CGDataProvider, are in the one layout the callers use:
// 16 bits a pixel, 5 bits a component, the first bit skipped (NoneSkipFirst), in Quartz's default big-endian
// byte order, each row bytesPerRow long.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MonoMac.CoreGraphics
{
	public enum CGImageAlphaInfo
	{
		NoneSkipFirst = 6,
	}

	public enum CGColorRenderingIntent
	{
		Default = 0,
	}

	public class CGImage : MonoMac.Foundation.NSObject
	{
		internal Bitmap bitmap;
		private readonly int bytesPerRow;

		public CGImage(int width, int height, int bitsPerComponent, int bitsPerPixel, int bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo alphaInfo, CGDataProvider provider, float[] decode, bool shouldInterpolate, CGColorRenderingIntent intent)
		{
			this.bytesPerRow = bytesPerRow;
			int[] argb = new int[width * height];
			byte[] src = provider.bytes;
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int at = y * bytesPerRow + x * 2;
					if (at + 1 >= src.Length)
						continue;
					int v = (src[at] << 8) | src[at + 1];
					argb[y * width + x] = unchecked((int)0xFF000000) | (Expand(v >> 10) << 16) | (Expand(v >> 5) << 8) | Expand(v);
				}
			}
			bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < height; y++)
				Marshal.Copy(argb, y * width, data.Scan0 + y * data.Stride, width);
			bitmap.UnlockBits(data);
		}

		/// <summary>An image over a picture, its pixels handed out with rows of bytesPerRow.</summary>
		internal CGImage(Bitmap bitmap, int bytesPerRow)
		{
			this.bitmap = bitmap;
			this.bytesPerRow = bytesPerRow;
		}

		private static int Expand(int fiveBits)
		{
			fiveBits &= 31;
			return (fiveBits << 3) | (fiveBits >> 2);
		}

		public int Width
		{
			get { return bitmap.Width; }
		}

		public int Height
		{
			get { return bitmap.Height; }
		}

		public CGDataProvider DataProvider
		{
			get
			{
				int width = bitmap.Width, height = bitmap.Height;
				int[] argb = new int[width * height];
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				for (int y = 0; y < height; y++)
					Marshal.Copy(data.Scan0 + y * data.Stride, argb, y * width, width);
				bitmap.UnlockBits(data);
				byte[] pixels = new byte[bytesPerRow * height];
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width && x * 2 + 1 < bytesPerRow; x++)
					{
						int c = argb[y * width + x];
						int v = (((c >> 19) & 31) << 10) | (((c >> 11) & 31) << 5) | ((c >> 3) & 31);
						pixels[y * bytesPerRow + x * 2] = (byte)(v >> 8);
						pixels[y * bytesPerRow + x * 2 + 1] = (byte)v;
					}
				}
				return new CGDataProvider(pixels, 0, pixels.Length);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && bitmap != null)
				bitmap.Dispose();
			bitmap = null;
		}
	}
}
