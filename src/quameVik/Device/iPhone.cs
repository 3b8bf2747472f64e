/*
 * Defines a native callback type: cdecl, two pointer arguments, pointer result.
 */
using System;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
    [ UnmanagedFunctionPointer ( CallingConvention.Cdecl ) ]
	internal delegate IntPtr DeviceIntallApplicationCallBack ( IntPtr hCFDict , IntPtr pParam ) ;
}
