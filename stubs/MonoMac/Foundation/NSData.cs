// Stand-in for MonoMac's NSData (MonoMac.Foundation): an immutable block of bytes held in a byte[].
// Bytes gives the address of those bytes (pinned until the data is disposed or collected), as the
// native pointer Foundation hands out; ToString decodes them as UTF-8.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MonoMac.Foundation
{
	public enum NSDataWritingOptions
	{
		Atomic = 1,
		FileProtectionComplete = 0x20000000,
	}

	public class NSData : NSObject
	{
		private readonly byte[] data;
		private GCHandle pinned;

		public NSData() : this(new byte[0])
		{
		}

		internal NSData(byte[] bytes)
		{
			this.data = bytes ?? new byte[0];
		}

		~NSData()
		{
			Dispose(false);
		}

		internal virtual byte[] bytes
		{
			get { return data; }
		}

		public static NSData FromArray(byte[] buffer)
		{
			return new NSData((byte[])buffer.Clone());
		}

		public static NSData FromString(string s)
		{
			return new NSData(Encoding.UTF8.GetBytes(s));
		}

		/// <summary>A copy of the bytes.</summary>
		public byte[] ToArray()
		{
			return (byte[])bytes.Clone();
		}

		public uint Length
		{
			get { return (uint)bytes.Length; }
		}

		public IntPtr Bytes
		{
			get
			{
				byte[] current = bytes;
				if (!pinned.IsAllocated || pinned.Target != current)
				{
					if (pinned.IsAllocated)
						pinned.Free();
					pinned = GCHandle.Alloc(current, GCHandleType.Pinned);
				}
				return pinned.AddrOfPinnedObject();
			}
		}

		/// <summary>Writes the bytes to the file; false with an error when it cannot be written.</summary>
		public bool Save(string file, NSDataWritingOptions options, out NSError error)
		{
			error = null;
			try
			{
				File.WriteAllBytes(file, bytes);
				return true;
			}
			catch (Exception)
			{
				error = new NSError(new NSString("NSCocoaErrorDomain"), 512);
				return false;
			}
		}

		public override string ToString()
		{
			return Encoding.UTF8.GetString(bytes);
		}

		protected override void Dispose(bool disposing)
		{
			if (pinned.IsAllocated)
				pinned.Free();
			base.Dispose(disposing);
		}
	}
}
