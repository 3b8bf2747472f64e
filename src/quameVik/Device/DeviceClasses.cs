using System;
using System.Collections.Generic;

namespace quameVik.Device
{
	/// <summary>
	/// What MobileDeviceManager offers its callers.
	/// </summary>
	public interface IMobileDeviceManager : IDisposable
	{
		event EventHandler<ConnectFailedEventArgs> ConnectFailed;
		event ConnectionChangedEventHandler ConnectionChanged;
		List<iPhoneDevice> ConnectedDevices { get; }
		void StartListen(EventHandler<ListenEventArgs> callback);
		iPhoneDevice DeviceWithDeviceRef(IntPtr deviceRef);
		void OnRemoveDevice(iPhoneDevice device, int notificationId);
	}

	/// <summary>
	/// A service socket with the AFC connection opened on it. Fields, so callers can pass them by ref.
	/// </summary>
	public class ServiceConnectionInfo
	{
		public IntPtr AfcHandle;
		public int Socket;
	}

	/// <summary>
	/// The house_arrest (app sandbox) connection kept for one bundle id.
	/// </summary>
	public class HouseArrestInfo : ServiceConnectionInfo
	{
		public string BundleId;
	}

	/// <summary>
	/// A service started with AMDeviceSecureStartService, kept by its socket: the service connection
	/// and its secure I/O context (the handle Wi-Fi messages go through).
	/// </summary>
	public class ServiceConnectionPort
	{
		public IntPtr Connection;
		public IntPtr SslContext;
	}

	/// <summary>
	/// The device layer's messages and path patterns, by key. An unknown key gives the key itself.
	/// </summary>
	public static class Localizer
	{
		private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
		{
			{ "ERR_OPEN_FILE", "Could not open the file on the device (error {0}): {1}" },
			{ "ERR_OPEN_FILE1", "Could not open the file on the device: {0}" },
			{ "ERR_OPEN_FILE2", "This file access mode is not supported." },
			{ "ERR_READ_FILE", "Could not read the file on the device, error " },
			{ "MSG_AMFileOpenFailed", "Could not open the file on the device (error " },
			{ "MSG_NoMobileDeviceFramework", "The MobileDevice framework is not installed." },
			{ "MSG_NotificationSubscribeFailed", "Could not subscribe to device notifications: {0}" },
			{ "MSG_RegisterFailed", "Could not register for recovery notifications: {0}" },
			{ "S_MobileSync", "{0}/.." },
			{ "S_Containers", "{0}/../Containers" },
			{ "S_Directory", "/private/var/mobile/Media" }
		};

		public static string GetString(string key)
		{
			string text;
			return Texts.TryGetValue(key, out text) ? text : key;
		}
	}

	public static class Global
	{
		public const string FILE_METADATA_PLIST = "iTunesMetadata.plist";
	}
}
