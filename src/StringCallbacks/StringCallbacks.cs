/*
 * Cdecl native callback type taking a string pointer and a user-data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace StringCallbacks
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void StringCallback(IntPtr str, IntPtr user);
}
