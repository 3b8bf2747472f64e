using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace quameVik.Device
{
	/// <summary>
	/// The kind of an asset whose transfer is reported to the phone's sync service; its name is the data class sent.
	/// </summary>
	public enum AssetType
	{
		Photo
	}

	/// <summary>
	/// The photo sync over AirTrafficHost: the sync request, the end of the metadata, each asset sent, and the end of
	/// the session. The phone's messages are read on a thread of their own (StaticMessageHandler) into ATHostMessage.
	/// </summary>
	public partial class iPhoneDevice
	{
		private const int ATHostWaitMilliseconds = 10000;
		private Thread mATHostReader;

		/// <summary>
		/// Asks the phone's sync service for a sync of the type's data class and waits until it is ready for it.
		/// </summary>
		public bool ATHostSendSyncRequest(ATHostSyncType type)
		{
			mATHostMessage = new ATHostMessage();
			List<object> dataClasses = new List<object> { type.ToString() };
			IntPtr classes = CoreFoundation.CFTypeFromManagedType(dataClasses.ToArray());
			IntPtr anchors = CoreFoundation.CFTypeFromManagedType(new Dictionary<object, object> { { type.ToString(), "0" } });
			IntPtr hostInfo = CoreFoundation.CFTypeFromManagedType(GetComputerID(dataClasses, type));
			AirTrafficHostSync.ATHostConnectionSendSyncRequest(GetATHostConnection(), classes, anchors, hostInfo);
			if (mATHostReader == null || !mATHostReader.IsAlive)
			{
				mATHostReader = new Thread(StaticMessageHandler) { IsBackground = true };
				mATHostReader.Start();
			}
			return WaitForATHost(() => mATHostMessage.ReadyForSync || mATHostMessage.SyncAllowed);
		}

		/// <summary>
		/// Tells the phone the metadata of the type's data class is sent; with assets to follow, waits until the
		/// phone has asked for them (ATHostMessage.DictAssetID).
		/// </summary>
		public bool ATHostSendSyncFinished(bool hasAssets, ATHostSyncType type)
		{
			IntPtr syncTypes = CoreFoundation.CFTypeFromManagedType(new Dictionary<object, object> { { type.ToString(), true } });
			IntPtr anchors = CoreFoundation.CFTypeFromManagedType(new Dictionary<object, object> { { type.ToString(), "1" } });
			AirTrafficHostSync.ATHostConnectionSendMetadataSyncFinished(GetATHostConnection(), syncTypes, anchors);
			return !hasAssets || WaitForATHost(() => mATHostMessage.AssetManifest);
		}

		/// <summary>
		/// Tells the phone one asset is on it, at the path given.
		/// </summary>
		public bool ATHostSendAssetCompleted(string assetId, AssetType type, string path)
		{
			IntPtr id = CoreFoundation.StringToCFString(assetId);
			IntPtr dataClass = CoreFoundation.StringToCFString(type.ToString());
			IntPtr file = CoreFoundation.StringToCFString(path);
			return AirTrafficHostSync.ATHostConnectionSendAssetCompleted(GetATHostConnection(), id, dataClass, file) == 0;
		}

		/// <summary>
		/// Ends the sync session: waits a while for the phone's last messages, then releases the connection.
		/// </summary>
		public void ATHostCheckFinish()
		{
			if (mATHostReader != null && mATHostReader.IsAlive)
				mATHostReader.Join(ATHostWaitMilliseconds);
			ATHostConnectionRelease();
		}

		private bool WaitForATHost(Func<bool> done)
		{
			for (int waited = 0; waited < ATHostWaitMilliseconds; waited += 100)
			{
				if (done())
					return true;
				if (mATHostMessage.SyncFailed)
					return false;
				Thread.Sleep(100);
			}
			return done();
		}

		/// <summary>
		/// Copies a phone file to the PC and reports the transfer to the callback.
		/// </summary>
		public bool DownFromPhoneByAFC(string fileOnPhone, string fileOnPC, DataTransferEventHandler callback)
		{
			DataTransferEventArgs e = new DataTransferEventArgs(fileOnPhone, fileOnPC);
			bool ok = DownFromPhoneByAFC(fileOnPhone, fileOnPC);
			e.Success = ok;
			if (ok)
			{
				e.FileSize = new FileInfo(fileOnPC).Length;
				e.TransSize = e.FileSize;
			}
			if (callback != null)
				callback(e);
			return ok;
		}
	}

	/// <summary>
	/// AirTrafficHost's calls that send to the phone's sync service.
	/// </summary>
	internal static class AirTrafficHostSync
	{
		[DllImport(AirTrafficHost.FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int ATHostConnectionSendSyncRequest(IntPtr connection, IntPtr dataClasses, IntPtr anchors, IntPtr hostInfo);
		[DllImport(AirTrafficHost.FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int ATHostConnectionSendMetadataSyncFinished(IntPtr connection, IntPtr syncTypes, IntPtr anchors);
		[DllImport(AirTrafficHost.FrameworkPath, CallingConvention = CallingConvention.Cdecl)]
		internal static extern int ATHostConnectionSendAssetCompleted(IntPtr connection, IntPtr assetId, IntPtr dataClass, IntPtr path);
	}
}
