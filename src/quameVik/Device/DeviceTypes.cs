using System;
using System.Runtime.InteropServices;

namespace quameVik.Device
{
	/// <summary>
	/// Result codes of Apple's MobileDevice framework (its public values). Native calls return them
	/// as int, so the enum is int-based.
	/// </summary>
	public enum kAMDError
	{
		/// <summary>
		/// Success is the only value that is zero or positive. Every error code below is negative.
		/// </summary>
		kAMDSuccess = 0,
		/// <summary>
		/// The hex literals exceed int.MaxValue, so unchecked is needed for the cast. For example,
		/// 0xe8000001 becomes -402653183.
		/// </summary>
		kAMDUndefinedError = unchecked((int)0xe8000001),
		kAMDBadHeaderError = unchecked((int)0xe8000002),
		kAMDNoResourcesError = unchecked((int)0xe8000003),
		kAMDReadError = unchecked((int)0xe8000004),
		kAMDWriteError = unchecked((int)0xe8000005),
		kAMDUnknownPacketError = unchecked((int)0xe8000006),
		kAMDInvalidArgumentError = unchecked((int)0xe8000007),
		kAMDNotFoundError = unchecked((int)0xe8000008),
		kAMDIsDirectoryError = unchecked((int)0xe8000009),
		kAMDPermissionError = unchecked((int)0xe800000a),
		kAMDNotConnectedError = unchecked((int)0xe800000b),
		kAMDTimeOutError = unchecked((int)0xe800000c),
		kAMDOverrunError = unchecked((int)0xe800000d),
		kAMDEOFError = unchecked((int)0xe800000e),
		kAMDUnsupportedError = unchecked((int)0xe800000f),
		kAMDFileExistsError = unchecked((int)0xe8000010),
		kAMDBusyError = unchecked((int)0xe8000011),
		kAMDCryptoError = unchecked((int)0xe8000012),
		kAMDInvalidResponseError = unchecked((int)0xe8000013),
		kAMDMissingKeyError = unchecked((int)0xe8000014),
		kAMDMissingValueError = unchecked((int)0xe8000015),
		kAMDGetProhibitedError = unchecked((int)0xe8000016),
		kAMDSetProhibitedError = unchecked((int)0xe8000017),
		kAMDRemoveProhibitedError = unchecked((int)0xe8000018),
		kAMDImmutableValueError = unchecked((int)0xe8000019),
		kAMDPasswordProtectedError = unchecked((int)0xe800001a),
		kAMDMissingHostIDError = unchecked((int)0xe800001b),
		kAMDInvalidHostIDError = unchecked((int)0xe800001c),
		kAMDSessionActiveError = unchecked((int)0xe800001d),
		kAMDSessionInactiveError = unchecked((int)0xe800001e),
		kAMDMissingSessionIDError = unchecked((int)0xe800001f),
		kAMDInvalidSessionIDError = unchecked((int)0xe8000020),
		kAMDMissingServiceError = unchecked((int)0xe8000021),
		kAMDInvalidServiceError = unchecked((int)0xe8000022),
		kAMDInvalidCheckinError = unchecked((int)0xe8000023),
		kAMDCheckinTimeoutError = unchecked((int)0xe8000024),
		kAMDMissingPairRecordError = unchecked((int)0xe8000025)
	}

	public enum DeviceAction
	{
		kConnected,
		kDisConnected
	}

	public enum ErrorType
	{
		Unknown
	}

	public enum InstallapplicationProgress
	{
		OnUnzip,
		OnTransfer,
		OnInstall,
		Completed,
		InstallFailed
	}

	public enum kPackageCommandStatus
	{
		CreatingStagingDirectory,
		kSuccess,
		kFailure
	}

	/// <summary>
	/// The installation service's "Status" strings, parsed with case-sensitive Enum.Parse, plus the
	/// project's own None, Error and DeviceOSVersionTooLow.
	/// </summary>
	public enum kApplicationStatus
	{
		/// <summary>
		/// Names must match the service strings exactly, case included. Renaming a member makes
		/// parsing that status throw.
		/// </summary>
		None,
		CreatingStagingDirectory,
		StagingPackage,
		ExtractingPackage,
		InspectingPackage,
		TakingInstallLock,
		PreflightingApplication,
		InstallingEmbeddedProfile,
		VerifyingApplication,
		CreatingContainer,
		InstallingApplication,
		PostflightingApplication,
		SandboxingApplication,
		GeneratingApplicationMap,
		ArchivingApplication,
		RemovingApplication,
		UninstallingApplication,
		RestoringApplication,
		BrokenPipe,
		Complete,
		Error,
		DeviceOSVersionTooLow
	}

