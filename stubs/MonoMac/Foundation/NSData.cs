// Stand-in for MonoMac's NSData (MonoMac.Foundation): an immutable block of bytes held in a byte[].
using System;

namespace MonoMac.Foundation
{
	public class NSData : NSObject
	{
		internal readonly byte[] bytes;

		internal NSData(byte[] bytes)
		{
			this.bytes = bytes ?? new byte[0];
		}

		public static NSData FromArray(byte[] buffer)
		{
			return new NSData((byte[])buffer.Clone());
		}
	}
}
