// Stand-in for MonoMac's CGColorSpace (MonoMac.CoreGraphics): the device RGB space, the only one asked for.
namespace MonoMac.CoreGraphics
{
	public class CGColorSpace : MonoMac.Foundation.NSObject
	{
		private CGColorSpace()
		{
		}

		public static CGColorSpace CreateDeviceRGB()
		{
			return new CGColorSpace();
		}
	}
}
