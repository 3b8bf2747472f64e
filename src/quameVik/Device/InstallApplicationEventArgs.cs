/*
 * Event-argument types for app install, uninstall and package-command progress, plus an empty
 * abstract base, a sync-message record and a device path mapper. The argument classes are filled
 * in their constructors and read through getters. Several set some strings to empty first, so
 * those read as empty rather than null unless a parameter replaces them. iPhonePath works
 * differently: each property passes a fixed template path through CheckPath. CheckPath picks a
 * layout by comparing the stored firmware number with 113 and, unless the device is jailbroken,
 * strips photo-cache names and forces a leading slash.
 */
using quameVik.CoreFoundation;
using System;
using System.Collections.Generic;
namespace quameVik.Device
{
	public class InstallApplicationEventArgs : EventArgs
	{
		private string lastErrMsg;
		private InstallapplicationProgress progress;
		private string strFileDir;
		private string strFilePath;
		private InstallFailureType installFailType;
		public InstallFailureType InstallFailureType
		{
			get
			{
				return this.installFailType;
			}
		}
		public InstallapplicationProgress InstallProgress
		{
			get
			{
				return this.progress;
			}
		}
		public string LastErrMsg
		{
			get
			{
				return this.lastErrMsg;
			}
		}
		public string FileName
		{
			get
			{
				return this.strFilePath;
			}
		}
		/// <summary>
		/// Progress-only form: FileName reads as empty, LastErrMsg stays null, and
		/// InstallFailureType keeps its enum zero value.
		/// </summary>
		public InstallApplicationEventArgs(InstallapplicationProgress progress)
		{
			this.strFileDir = string.Empty;
			this.strFilePath = string.Empty;
			this.progress = progress;
		}
		/// <summary>
		/// Failure form without a file, so FileName still reads as empty.
		/// </summary>
		public InstallApplicationEventArgs(InstallapplicationProgress progress, InstallFailureType installFailType, string LastErrMsg)
		{
			this.strFileDir = string.Empty;
			this.strFilePath = string.Empty;
			this.progress = progress;
			this.lastErrMsg = LastErrMsg;
			this.installFailType = installFailType;
		}
		/// <summary>
		/// Full form. A null filePath replaces the empty default, so FileName can then return null.
		/// </summary>
		public InstallApplicationEventArgs(InstallapplicationProgress progress, string filePath, InstallFailureType installFailType, string LastErrMsg)
		{
			this.strFileDir = string.Empty;
			this.strFilePath = string.Empty;
			this.strFilePath = filePath;
			this.progress = progress;
			this.lastErrMsg = LastErrMsg;
			this.installFailType = installFailType;
		}
	}
	public class InstallApplicationCompletedEventArgs : EventArgs
	{
		private FileSharingPackageInfo m_info;
		private bool result;
		private string udid;
		public FileSharingPackageInfo Info
		{
			get
			{
				return this.m_info;
			}
			set
			{
				this.m_info = value;
			}
		}
		public string UDID
		{
			set
			{
				this.udid = value;
			}
		}
		/// <summary>
		/// The udid goes through the UDID setter after the empty default, so a null udid leaves the
		/// field null. The package info is stored as passed, with no copy or null check.
		/// </summary>
		public InstallApplicationCompletedEventArgs(bool blnResult, string udid, FileSharingPackageInfo item)
		{
			this.udid = string.Empty;
			this.result = blnResult;
			this.UDID = udid;
			this.Info = item;
		}
	}
	public class UninstallApplicationCompletedEventArgs : EventArgs
	{
		private string bundleId;
		public string Identifier
		{
			set
			{
				this.bundleId = value;
			}
		}
		/// <summary>
		/// The identifier is stored through the write-only Identifier setter after the empty
		/// default, so a null argument leaves the field null.
		/// </summary>
		public UninstallApplicationCompletedEventArgs(string identifier)
		{
			this.bundleId = string.Empty;
			this.Identifier = identifier;
		}
	}
	public class TalkingStatusEventArgs : EventArgs
	{
		private bool cancel;
		private string command;
		private string errorText;
		private string fileName;
		private InstallFailureType installFailType;
		private int percentComplete;
		private kPackageCommandStatus state;
		private kApplicationStatus status;
		public string Command
		{
			get
			{
				return this.command;
			}
			set
			{
				this.command = value;
			}
		}
		public InstallFailureType InstallFailureType
		{
			get
			{
				return this.installFailType;
			}
		}
		public string ErrorText
		{
			get
			{
				return this.errorText;
			}
		}
		public bool Cancel
		{
			get
			{
				return this.cancel;
			}
			set
			{
				this.cancel = value;
			}
		}
		public kPackageCommandStatus State
		{
			get
			{
				return this.state;
			}
		}
		public string FileName
		{
			get
			{
				return this.fileName;
			}
		}
		public int PercentComplete
		{
			get
			{
				return this.percentComplete;
			}
		}
		public kApplicationStatus Status
		{
			get
			{
				return this.status;
			}
		}
		/// <summary>
		/// Name-only form: percentComplete is 0, state and installFailType keep their enum zero
		/// values, Cancel is false, and Command and ErrorText read as empty.
		/// </summary>
		public TalkingStatusEventArgs(string fName)
		{
			this.status = kApplicationStatus.None;
			this.fileName = string.Empty;
			this.command = string.Empty;
			this.errorText = string.Empty;
			this.fileName = fName;
		}
		/// <summary>
		/// The chained constructor runs first and ends by setting command to empty. This body then
		/// stores the given command, so Command returns the argument.
		/// </summary>
		public TalkingStatusEventArgs(kApplicationStatus status, int percent, string fName, kPackageCommandStatus state, string command) : this(status, percent, fName, state)
		{
			this.command = command;
		}
		/// <summary>
		/// Status is reset to None and then replaced by the argument. ErrorText stays empty,
		/// installFailType keeps its zero value, and Command ends up empty.
		/// </summary>
		public TalkingStatusEventArgs(kApplicationStatus status, int percent, string fName, kPackageCommandStatus state)
		{
			this.status = kApplicationStatus.None;
			this.fileName = string.Empty;
			this.command = string.Empty;
			this.errorText = string.Empty;
			this.status = status;
			this.percentComplete = percent;
			this.fileName = fName;
			this.state = state;
			this.Cancel = false;
			this.command = string.Empty;
		}
		/// <summary>
		/// Error form: FileName and Command read as empty, and state keeps its zero value.
		/// </summary>
		public TalkingStatusEventArgs(kApplicationStatus status, int percent, string lastErrMsg)
		{
			this.status = kApplicationStatus.None;
			this.fileName = string.Empty;
			this.command = string.Empty;
			this.errorText = string.Empty;
			this.status = status;
			this.percentComplete = percent;
			this.errorText = lastErrMsg;
		}
		public TalkingStatusEventArgs(string fileName, string lastErrMsg)
		{
			this.status = kApplicationStatus.None;
			this.fileName = string.Empty;
			this.command = string.Empty;
			this.errorText = string.Empty;
			this.fileName = fileName;
			this.errorText = lastErrMsg;
		}
		/// <summary>
		/// Chains into the two-string constructor, so status is None, percent is 0 and Command is
		/// empty, and then adds the failure type.
		/// </summary>
		public TalkingStatusEventArgs(string fileName, InstallFailureType installFailType, string lastErrMsg) : this(fileName, lastErrMsg)
		{
			this.installFailType = installFailType;
		}
		/// <summary>
		/// Sets everything except state and installFailType, which keep their enum zero values.
		/// </summary>
		public TalkingStatusEventArgs(string fileName, kApplicationStatus status, int percent, string lastErrMsg, string command)
		{
			this.status = kApplicationStatus.None;
			this.fileName = string.Empty;
			this.command = string.Empty;
			this.errorText = string.Empty;
			this.fileName = fileName;
			this.status = status;
			this.percentComplete = percent;
			this.errorText = lastErrMsg;
			this.command = command;
		}
	}
	/// <summary>
	/// Has no members, so deriving types get only the shared base type from it.
	/// </summary>
	public abstract class DeviceFunction
	{
	}
	public class ATHostMessage : EventArgs
	{
		/// <summary>
		/// The property hands out the stored array itself, so changes made through any holder of
		/// the reference are shared.
		/// </summary>
		private byte[] _GrappaData;
		private int _GrappaID;
		private int _Media;
		private int _Ringtone;
		private int _VoiceMemo;
		private int _Photo;
		private bool _SyncAllowed;
		private bool _ReadyForSync;
		private bool _AssetManifest;
		private bool _SyncFailed;
		private Dictionary<string, string> _dictAssetID;
		public bool SyncFailed
		{
			get
			{
				return this._SyncFailed;
			}
			set
			{
				this._SyncFailed = value;
			}
		}
		public int Media
		{
			get
			{
				return this._Media;
			}
			set
			{
				this._Media = value;
			}
		}
		public int GrappaID
		{
			get
			{
				return this._GrappaID;
			}
			set
			{
				this._GrappaID = value;
			}
		}
		public byte[] GrappaData
		{
			get
			{
				return this._GrappaData;
			}
			set
			{
				this._GrappaData = value;
			}
		}
		public int Ringtone
		{
			get
			{
				return this._Ringtone;
			}
			set
			{
				this._Ringtone = value;
			}
		}
		public int VoiceMemo
		{
			get
			{
				return this._VoiceMemo;
			}
			set
			{
				this._VoiceMemo = value;
			}
		}
		public int Photo
		{
			set
			{
				this._Photo = value;
			}
		}
		public bool SyncAllowed
		{
			get
			{
				return this._SyncAllowed;
			}
			set
			{
				this._SyncAllowed = value;
			}
		}
		public bool ReadyForSync
		{
			get
			{
				return this._ReadyForSync;
			}
			set
			{
				this._ReadyForSync = value;
			}
		}
		public bool AssetManifest
		{
			get
			{
				return this._AssetManifest;
			}
			set
			{
				this._AssetManifest = value;
			}
		}
		/// <summary>
		/// Getter-only, but it returns the live dictionary, so callers add or remove entries on the
		/// message directly.
		/// </summary>
		public Dictionary<string, string> DictAssetID
		{
			get
			{
				return this._dictAssetID;
			}
		}
		public ATHostMessage()
		{
			// Created up front, and the field has no other assignment, so DictAssetID is never
			// null.
			this._dictAssetID = new Dictionary<string, string>();
		}
	}
	public class iPhonePath
	{
		private bool isIPAD;
		private bool isJailBreak;
		private int firmwareVersion;
		public string AirlockMedia
		{
			get
			{
				return this.CheckPath("/ROOT/Media");
			}
		}
		public string AirlockMediaArtwork
		{
			get
			{
				return this.CheckPath("/ROOT/Media/Artwork");
			}
		}
		public string AirlockPhoto
		{
			get
			{
				return this.CheckPath("/ROOT/Media/Photos");
			}
		}
		public string PhotosThumbsFolder
		{
			get
			{
				return this.CheckPath("/ROOT/Media/Photos/Thumbs");
			}
		}
		public string AirlockRingtone
		{
			get
			{
				return this.CheckPath("/ROOT/Media/Ringtones");
			}
		}
		public string BooksFolder
		{
			get
			{
				return this.CheckPath("/ROOT/Books");
			}
		}
		public string BooksPlist
		{
			get
			{
				return this.CheckPath("/ROOT/Books/Books.plist");
			}
		}
		public string BooksPurchasesFolder
		{
			get
			{
				return this.CheckPath("/ROOT/Books/Purchases");
			}
		}
		public string BooksPurchasesPlist
		{
			get
			{
				return this.CheckPath("/ROOT/Books/Purchases/Books.plist");
			}
		}
		public string iTunesArtworkDB
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/iTunes/Artwork/Originals/Artwork.db");
			}
		}
		public string iTunesArtworkFolder
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/iTunes/Artwork/Originals");
			}
		}
		public string iTunesCDB
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/iTunes/CacheDatabase.plist");
			}
		}
		public string iTunesControlFolder
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control");
			}
		}
		public string iTunesControlRingtonesSyncFolder
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/Ringtones.sync");
			}
		}
		public string iTunesControlSyncMediaFolder
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/Sync/Media");
			}
		}
		public string iTunesDB
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/iTunes/iTunesDB");
			}
		}
		public string iTunesLock
		{
			get
			{
				return this.CheckPath("/ROOT/iTunes_Control/iTunes/lock");
			}
		}
		public string iTunesPhotoFolder
		{
			get
			{
				// On a non-jailbroken device, CheckPath removes the com.apple.itunes.photos
				// segment, so this yields "/Media/" at 113 and above and "/ROOT/" below. The
				// lowercase "photos" is not touched by the case-sensitive Photos replacement.
				return this.CheckPath("/ROOT/com.apple.itunes.photos");
			}
		}
		/// <summary>
		/// Uses the same template as PhotosThumbsFolder, so both always map to the same result.
		/// </summary>
		public string iTunesPhotoThumbsFolder
		{
			get
			{
				return this.CheckPath("/ROOT/Media/Photos/Thumbs");
			}
		}
		public string PhotosSyncFolder
		{
			get
			{
				return this.CheckPath("/ROOT/Photos.sync");
			}
		}
		public string RecordingsSyncFolder
		{
			get
			{
				return this.CheckPath("/ROOT/Recording.sync");
			}
		}
		public string RingtonesPlist
		{
			get
			{
				return this.CheckPath("/ROOT/Ringtones.plist");
			}
		}
		public string VoiceMemosDB
		{
			get
			{
				return this.CheckPath("/ROOT/Recordings/Recordings.db");
			}
		}
		public iPhonePath(int firmwareVersion, bool isJailBreak, bool isIPAD)
		{
			this.isIPAD = isIPAD;
			this.isJailBreak = isJailBreak;
			this.firmwareVersion = firmwareVersion;
		}
		/// <summary>
		/// Maps a template between two layouts by plain substring replacement, which is ordinal,
		/// case-sensitive and replaces every occurrence. The layout choice depends only on the
		/// firmware number and the jailbreak flag given to the constructor.
		/// </summary>
		public string CheckPath(string iPath)
		{
			// At or above 113, ROOT becomes Media and Photos becomes PhotoData. For example,
			// "/ROOT/Photos.sync" becomes "/Media/PhotoData.sync".
			if (this.firmwareVersion >= 113)
			{
				iPath = iPath.Replace("ROOT", "Media");
				iPath = iPath.Replace("Photos", "PhotoData");
			}
			else
			{
				// Below 113 the reverse mapping runs, so a path written in the newer form is
				// turned back. "/ROOT/Books/Books.plist" is returned unchanged.
				iPath = iPath.Replace("Media", "ROOT");
				iPath = iPath.Replace("PhotoData", "Photos");
			}
			// Only non-jailbroken devices get the cache-name removal and the leading-slash
			// guarantee. Jailbroken paths come back after the layout mapping alone.
			if (!this.isJailBreak)
			{
				// This test only skips needless work, since replacing a missing substring would
				// return the path unchanged anyway.
				if (iPath.IndexOf("ipod_photo_cache") >= 0 || iPath.IndexOf("com.apple.itunes.photos") >= 0)
				{
					iPath = iPath.Replace("ipod_photo_cache", string.Empty).Replace("com.apple.itunes.photos", string.Empty);
				}
				// Makes the result absolute even when a path passed in directly lacks the leading
				// slash.
				if (!iPath.StartsWith("/"))
				{
					iPath = "/" + iPath;
				}
			}
			return iPath;
		}
	}
}
