// Stand-in for MonoMac's CFBoolean (MonoMac.CoreFoundation): the two shared boolean objects of the
// CoreFoundation stand-in (stubs/device, libcfstandin.so beside this assembly) and the value of one.
using System;
using System.IO;
using System.Runtime.InteropServices;
using MonoMac.ObjCRuntime;

namespace MonoMac.CoreFoundation
{
	public class CFBoolean
	{
		private const string Library = "libcfstandin.so";

		public static readonly CFBoolean True, False;

		static CFBoolean()
		{
			// The library stays open: the handles point into it.
			string dir = Path.GetDirectoryName(new Uri(typeof(CFBoolean).Assembly.CodeBase).LocalPath);
			IntPtr lib = Dlfcn.dlopen(Path.Combine(dir, Library), 0);
			True = new CFBoolean(Dlfcn.GetIntPtr(lib, "kCFBooleanTrue"));
			False = new CFBoolean(Dlfcn.GetIntPtr(lib, "kCFBooleanFalse"));
		}

		private CFBoolean(IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; private set; }

		[DllImport(Library)]
		private static extern bool CFBooleanGetValue(IntPtr value);

		public static bool GetValue(IntPtr value)
		{
			return CFBooleanGetValue(value);
		}
	}
}
