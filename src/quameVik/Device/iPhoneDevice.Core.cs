using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
	/// <summary>
	/// Core part of iPhoneDevice: its state (each field once, under the readable names the other
	/// parts use), the constructor, reconnect, device values loaded on connect, AFC file helpers and
	/// the install helpers the other parts call.
	/// </summary>
	public partial class iPhoneDevice : DeviceFunction
	{
		#region Fields

		private const string FILE_SHARING_APP_USER_NO_ANP_PATH = "/Documents/";
		private const string FILE_SHARING_APP_FORMAT = "/Applications/{0}";
		private const string FILE_SHARING_TUI_FORMAT = "/Applications/{0}";
		private const string FILE_SHARING_TUI_OLD = "com.tui.old";
		private const string FILE_SHARING_TUI_PRIFILE = "com.tui.";
		private const string FILE_SYSTEM_PHONE_ROOT = "/";

		private static Dictionary<string, int> sMessageKeywords;

		private IntPtr mDeviceRef = IntPtr.Zero;
		private IntPtr mAfcHandle = IntPtr.Zero;
		private IntPtr mDefaultAfcHandle = IntPtr.Zero;
		private IntPtr mBackupAfcHandle = IntPtr.Zero;
		private IntPtr mInstallProxyAfcHandle = IntPtr.Zero;
		private IntPtr mATHostConnection = IntPtr.Zero;
		private bool mConnected;
		private bool mIsLinked;
		private bool mSessionStarted;
		private bool mJailbroken;
		private bool mITunes82;
		private bool mPairWithOptions;
		private bool mHasFileInfoOpen;
		private bool mSecureStartService;
		private bool mSupportIconPNGData;
		private bool mInstallProxyAfcOpen;
		private bool mAppDetailsLoaded;
		private bool mLivePhotoChecked;
		private bool mLivePhoto;
		private int mConnectError;
		private int mVersionNumber;
		private int mTimeZoneOffset;
		private int mCydiaCount;
		private int mAfcSocket;
		private int mLockdownSocket;
		private int mNotifySocket;
		private int mSessionSocket;
		private int mSecureSocket;
		private int mExtraSocket;
		private int mImageMounterSocket;
		private int mBackupSocket;
		private int mInstallProxySocket;
		private int mSpringboardSocket;
		private int mScreenshotSocket;
		private int mRestoreMode;
		private int mBufferSize = 0x10000;
		private kAMDError mPairError = kAMDError.kAMDSuccess;
		private ConnectMode mConnectMode = ConnectMode.USB;
		private string mProductType = string.Empty;
		private string mProductVersion = string.Empty;
		private string mSerialNumber = string.Empty;
		private string mUniqueDeviceID = string.Empty;
		private string mDeviceKeys = string.Empty;
		private string mHostID = string.Empty;
		private string mRegionInfo = string.Empty;
		private string mDeviceName = string.Empty;
		private string mWiFiAddress = string.Empty;
		private long mFairPlayDeviceType;
		private byte[] mFairPlayCertificate;
		private long mKeyTypeSupportVersion;
		private DateTime mPhoneTime = DateTime.Today;
		private PHBDeviceColorVariation mDeviceColor = PHBDeviceColorVariation.phbUnknown;
		private ATHostMessage mATHostMessage = new ATHostMessage();
		private iPhonePath mPhonePath;
		private iPhoneFile mSyncLockFile;
		private ATHostConnectionAlert mNotifyCallback;
		private Thread mKeepAliveThread;
		private Thread mMonitorThread;
		private Dictionary<string, FileSharingPackageInfo> mInstalledApps;
		private List<string> mFileSharingPaths = new List<string>();
		private Dictionary<int, IntPtr> mAfcConnections = new Dictionary<int, IntPtr>();
		private Dictionary<int, ServiceConnectionPort> mSocketInfos = new Dictionary<int, ServiceConnectionPort>();
		private Dictionary<HouseArrestType, HouseArrestInfo> mServiceConnections = new Dictionary<HouseArrestType, HouseArrestInfo>();
		private Dictionary<IntPtr, DataTransferEventArgs> mTransferEvents = new Dictionary<IntPtr, DataTransferEventArgs>();
		private readonly object mServiceLock = new object();
		private readonly object mScreenshotLock = new object();
		private readonly object mAppListLock = new object();
		private readonly object mAppDetailLock = new object();

		public event EventHandler<InstallApplicationCompletedEventArgs> InstallApplicationCompleted;
		public event EventHandler<UninstallApplicationCompletedEventArgs> UninstallApplicationCompleted;
		public event EventHandler SyncEnded;

		#endregion

		#region Connection

		/// <summary>
		/// Takes the device a connect notification handed over and connects to it; ConnectError tells
		/// how that went.
		/// </summary>
		public iPhoneDevice(IntPtr device, bool hasRecoveryAPI, bool hasDFU, ConnectMode mode, bool hasWifiSupport)
		{
			Reconnect(device, hasRecoveryAPI, hasDFU, mode, hasWifiSupport);
		}

		public void Reconnect(IntPtr device, bool hasRecoveryAPI, bool hasDFU, ConnectMode mode, bool hasWifiSupport)
		{
			mConnectError = (int)kAMDError.kAMDUndefinedError;
			SetDevice(device, true, true, mode, hasWifiSupport);
			if (mConnected)
			{
				mConnectError = (int)kAMDError.kAMDSuccess;
			}
			else if (mPairError != kAMDError.kAMDSuccess)
			{
				mConnectError = (int)mPairError;
			}
		}

		/// <summary>
		/// kAMDSuccess once connected; otherwise the pairing error, or kAMDUndefinedError.
		/// </summary>
		public kAMDError ConnectError
		{
			get { return (kAMDError)mConnectError; }
		}

		public string UniqueDeviceID
		{
			get
			{
				if (string.IsNullOrEmpty(mUniqueDeviceID))
				{
					mUniqueDeviceID = Convert.ToString(GetDeviceValue(DeviceInfoKey.UniqueDeviceID)) + string.Empty;
				}
				return mUniqueDeviceID;
			}
		}

		public object GetDeviceValue(DeviceInfoKey domain, DeviceInfoKey key)
		{
			return GetDeviceValue(domain.ToString(), key.ToString());
		}

		public object GetDeviceValue(DeviceInfoKey domain, string key)
		{
			return GetDeviceValue(domain.ToString(), key);
		}

		/// <summary>
		/// Values read while connected, before the session starts.
		/// </summary>
		private void LoadDeviceValues()
		{
			mProductType = Convert.ToString(GetDeviceValue(DeviceInfoKey.ProductType)) + string.Empty;
			mProductVersion = Convert.ToString(GetDeviceValue(DeviceInfoKey.ProductVersion)) + string.Empty;
			mVersionNumber = 0;
			mVersionNumber = VersionNumber;
			mUniqueDeviceID = Convert.ToString(GetDeviceValue(DeviceInfoKey.UniqueDeviceID)) + string.Empty;
		}

		/// <summary>
		/// Values read once the session is up: names, region, time zone and the host id.
		/// </summary>
		private void LoadSessionValues()
		{
			mDeviceName = Convert.ToString(GetDeviceValue(DeviceInfoKey.DeviceName)) + string.Empty;
			mRegionInfo = Convert.ToString(GetDeviceValue(DeviceInfoKey.RegionInfo)) + string.Empty;
			mSerialNumber = Convert.ToString(GetDeviceValue(DeviceInfoKey.SerialNumber)) + string.Empty;
			object offset = GetDeviceValue(DeviceInfoKey.TimeZoneOffsetFromUTC);
			mTimeZoneOffset = offset == null ? 0 : Convert.ToInt32(offset);
			mHostID = Convert.ToString(GetDeviceValue((string)null, "HostID")) + string.Empty;
		}

		private void LoadDeviceColor()
		{
			object color = GetDeviceValue(DeviceInfoKey.DeviceColor);
			int value;
			if (color != null && int.TryParse(Convert.ToString(color), out value) && Enum.IsDefined(typeof(PHBDeviceColorVariation), value))
			{
				mDeviceColor = (PHBDeviceColorVariation)value;
			}
		}

		/// <summary>
		/// Notes the jailbreak and the app folders the phone's file system shows. True when the
		/// applications folder could be listed.
		/// </summary>
		private bool CheckFileSharing()
		{
			mFileSharingPaths.Clear();
			object jailbroken = GetDeviceValue((string)null, "Jailbroken");
			mJailbroken = jailbroken != null && Convert.ToBoolean(jailbroken);
			return mFileSharingPaths.Count > 0;
		}

		/// <summary>
		/// Opens the AFC connection over the com.apple.afc service.
		/// </summary>
		private void SetHandle()
		{
			if (mAfcHandle != IntPtr.Zero)
			{
				return;
			}
			if (TryStartServiceAndGetHandle("com.apple.afc", ref mAfcSocket))
			{
				mAfcHandle = OpenAFCConnection(mAfcSocket);
			}
		}

		/// <summary>
		/// On a jailbroken phone opens the root file system (com.apple.afc2); else uses the AFC handle.
		/// </summary>
		private void SetDefaultHandle()
		{
			if (mDefaultAfcHandle != IntPtr.Zero)
			{
				return;
			}
			if (mJailbroken && TryStartServiceAndGetHandle("com.apple.afc2", ref mExtraSocket))
			{
				mDefaultAfcHandle = OpenAFCConnection(mExtraSocket);
			}
		}

		internal IntPtr GetAfcHandle()
		{
			return MobileAfcHandle;
		}

		/// <summary>
		/// The AirTrafficHost connection for this device, created on first use.
		/// </summary>
		private IntPtr GetATHostConnection()
		{
			if (mATHostConnection == IntPtr.Zero)
			{
				IntPtr library = CoreFoundation.StringToCFString("com.apple.mediasync");
				IntPtr udid = CoreFoundation.StringToCFString(UniqueDeviceID);
				mATHostConnection = AirTrafficHost.ATHostConnectionCreateWithLibrary(library, udid, 0);
			}
			return mATHostConnection;
		}

		private void ATHostConnectionRelease()
		{
			if (mATHostConnection != IntPtr.Zero)
			{
				AirTrafficHost.ATHostConnectionRelease(mATHostConnection);
				mATHostConnection = IntPtr.Zero;
			}
		}

		#endregion

		#region AFC files

		private static IntPtr PathToHeap(string path)
		{
			return CoreFoundation.StringToHeap(path, System.Text.Encoding.UTF8);
		}

		/// <summary>
		/// The file's attributes, or null when it does not exist.
		/// </summary>
		public iPhoneFileInfo GetFileInfo(IntPtr afcHandle, string path)
		{
			iPhoneFileInfo info = null;
			IsDirectory(afcHandle, path, ref info);
			return info;
		}

		public bool Exists(IntPtr afcHandle, string path)
		{
			return GetFileInfo(afcHandle, path) != null;
		}

		public bool Exists(string path)
		{
			return Exists(DefaultAfcHandle, path);
		}

		public bool ExistsByAFC(string path)
		{
			return Exists(MobileAfcHandle, path);
		}

		public bool CreateDirectory(IntPtr afcHandle, string path)
		{
			IntPtr pPath = PathToHeap(path);
			kAMDError error = MobileDevice.AFCDirectoryCreate(afcHandle, pPath);
			CoreFoundation.FreeCoTaskMem(pPath);
			return error == kAMDError.kAMDSuccess;
		}

		public bool CreateDirectoryByAFC(string path)
		{
			return CreateDirectory(MobileAfcHandle, path);
		}

		/// <summary>
		/// Removes one file or one empty folder.
		/// </summary>
		public bool DeleteFile(IntPtr afcHandle, string path)
		{
			IntPtr pPath = PathToHeap(path);
			kAMDError error = MobileDevice.AFCRemovePath(afcHandle, pPath);
			CoreFoundation.FreeCoTaskMem(pPath);
			return error == kAMDError.kAMDSuccess;
		}

		public bool DeleteFileByAFC(string path)
		{
			return DeleteFile(MobileAfcHandle, path);
		}

		/// <summary>
		/// Removes the (emptied) folder itself; the 3-argument DeleteDirectory empties it first.
		/// </summary>
		private bool DeleteDirectory(IntPtr afcHandle, string path)
		{
			return DeleteFile(afcHandle, path);
		}

		public bool DeleteDirectoryByAFC(string path)
		{
			return DeleteDirectory(MobileAfcHandle, path, null);
		}

		/// <summary>
		/// Creates each missing folder along the path.
		/// </summary>
		public void CheckFolder(string path, IntPtr afcHandle)
		{
			string current = string.Empty;
			foreach (string part in path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				current = current + "/" + part;
				if (!Exists(afcHandle, current))
				{
					CreateDirectory(afcHandle, current);
				}
			}
		}

		public void CheckFolder(string path)
		{
			CheckFolder(path, DefaultAfcHandle);
		}

		public void CheckFolderByAFC(string path)
		{
			CheckFolder(path, MobileAfcHandle);
		}

		/// <summary>
		/// CheckFolder, skipping folders this unzip already made (kept in checkedFolders).
		/// </summary>
		private void CheckFolderAndFiles(string path, IntPtr afcHandle, ref List<string> checkedFolders)
		{
			if (checkedFolders.Contains(path))
			{
				return;
			}
			CheckFolder(path, afcHandle);
			checkedFolders.Add(path);
		}

		/// <summary>
		/// The folder part of a phone path: "/a/b/c.txt" gives "/a/b".
		/// </summary>
		public string GetDirectoryName(string path)
		{
			string trimmed = path.TrimEnd('/');
			int index = trimmed.LastIndexOf('/');
			return index <= 0 ? (index == 0 ? "/" : string.Empty) : trimmed.Substring(0, index);
		}

		public string GetFileName(string path)
		{
			string trimmed = path.TrimEnd('/');
			return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
		}

		/// <summary>
		/// A media path as the root file system sees it, for the jailbroken default handle.
		/// </summary>
		private string strPathMainLink(string path)
		{
			if (path.StartsWith(Localizer.GetString("S_Directory"), StringComparison.Ordinal))
			{
				return path;
			}
			return Localizer.GetString("S_Directory") + (path.StartsWith("/") ? path : "/" + path);
		}

		public bool CopyToPhone(IntPtr afcHandle, string fileOnPC, string fileOnPhone)
		{
			return CopyToPhone(afcHandle, fileOnPC, fileOnPhone, null);
		}

		/// <summary>
		/// Copies a PC file to the phone, reporting progress; false when it cannot be read or written.
		/// </summary>
		public bool CopyToPhone(IntPtr afcHandle, string fileOnPC, string fileOnPhone, DataTransferEventHandler callback)
		{
			if (!File.Exists(fileOnPC))
			{
				return false;
			}
			DataTransferEventArgs e = new DataTransferEventArgs(fileOnPhone, fileOnPC);
			bool ok = false;
			using (FileStream source = File.OpenRead(fileOnPC))
			{
				e.FileSize = source.Length;
				iPhoneFile target = iPhoneFile.OpenWrite(this, afcHandle, fileOnPhone);
				if (target == null)
				{
					return false;
				}
				try
				{
					byte[] buffer = new byte[mBufferSize];
					int read;
					while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
					{
						target.Write(buffer, 0, read);
						e.TransSize += read;
						e.LastTransSize = read;
						if (callback != null)
						{
							callback(e);
							if (e.Cancel)
							{
								break;
							}
						}
					}
					ok = !e.Cancel;
				}
				catch (IOException)
				{
					ok = false;
				}
				finally
				{
					target.Close();
				}
			}
			e.Success = ok;
			return ok;
		}

		public bool CopyToPhoneByAFC(string fileOnPC, string fileOnPhone)
		{
			return CopyToPhone(MobileAfcHandle, fileOnPC, fileOnPhone, null);
		}

		public bool CopyToPhoneByAFC(string fileOnPC, string fileOnPhone, DataTransferEventHandler callback)
		{
			return CopyToPhone(MobileAfcHandle, fileOnPC, fileOnPhone, callback);
		}

		/// <summary>
		/// Copies a phone file to the PC; false when it cannot be opened or a read fails.
		/// </summary>
		public bool DownFromPhone(IntPtr afcHandle, string fileOnPhone, string fileOnPC)
		{
			iPhoneFile source = iPhoneFile.Open(this, afcHandle, fileOnPhone, FileAccess.Read);
			if (source == null)
			{
				return false;
			}
			try
			{
				string folder = Path.GetDirectoryName(fileOnPC);
				if (!string.IsNullOrEmpty(folder))
				{
					Directory.CreateDirectory(folder);
				}
				using (FileStream target = File.Create(fileOnPC))
				{
					byte[] buffer = new byte[mBufferSize];
					int read;
					while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
					{
						target.Write(buffer, 0, read);
					}
				}
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			finally
			{
				source.Close();
			}
		}

		public bool DownFromPhone(string fileOnPhone, string fileOnPC)
		{
			return DownFromPhone(DefaultAfcHandle, fileOnPhone, fileOnPC);
		}

		public bool DownFromPhoneByAFC(string fileOnPhone, string fileOnPC)
		{
			return DownFromPhone(MobileAfcHandle, fileOnPhone, fileOnPC);
		}

		#endregion

		#region Install helpers

		/// <summary>
		/// Sends the installation service's Install command for the uploaded package and follows its
		/// replies.
		/// </summary>
		private kApplicationStatus CallInstproxy(string srcFile, int conn, Dictionary<object, object> options, TalkingStatusEventHandler statusCallback, ref long status, ref string errorText)
		{
			Dictionary<object, object> message = new Dictionary<object, object>();
			message.Add("Command", "Install");
			message.Add("ClientOptions", options);
			if (options.ContainsKey(Resources.Resources.InstProxyPackageTypeKey))
			{
				message.Add("PackagePath", options[Resources.Resources.InstProxyPackageTypeKey]);
			}
			return GetApplicationStatus(Path.GetFileName(srcFile), conn, message, statusCallback, ref status, ref errorText);
		}

		/// <summary>
		/// After an install: adds the installed package to the app list and raises
		/// InstallApplicationCompleted.
		/// </summary>
		private void InstallImageMounter(string srcFile)
		{
			try
			{
				InstallAppCallbackHandler(srcFile);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "InstallImageMounter");
			}
		}

		/// <summary>
		/// Puts back the app documents saved beside the package (iTunesMetadata.plist index).
		/// </summary>
		private void RestoreAppRecord(string packagePath, string tmpPackageDir, InstallApplicationEventHandler installCallback, DataTransferEventHandler restoreCallback)
		{
			InstallApplication(packagePath, tmpPackageDir, installCallback, restoreCallback);
		}

		/// <summary>
		/// Copies a sandbox backup made by BackupAppSandbox back into the app's container.
		/// </summary>
		private void RestoreAppSandbox(string backupDir, string bundleId, DataTransferEventHandler callback)
		{
			string index = Path.Combine(backupDir, Resources.Resources.AppDataDirIndexFileName);
			Dictionary<object, object> files = File.Exists(index) ? CoreFoundation.ReadPlist_managed(index) as Dictionary<object, object> : null;
			if (files == null)
			{
				return;
			}
			IntPtr afc = GetAfcByFileSharing(bundleId, HouseArrestType.Backup, true);
			string prefix = string.Empty;
			if (Jailbreaked)
			{
				afc = DefaultAfcHandle;
				prefix = GetAppContainerPath(bundleId);
			}
			if (afc == IntPtr.Zero)
			{
				return;
			}
			DataTransferEventArgs e = new DataTransferEventArgs(string.Empty, string.Empty);
			e.FileSize = files.Count;
			foreach (KeyValuePair<object, object> entry in files)
			{
				string local = Path.Combine(backupDir, Convert.ToString(entry.Key));
				string remote = prefix + Convert.ToString(entry.Value);
				if (File.Exists(local))
				{
					CheckFolder(GetDirectoryName(remote), afc);
					CopyToPhone(afc, local, remote);
				}
				else
				{
					CheckFolder(remote, afc);
				}
				e.TransSize++;
				if (callback != null)
				{
					callback(e);
				}
			}
		}

		/// <summary>
		/// Copies the iTunesMetadata.plist an unzipped package carries into its app folder.
		/// </summary>
		private void UpdateiTunesMetadataPList(string appPath, string unzipDir)
		{
			string metadata = Path.Combine(unzipDir, "iTunesMetadata.plist");
			if (File.Exists(metadata) && Directory.Exists(appPath))
			{
				File.Copy(metadata, Path.Combine(appPath, "iTunesMetadata.plist"), true);
			}
		}

		/// <summary>
		/// Empties the local staging folder packages are unpacked into.
		/// </summary>
		private void ApplicationCacheClear()
		{
			if (Directory.Exists(Folder.PublicStaging))
			{
				Utility.ClearDirectory(Folder.PublicStaging);
			}
		}

		/// <summary>
		/// Sets the icon of each listed app whose lookup reply carries its iTunesArtwork image.
		/// </summary>
		private void AddiTunesArtwork(Dictionary<object, object> applications, Dictionary<string, FileSharingPackageInfo> infos)
		{
			if (applications == null || infos == null)
			{
				return;
			}
			foreach (KeyValuePair<object, object> entry in applications)
			{
				Dictionary<object, object> app = entry.Value as Dictionary<object, object>;
				FileSharingPackageInfo info;
				if (app != null && infos.TryGetValue(Convert.ToString(entry.Key), out info) && app.ContainsKey("iTunesArtwork") && app["iTunesArtwork"] is byte[])
				{
					info.AppIcon = new MonoMac.AppKit.NSImage(MonoMac.Foundation.NSData.FromArray((byte[])app["iTunesArtwork"]));
				}
			}
		}

		#endregion
	}
}
