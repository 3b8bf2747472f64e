/*
 * Cdecl native callback type that receives an info structure by reference.
 */
using System.Runtime.InteropServices;

namespace InstallCallbacks
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void InfoCallback(ref i8h8AqBf4FKfql1Cjp.NativeCallbackInfo callback_info);
}