	/// <summary>
	/// Cast from AMDeviceGetInterfaceType: 1 is USB, 2 is Wi-Fi.
	/// </summary>
	public enum ConnectMode
	{
		/// <summary>
		/// There is no zero member, so an uninitialised ConnectMode is neither USB nor Wi-Fi.
		/// </summary>
		USB = 1,
		WIFI = 2
	}

	public enum ConnectNotificationMessage
	{
		/// <summary>
		/// These numbers are read from the native callback's msg field, so they must not change.
		/// </summary>
		Connected = 1,
		Disconnected = 2,
		Unsubscribed = 3
	}

	public enum HouseArrestType
	{
		None,
		Internal,
		Backup
	}

	/// <summary>
	/// key.ToString() is sent to the device as the value key, so the names are the device's keys.
	/// </summary>
	public enum DeviceInfoKey
	{
		ProductType,
		ProductVersion,
		SerialNumber,
		UniqueDeviceID,
		DeviceName,
		DeviceColor,
		WiFiAddress,
		TimeZoneOffsetFromUTC,
		RegionInfo,
		FairPlayGuid,
		FairPlayDeviceType,
		FairPlayCertificate
	}

	public enum PHBDeviceColorVariation
	{
		phbUnknown,
		phbBlack,
		phbWhite,
		phbGold,
		phbRoseGold,
		phbSilver,
		phbSpaceGray,
		phbRed
	}

	public enum ATHostSyncType
	{
		Keybag,
		Photo
	}

	/// <summary>
	/// AFC open mode passed to AFCFileRefOpen: 1 read only, 2 read-write, 3 write (truncate).
	/// iPhoneFile names it FileMode.
	/// </summary>
	public enum AfcFileMode
	{
		Read = 1,
		ReadWrite = 2,
		Write = 3
	}

	/// <summary>
	/// Handed to the notification callback by AMDeviceNotificationSubscribe.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct AMDeviceNotificationCallBackInfo
	{
		/// <summary>
		/// Field order and sizes mirror the native struct. Because dev is pointer-sized, the
		/// offsets of msg and cookie differ between 32- and 64-bit processes.
		/// </summary>
		public IntPtr dev;
		public ConnectNotificationMessage msg;
		public int cookie;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct AMRecoveryDevice
	{
		/// <summary>
		/// Marshalled as 16 inline bytes that the code treats as opaque. The size must stay 16 to
		/// match the native struct.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] data;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct AMDFUModeDevice
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] data;
	}

	/// <summary>
	/// The native side keeps only a function pointer. The delegate instance passed in must stay
	/// referenced until the subscription ends, or the garbage collector may reclaim it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void AMDeviceNotificationCallback(ref AMDeviceNotificationCallBackInfo callback_info);

	/// <summary>
	/// Same lifetime rule as AMDeviceNotificationCallback while registered.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void RecoveryNotificationCallback(ref AMRecoveryDevice callback_info);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void DfuNotificationCallback(ref AMDFUModeDevice callback_info);

	/// <summary>
	/// Same lifetime rule, for as long as AMDListenForNotifications may call it.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void ATHostConnectionAlert(IntPtr notification, IntPtr message);

	public delegate void ConnectionChangedEventHandler(object sender, ConnectionChangedEventArgs args);

	public delegate void RecoveryConnectionChangedEventHandler(object sender, RecoveryConnectionChangedEventArgs args);

	public delegate void DataTransferEventHandler(DataTransferEventArgs e);

	public delegate void InstallApplicationEventHandler(object sender, InstallApplicationEventArgs args);

	public delegate void TalkingStatusEventHandler(TalkingStatusEventArgs e);

	public delegate void FileDeleteHandler(FileDeleteEventArgs e);
}
