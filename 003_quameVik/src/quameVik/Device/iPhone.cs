using System;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
    /// <summary>
    /// Member order sets values 0, 1, 2 passed natively; don't reorder.
    /// </summary>
    internal enum CFURLPathStyle {
		kCFURLPOSIXPathStyle,
		kCFURLHFSPathStyle,
		kCFURLWindowsPathStyle
	}
    /// <summary>
    /// Cdecl must match the native caller; a mismatched convention corrupts the stack.
    /// </summary>
    [ UnmanagedFunctionPointer ( CallingConvention.Cdecl ) ]
	internal delegate IntPtr DeviceIntallApplicationCallBack ( IntPtr hCFDict , IntPtr pParam ) ;
}
