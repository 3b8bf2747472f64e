// Stand-in for MonoMac's Dlfcn (MonoMac.ObjCRuntime): opening and closing native libraries and
// reading their exported symbols, through libdl.
using System;
using System.Runtime.InteropServices;

namespace MonoMac.ObjCRuntime
{
	public static class Dlfcn
	{
		private const int RTLD_LAZY = 1, RTLD_NOW = 2;

		[DllImport("libdl.so.2", EntryPoint = "dlopen")]
		private static extern IntPtr dlopen_native(string path, int mode);

		[DllImport("libdl.so.2")]
		private static extern IntPtr dlsym(IntPtr handle, string symbol);

		[DllImport("libdl.so.2")]
		public static extern int dlclose(IntPtr handle);

		/// <summary>Zero when the library cannot be opened. glibc refuses a mode that names neither
		/// lazy nor immediate binding, which callers passing 0 get, so lazy binding is added then.</summary>
		public static IntPtr dlopen(string path, int mode)
		{
			if ((mode & (RTLD_LAZY | RTLD_NOW)) == 0)
				mode |= RTLD_LAZY;
			return dlopen_native(path, mode);
		}

		/// <summary>The address of the symbol itself (Zero when it is missing).</summary>
		public static IntPtr GetIndirect(IntPtr handle, string symbol)
		{
			return dlsym(handle, symbol);
		}

		/// <summary>The pointer stored at the symbol (Zero when the symbol is missing).</summary>
		public static IntPtr GetIntPtr(IntPtr handle, string symbol)
		{
			IntPtr address = dlsym(handle, symbol);
			return address == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(address);
		}
	}
}
