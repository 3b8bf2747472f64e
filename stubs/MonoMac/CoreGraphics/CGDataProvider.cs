// Stand-in for MonoMac's CGDataProvider (MonoMac.CoreGraphics): a copy of a range of bytes, the pixels of a
// CGImage.
using System;
using MonoMac.Foundation;

namespace MonoMac.CoreGraphics
{
	public class CGDataProvider : NSObject
	{
		internal readonly byte[] bytes;

		public CGDataProvider(byte[] buffer, int offset, int count)
		{
			bytes = new byte[count];
			Buffer.BlockCopy(buffer, offset, bytes, 0, count);
		}

		public NSData CopyData()
		{
			return NSData.FromArray(bytes);
		}
	}
}
