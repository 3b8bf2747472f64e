/*
 * Declares the native bindings the device layer calls. MobileDevice maps the MobileDevice
 * framework's Cdecl entry points for notifications, pairing, sessions, device values, services,
 * AFC file access and app install, and adds two managed wrappers. Those wrappers turn strings and
 * values into CoreFoundation objects around the native get and set calls and release the domain
 * and key strings they create. AirTrafficHost binds three calls of the media-sync connection.
 * NativeMethods maps libc byte-order and socket calls under separate names for USB sockets and
 * Wi-Fi descriptors.
 */
using System;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
	/// <summary>
	/// Apple's MobileDevice framework: device notifications, connection, pairing, sessions, values,
	/// services, AFC file access and app install. Results are the framework's kAMDError codes.
	/// </summary>
	internal static class MobileDevice
	{
		/// <summary>
		/// DllImport loads the framework from this absolute path, so every binding below resolves
		/// only where that file exists; elsewhere the first call throws DllNotFoundException.
		/// </summary>
		internal const string FrameworkPath = "/System/Library/PrivateFrameworks/MobileDevice.framework/MobileDevice";

		#region Notifications and connection

		/// <summary>
		/// The handle written back through notification is the one AMDeviceNotificationUnsubscribe
		/// takes. The native side keeps the callback's function pointer, so the delegate must stay
		/// referenced from managed code until unsubscribing, or the GC may collect it.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceNotificationSubscribe(AMDeviceNotificationCallback callback, int unused0, int unused1, int unused2, ref IntPtr notification);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceNotificationUnsubscribe(IntPtr notification);
		/// <summary>
		/// The same delegate-lifetime rule applies to all four DFU and recovery callbacks until
		/// AMRestoreUnregisterForDeviceNotifications is called.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMRestoreRegisterForDeviceNotifications(DfuNotificationCallback dfuConnect, RecoveryNotificationCallback recoveryConnect, DfuNotificationCallback dfuDisconnect, RecoveryNotificationCallback recoveryDisconnect, int unknown, ref IntPtr user_info);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void AMRestoreUnregisterForDeviceNotifications();
		/// <summary>
		/// Returns a plain int rather than a kAMDError code.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AMDeviceGetInterfaceType(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceConnect(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceDisconnect(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AMDeviceRetain(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void AMDeviceRelease(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceValidatePairing(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDevicePair(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDevicePairWithOptions(IntPtr device, IntPtr options);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceUnpair(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceStartSession(IntPtr device);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceStopSession(IntPtr device);
		/// <summary>
		/// Follows the CoreFoundation Copy rule: the returned object is owned by the caller and
		/// must be released with CFRelease.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AMDeviceCopyDeviceIdentifier(IntPtr device);

		#endregion

		#region Device values

		/// <summary>
		/// Domain and key are CFString pointers; the managed wrapper below passes IntPtr.Zero for a
		/// null domain or key.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AMDeviceCopyValue(IntPtr device, IntPtr domain, IntPtr key);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AMDeviceCopyValue(byte[] recoveryDevice);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceSetValue(IntPtr device, IntPtr domain, IntPtr key, IntPtr value);

		/// <summary>
		/// Reads one device value (a null domain is the default domain) and returns it as a managed
		/// value; null when the device has none.
		/// </summary>
		internal static object AMDeviceCopyValue(IntPtr device, string domain, string key)
		{
			// A null domain becomes IntPtr.Zero instead of a CFString, which is why the finally
			// block releases only non-zero pointers.
			IntPtr cfDomain = domain == null ? IntPtr.Zero : CoreFoundation.StringToCFString(domain);
			IntPtr cfKey = key == null ? IntPtr.Zero : CoreFoundation.StringToCFString(key);
			object result = null;
			try
			{
				// Under the Copy rule the returned value is owned here, so it is converted and
				// then released at once. The caller gets only the managed copy.
				IntPtr value = AMDeviceCopyValue(device, cfDomain, cfKey);
				if (value != IntPtr.Zero)
				{
					// The conversion must come before the release, because the CF object is
					// invalid once CFRelease has run.
					result = CoreFoundation.ManagedTypeFromCFType(ref value);
					CoreFoundation.CFRelease(value);
				}
			}
			finally
			{
				// Runs even when the native call or the conversion throws, so the two strings
				// created above are released on every path.
				if (cfDomain != IntPtr.Zero) CoreFoundation.CFRelease(cfDomain);
				if (cfKey != IntPtr.Zero) CoreFoundation.CFRelease(cfKey);
			}
			// Null both when the device has no value for the key and when the value pointer came
			// back zero.
			return result;
		}

		/// <summary>
		/// Returns true only for kAMDSuccess. Any other code collapses to false, so callers cannot
		/// see which error occurred.
		/// </summary>
		internal static bool AMDeviceSetValue(IntPtr device, string domain, string key, object value)
		{
			IntPtr cfDomain = domain == null ? IntPtr.Zero : CoreFoundation.StringToCFString(domain);
			IntPtr cfKey = CoreFoundation.StringToCFString(key);
			IntPtr cfValue = CoreFoundation.CFTypeFromManagedType(value);
			try
			{
				// The domain and key strings are released in the finally block after this
				// comparison has been evaluated.
				return AMDeviceSetValue(device, cfDomain, cfKey, cfValue) == kAMDError.kAMDSuccess;
			}
			finally
			{
				if (cfDomain != IntPtr.Zero) CoreFoundation.CFRelease(cfDomain);
				if (cfKey != IntPtr.Zero) CoreFoundation.CFRelease(cfKey);
			}
		}

		#endregion

		#region Services

		/// <summary>
		/// Writes a service connection through serviceConnection. The next two calls get its socket
		/// and secure I/O context from it, which is the pair ServiceConnectionPort keeps.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AMDeviceSecureStartService(IntPtr device, IntPtr serviceName, IntPtr options, ref IntPtr serviceConnection);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AMDServiceConnectionGetSocket(IntPtr serviceConnection);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr AMDServiceConnectionGetSecureIOContext(IntPtr serviceConnection);
		/// <summary>
		/// The older start call writes a plain socket through socket instead of a connection
		/// object.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AMDeviceStartService(IntPtr device, IntPtr serviceName, ref int socket, IntPtr unknown);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDObserveNotification(int socket, IntPtr notification);
		/// <summary>
		/// The callback delegate must stay referenced while notifications can still arrive on the
		/// socket.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDListenForNotifications(int socket, ATHostConnectionAlert callback, IntPtr context);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDPostNotification(int socket, IntPtr notification, int userInfo);

		#endregion

		#region Applications

		/// <summary>
		/// Like the install call below, this takes a callback delegate that must stay reachable for
		/// as long as the framework may call it.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AMDeviceSecureTransferPath(IntPtr unknown, IntPtr device, IntPtr url, IntPtr options, DeviceIntallApplicationCallBack callback, IntPtr context);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int AMDeviceSecureInstallApplication(IntPtr serviceConnection, IntPtr device, IntPtr url, IntPtr options, DeviceIntallApplicationCallBack callback, IntPtr context);
		/// <summary>
		/// Takes the instproxy socket and the bundle id as a CFString; UninstallApplication passes
		/// IntPtr.Zero for the options, callback and context.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AMDeviceUninstallApplication(int socket, IntPtr bundleId, IntPtr options, IntPtr callback, IntPtr context);

		#endregion

		#region AFC

		/// <summary>
		/// Opens AFC on an already started service socket and writes the handle through afc;
		/// ServiceConnectionInfo stores this handle with its socket.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCConnectionOpen(int socket, int ioTimeout, ref IntPtr afc);
		/// <summary>
		/// Takes a secure context pointer such as the one AMDServiceConnectionGetSecureIOContext
		/// returns.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCConnectionSetSecureContext(IntPtr afc, IntPtr secureContext);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCConnectionClose(IntPtr afc);
		/// <summary>
		/// Path arguments in this region are native string pointers; Rename in the app code passes
		/// UTF-8 heap copies and frees them after the call.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCDirectoryOpen(IntPtr afc, IntPtr path, ref IntPtr dir);
		/// <summary>
		/// Returns one entry name per call through name, marshalled to a managed string; the dir
		/// handle from AFCDirectoryOpen must later be passed to AFCDirectoryClose.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCDirectoryRead(IntPtr afc, IntPtr dir, ref string name);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCDirectoryClose(IntPtr afc, IntPtr dir);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCDirectoryCreate(IntPtr afc, IntPtr path);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCRemovePath(IntPtr afc, IntPtr path);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCRenamePath(IntPtr afc, IntPtr from, IntPtr to);
		/// <summary>
		/// Opens an iterator that AFCKeyValueRead walks one key/value pair at a time and
		/// AFCKeyValueClose ends.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileInfoOpen(IntPtr afc, IntPtr path, ref IntPtr info);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCKeyValueRead(IntPtr info, ref IntPtr key, ref IntPtr value);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCKeyValueClose(IntPtr info);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCGetFileInfo(IntPtr afc, IntPtr path, ref IntPtr buffer, ref uint length);
		/// <summary>
		/// Writes a file handle through handle; every AFCFileRef call below takes that handle until
		/// AFCFileRefClose.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefOpen(IntPtr afc, IntPtr path, int mode, int unknown, ref long handle);
		/// <summary>
		/// length is passed by ref, so it carries a count in and the framework can write a count
		/// back.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefRead(IntPtr afc, long handle, byte[] buffer, ref uint length);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefWrite(IntPtr afc, long handle, byte[] buffer, uint length);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefSeek(IntPtr afc, long handle, long offset, uint whence);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefTell(IntPtr afc, long handle, ref long position);
		/// <summary>
		/// size is a uint, so sizes are limited to 0..4294967295 bytes.
		/// </summary>
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefSetFileSize(IntPtr afc, long handle, uint size);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefLock(IntPtr afc, long handle);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefUnlock(IntPtr afc, long handle);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFileRefClose(IntPtr afc, long handle);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern kAMDError AFCFlushData(IntPtr afc, long handle);

		#endregion
	}

	/// <summary>
	/// Apple's AirTrafficHost framework: the media-sync message connection.
	/// </summary>
	internal static class AirTrafficHost
	{
		internal const string FrameworkPath = "/System/Library/PrivateFrameworks/AirTrafficHost.framework/AirTrafficHost";

		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr ATHostConnectionCreateWithLibrary(IntPtr library, IntPtr udid, int unknown);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr ATHostConnectionReadMessage(IntPtr connection);
		[DllImport(FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern void ATHostConnectionRelease(IntPtr connection);
	}

	/// <summary>
	/// The C library's socket calls for service messages: send/recv on a USB service socket,
	/// write/read on the Wi-Fi connection's descriptor, and byte-order conversion.
	/// </summary>
	internal static class NativeMethods
	{
		/// <summary>
		/// Converts a 32-bit value between host and network (big-endian) byte order; on a
		/// little-endian host, 1 becomes 0x01000000.
		/// </summary>
		[DllImport("libc", EntryPoint = "htonl")]
		internal static extern uint Htonl(uint value);
		[DllImport("libc", EntryPoint = "ntohl")]
		internal static extern uint Ntohl(uint value);
		/// <summary>
		/// Sends one uint through a ref, so the length passed should be 4. SetLastError lets
		/// Marshal.GetLastWin32Error read errno after a -1 result.
		/// </summary>
		[DllImport("libc", EntryPoint = "send", SetLastError = true)]
		internal static extern int UsbSend(int socket, ref uint value, int length, int flags);
		[DllImport("libc", EntryPoint = "send", SetLastError = true)]
		internal static extern int UsbSendData(int socket, IntPtr buffer, int length, int flags);
		/// <summary>
		/// POSIX recv returns the bytes received, 0 when the peer has closed, or -1 on error, and
		/// may return fewer bytes than requested.
		/// </summary>
		[DllImport("libc", EntryPoint = "recv", SetLastError = true)]
		internal static extern int UsbRecv(int socket, ref uint value, int length, int flags);
		[DllImport("libc", EntryPoint = "recv", SetLastError = true)]
		internal static extern int UsbRecvData(int socket, IntPtr buffer, int length, int flags);
		/// <summary>
		/// write and read are bound twice each, once for a single uint and once for a raw buffer,
		/// matching the USB pair above.
		/// </summary>
		[DllImport("libc", EntryPoint = "write", SetLastError = true)]
		internal static extern int WifiSend(int handle, ref uint value, int length);
		[DllImport("libc", EntryPoint = "write", SetLastError = true)]
		internal static extern int WifiSendData(int handle, IntPtr buffer, int length);
		[DllImport("libc", EntryPoint = "read", SetLastError = true)]
		internal static extern int WifiRecv(int handle, ref uint value, int length);
		[DllImport("libc", EntryPoint = "read", SetLastError = true)]
		internal static extern int WifiRecvData(int handle, IntPtr buffer, int length);
		/// <summary>
		/// how takes the POSIX values 0 (stop receiving), 1 (stop sending) or 2 (both).
		/// </summary>
		[DllImport("libc", EntryPoint = "shutdown", SetLastError = true)]
		internal static extern int Shutdown(int socket, int how);
	}
}
