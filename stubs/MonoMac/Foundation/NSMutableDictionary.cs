// Stand-in for MonoMac's NSMutableDictionary (MonoMac.Foundation): entries added in memory, written to
// an XML plist file with plist-cil. Values the stand-ins hold as text (NSString), bytes (NSData) or
// dictionaries are written, and so is an NSObject made from a CoreFoundation handle of the native
// stand-in (stubs/device), which serialises it; a bare NSObject with no handle is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace MonoMac.Foundation
{
	public class NSMutableDictionary : NSDictionary
	{
		public void Add(NSObject key, NSObject value)
		{
			items[key] = value;
		}

		/// <summary>True once the file is written. With atomically, it is written beside and then moved.</summary>
		public bool WriteToFile(string path, bool atomically)
		{
			Claunia.PropertyList.NSDictionary plist = ToPlist(this);
			string target = atomically ? path + ".tmp" : path;
			Claunia.PropertyList.PropertyListParser.SaveAsXml(plist, new FileInfo(target));
			if (atomically)
			{
				if (File.Exists(path))
					File.Delete(path);
				File.Move(target, path);
			}
			return true;
		}

		/// <summary>The dictionary as XML plist text; empty when it has no entries.</summary>
		public override string ToString()
		{
			return items.Count == 0 ? string.Empty : ToPlist(this).ToXmlPropertyList();
		}

		private static Claunia.PropertyList.NSDictionary ToPlist(NSDictionary dict)
		{
			Claunia.PropertyList.NSDictionary plist = new Claunia.PropertyList.NSDictionary();
			foreach (KeyValuePair<NSObject, NSObject> kv in dict.items)
				plist.Add(kv.Key.ToString(), ToPlistValue(kv.Value));
			return plist;
		}

		private static Claunia.PropertyList.NSObject ToPlistValue(NSObject value)
		{
			if (value is NSString)
				return new Claunia.PropertyList.NSString(value.ToString());
			if (value is NSData)
				return new Claunia.PropertyList.NSData(((NSData)value).bytes);
			if (value is NSDictionary)
				return ToPlist((NSDictionary)value);
			if (value.Handle != IntPtr.Zero)
				return FromNativeHandle(value.Handle);
			throw new NotSupportedException("An object with no plist value cannot be written.");
		}

		private const string Library = "libcfstandin.so";
		private const int BinaryFormat = 200;

		[DllImport(Library)]
		private static extern IntPtr CFWriteStreamCreateWithAllocatedBuffers(IntPtr allocator, IntPtr bufferAllocator);
		[DllImport(Library)]
		private static extern bool CFWriteStreamOpen(IntPtr stream);
		[DllImport(Library)]
		private static extern int CFPropertyListWriteToStream(IntPtr plist, IntPtr stream, int format, ref IntPtr errorString);
		[DllImport(Library)]
		private static extern IntPtr CFWriteStreamCopyProperty(IntPtr stream, IntPtr key);
		[DllImport(Library)]
		private static extern bool CFWriteStreamClose(IntPtr stream);
		[DllImport(Library)]
		private static extern int CFDataGetLength(IntPtr data);
		[DllImport(Library)]
		private static extern IntPtr CFDataGetBytePtr(IntPtr data);
		[DllImport(Library)]
		private static extern void CFRelease(IntPtr cf);

		/// <summary>A CoreFoundation value, written by the native stand-in as a binary plist and read back here.</summary>
		private static Claunia.PropertyList.NSObject FromNativeHandle(IntPtr handle)
		{
			IntPtr stream = CFWriteStreamCreateWithAllocatedBuffers(IntPtr.Zero, IntPtr.Zero);
			try
			{
				IntPtr error = IntPtr.Zero;
				CFWriteStreamOpen(stream);
				if (CFPropertyListWriteToStream(handle, stream, BinaryFormat, ref error) <= 0)
					throw new NotSupportedException("The native value is no plist value.");
				IntPtr data = CFWriteStreamCopyProperty(stream, IntPtr.Zero);
				byte[] bytes = new byte[CFDataGetLength(data)];
				Marshal.Copy(CFDataGetBytePtr(data), bytes, 0, bytes.Length);
				CFRelease(data);
				return Claunia.PropertyList.PropertyListParser.Parse(bytes);
			}
			finally
			{
				CFWriteStreamClose(stream);
				CFRelease(stream);
			}
		}
	}
}
