/*
 * Holds the metadata of one app package (names, versions, store ids, paths, dates, status flags
 * and an AppKit NSImage icon). Most string getters turn a null backing value into an empty string
 * and store it back, so callers can read .Length without a null check, and Equals and GetHashCode
 * rely on that. The icon is loaded lazily from AppIconUrl on first read. Identity is keyed on
 * Identifier when one is set and on PackagePath otherwise, compared case-insensitively. Two checks
 * look for a named entry by passing PackagePath to Utility.zipContains.
 */
using System;
using System.Collections.Generic;
using MonoMac.AppKit;

namespace quameVik.CoreFoundation
{
	public class PackageInfo : IDisposable
	{
		/// <summary>
		/// Gives the listed string fields an empty value, sets PurchaseDate, LastModifyDate and
		/// InstalledDate to DateTime.MinValue and ProvisionedExpirationDate to DateTime.MaxValue,
		/// and picks the starting enum values. displayName, appIcon, tag and the numbers and flags
		/// not named here keep their language defaults of null, zero or false.
		/// </summary>
		public PackageInfo()
		{
			this.name = String.Empty;
			this.version = String.Empty;
			this.appleVersion = String.Empty;
			this.identifier = String.Empty;
			this.description = String.Empty;
			this.packagePath = String.Empty;
			this.appIconUrl = String.Empty;
			this.minimumOSVersion = String.Empty;
			this.appleId = String.Empty;
			this.artistName = String.Empty;
			this.artistId = String.Empty;
			this.genre = String.Empty;
			this.genreId = String.Empty;
			this.itemId = String.Empty;
			this.price = String.Empty;
			this.fileSizeText = String.Empty;
			this.packageType = PackageType.UnKnown;
			this.applicationType = ApplicationType.User;
			this.purchaseDate = DateTime.MinValue;
			this.lastModifyDate = DateTime.MinValue;
			this.installedDate = DateTime.MinValue;
			this.pinyinSort = String.Empty;
			this.uiDeviceFamily = UIDeviceFamily.iPhone;
			this.softWatchState = SoftWatchState.FileNotExist;
			this.executableName = String.Empty;
			this.urlSchemes = String.Empty;
			this.crackedInfo = CrakedInfo.Unknow;
			this.storeId = String.Empty;
			this.reservedText1 = String.Empty;
			this.reservedText2 = String.Empty;
			this.reservedText3 = String.Empty;
			this.softwareType = String.Empty;
			this.provisionedDevices = new List<String>();
			this.provisionedExpirationDate = DateTime.MaxValue;
			this.cosignedName = String.Empty;
			this.accountHashId = String.Empty;
		}

		public List<String> ProvisionedDevices {
			get {
				return this.provisionedDevices;
			}
			set {
				// Stores the given list reference itself, so a caller can replace the
				// constructor's empty list with null or with a list it keeps changing.
				this.provisionedDevices = value;
			}
		}

		public DateTime ProvisionedExpirationDate {
			get {
				return this.provisionedExpirationDate;
			}
			set {
				this.provisionedExpirationDate = value;
			}
		}

		public Boolean IsLoadding {
			get {
				return this.isLoadding;
			}
			set {
				this.isLoadding = value;
			}
		}

		public Boolean IsBreaking {
			get {
				return this.isBreaking;
			}
			set {
				this.isBreaking = value;
			}
		}

		public tbTuiType TuiType {
			get {
				return this.tuiType;
			}
			set {
				this.tuiType = value;
			}
		}

		public string SoftwareType {
			set {
				this.softwareType = value;
			}
		}

		public Boolean IsMyWorldBox {
			set {
				this.isMyWorldBox = value;
			}
		}

		public Boolean IsRingtoneApp {
			set {
				this.isRingtoneApp = value;
			}
		}

		public Boolean IsTui {
			get {
				// True when TuiType is any of the four listed values. Because || short-circuits,
				// Utility.CheckIsTui on the identifier is only called when none of the four match.
				return (this.TuiType == tbTuiType.Tui || this.TuiType == tbTuiType.TuiHD || this.TuiType == tbTuiType.TuiStore || this.TuiType == tbTuiType.TuiStoreHD || Utility.CheckIsTui(this.Identifier));
			}
		}

		public Boolean IsVip {
			set {
				this.isVip = value;
			}
		}

		public Boolean CanInstall {
			get {
				return this.canInstall;
			}
			set {
				this.canInstall = value;
			}
		}

		public Boolean CanUpdate {
			get {
				return this.canUpdate;
			}
			set {
				this.canUpdate = value;
			}
		}

		public Int32 CheckState {
			get {
				return this.checkState;
			}
			set {
				this.checkState = value;
			}
		}

		public String DisplayName {
			get {
				return this.displayName;
			}
			set {
				this.displayName = value;
			}
		}

		public ApplicationType ApplicationType {
			get {
				return this.applicationType;
			}
			set {
				this.applicationType = value;
			}
		}

		public NSImage AppIcon {
			get {
				try {
					// With no cached image, one is built only when appIconUrl is non-empty and
					// names an existing file, so the getter can return null.
					if (object.ReferenceEquals(this.appIcon, null)) {
						if (!String.IsNullOrEmpty(this.appIconUrl) && System.IO.File.Exists(this.appIconUrl)) {
							this.appIcon = new NSImage(this.appIconUrl);
						}
					} else {
						// A cached image whose IsValid is false is rebuilt from the same path
						// without the file check. Any exception is written to the console and the
						// current cache, possibly null or the old image, is returned.
						if (!this.appIcon.IsValid) {
							this.appIcon = new NSImage(this.appIconUrl);
						}
					}
				} catch (Exception ex) {
					Console.WriteLine("AppIcon Convert Error: " + ex.Message);
				}
				return this.appIcon;
			}
			set {
				this.appIcon = value;
			}
		}

		public Int64 VersionId {
			get {
				return this.versionId;
			}
			set {
				this.versionId = value;
			}
		}

		public String Name {
			get {
				// A null assigned through the setter is replaced by an empty string on the first
				// read and written back. The other string getters that follow use the same
				// pattern.
				if (String.IsNullOrEmpty(this.name)) {
					this.name = String.Empty;
				}
				return this.name;
			}
			set {
				this.name = value;
			}
		}

		public String CosignedName {
			get {
				// Unlike Name, this returns an empty string for null without writing back, so the
				// field itself can stay null.
				if (String.IsNullOrEmpty(this.cosignedName)) {
					return String.Empty;
				}
				return this.cosignedName;
			}
			set {
				this.cosignedName = value;
			}
		}

		public String CosignedNameFormat {
			get {
				String result = this.CosignedName;
				// Removes every occurrence of the two literal substrings, first one then the
				// other. Example: "CoreUtilDemo" becomes "Demo". Calling Replace here depends on
				// CosignedName never returning null.
				result = result.Replace("CoreUtil", String.Empty).Replace("GDTMobApp", String.Empty);
				return result;
			}
		}

		public Boolean ContainerExist()
		{
			Boolean result = false;
			// True exactly when Utility.zipContains reports an iTunesMetadata.plist entry for the
			// package at PackagePath.
			if (Utility.zipContains(this.PackagePath, "iTunesMetadata.plist")) {
				result = true;
			}
			return result;
		}

		public String Version {
			get {
				if (String.IsNullOrEmpty(this.version)) {
					this.version = String.Empty;
				}
				return this.version;
			}
			set {
				this.version = value;
			}
		}

		public String AppleVersion {
			get {
				if (String.IsNullOrEmpty(this.appleVersion)) {
					this.appleVersion = String.Empty;
				}
				return this.appleVersion;
			}
			set {
				this.appleVersion = value;
			}
		}

		public String Identifier {
			get {
				if (String.IsNullOrEmpty(this.identifier)) {
					this.identifier = String.Empty;
				}
				return this.identifier;
			}
			set {
				this.identifier = value;
			}
		}

		public String Description {
			get {
				if (String.IsNullOrEmpty(this.description)) {
					this.description = String.Empty;
				}
				return this.description;
			}
			set {
				this.description = value;
			}
		}

		public String PackagePath {
			get {
				if (String.IsNullOrEmpty(this.packagePath)) {
					this.packagePath = String.Empty;
				}
				return this.packagePath;
			}
			set {
				this.packagePath = value;
			}
		}

		public String AppIconUrl {
			get {
				if (String.IsNullOrEmpty(this.appIconUrl)) {
					this.appIconUrl = String.Empty;
				}
				return this.appIconUrl;
			}
			set {
				this.appIconUrl = value;
			}
		}

		public String AppleId {
			get {
				if (String.IsNullOrEmpty(this.appleId)) {
					this.appleId = String.Empty;
				}
				return this.appleId;
			}
			set {
				this.appleId = value;
			}
		}

		public String acctHashId {
			get {
				if (String.IsNullOrEmpty(this.accountHashId)) {
					this.accountHashId = String.Empty;
				}
				return this.accountHashId;
			}
			set {
				this.accountHashId = value;
			}
		}

		public String ArtistName {
			get {
				if (String.IsNullOrEmpty(this.artistName)) {
					this.artistName = String.Empty;
				}
				return this.artistName;
			}
			set {
				this.artistName = value;
			}
		}

		public String ArtistId {
			get {
				if (String.IsNullOrEmpty(this.artistId)) {
					this.artistId = String.Empty;
				}
				return this.artistId;
			}
			set {
				this.artistId = value;
			}
		}

		public String Genre {
			get {
				if (String.IsNullOrEmpty(this.genre)) {
					this.genre = String.Empty;
				}
				return this.genre;
			}
			set {
				this.genre = value;
			}
		}

		public String GenreId {
			get {
				if (String.IsNullOrEmpty(this.genreId)) {
					this.genreId = String.Empty;
				}
				return this.genreId;
			}
			set {
				this.genreId = value;
			}
		}

		public String ItemId {
			get {
				if (String.IsNullOrEmpty(this.itemId)) {
					this.itemId = String.Empty;
				}
				return this.itemId;
			}
			set {
				this.itemId = value;
			}
		}

		public String Price {
			get {
				if (String.IsNullOrEmpty(this.price)) {
					this.price = String.Empty;
				}
				return this.price;
			}
			set {
				this.price = value;
			}
		}

		public Int64 FileSize {
			get {
				return this.fileSize;
			}
			set {
				// The text is regenerated only when the value changes. Because fileSize starts at
				// 0 and fileSizeText starts empty, setting FileSize to 0 on a fresh object leaves
				// the text empty instead of formatting it.
				if (this.fileSize != value) {
					this.fileSize = value;
					this.fileSizeText = Utility.FormatFileSize(value);
				}
			}
		}

		public String MinimumOSVersion {
			get {
				if (String.IsNullOrEmpty(this.minimumOSVersion)) {
					this.minimumOSVersion = String.Empty;
				}
				return this.minimumOSVersion;
			}
			set {
				this.minimumOSVersion = value;
			}
		}

		public PackageType PackageType {
			get {
				return this.packageType;
			}
			set {
				this.packageType = value;
			}
		}

		public String PinyinSort {
			get {
				return this.pinyinSort;
			}
			set {
				this.pinyinSort = value;
			}
		}

		public UIDeviceFamily UIDeviceFamily {
			get {
				return this.uiDeviceFamily;
			}
			set {
				this.uiDeviceFamily = value;
			}
		}

		public DateTime PurchaseDate {
			get {
				return this.purchaseDate;
			}
			set {
				this.purchaseDate = value;
			}
		}

		public Int64 VersionNumber {
			get {
				return this.versionNumber;
			}
			set {
				this.versionNumber = value;
			}
		}

		public Object Tag {
			get {
				return this.tag;
			}
			set {
				this.tag = value;
			}
		}

		public SoftWatchState SoftWatchState {
			get {
				return this.softWatchState;
			}
			set {
				this.softWatchState = value;
			}
		}

		public Boolean UIFileSharingEnabled {
			get {
				return this.uiFileSharingEnabled;
			}
			set {
				this.uiFileSharingEnabled = value;
			}
		}

		public String ExecutableName {
			get {
				return this.executableName;
			}
			set {
				this.executableName = value;
			}
		}

		public String UrlSchemes {
			get {
				return this.urlSchemes;
			}
			set {
				this.urlSchemes = value;
			}
		}

		public CrakedInfo CrackedInfo {
			get {
				return this.crackedInfo;
			}
			set {
				this.crackedInfo = value;
			}
		}

		public DateTime LastModifyDate {
			get {
				return this.lastModifyDate;
			}
			set {
				this.lastModifyDate = value;
			}
		}

		public DateTime InstalledDate {
			// The private field's only assignment is the constructor's DateTime.MinValue.
			get {
				return this.installedDate;
			}
		}

		public String StoreId {
			get {
				return this.storeId;
			}
			set {
				this.storeId = value;
			}
		}

		public Boolean IsBackuping {
			get {
				return this.isBackuping;
			}
			set {
				this.isBackuping = value;
			}
		}

		public void Dispose()
		{
			// It only calls GC.SuppressFinalize and leaves the cached NSImage and all other fields
			// as they are.
			GC.SuppressFinalize(this);
		}

		public override int GetHashCode()
		{
			// Hashes Identifier when it is non-empty, otherwise PackagePath. Both use a
			// current-culture case-insensitive comparer, so "Com.App" and "com.app" hash alike,
			// matching the case-insensitive String.Compare calls in Equals.
			if (this.Identifier.Length > 0) {
				return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Identifier);
			}
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.PackagePath);
		}

		public override bool Equals(object obj)
		{
			Boolean result = false;
			if (object.ReferenceEquals(obj, null)) {
				return false;
			}
			if (object.ReferenceEquals(obj, this)) {
				return true;
			}
			// The exact runtime types must match, so a PackageInfo never equals a
			// FileSharingPackageInfo or UpdatePackageInfo holding the same data.
			if (this.GetType() != obj.GetType()) {
				return false;
			}
			PackageInfo packageInfo = (PackageInfo)obj;
			if (packageInfo != null) {
				// When this object has an identifier, both identifiers must match ignoring case.
				// In addition, either this object's non-empty Version must match the other's
				// ignoring case, or this object's positive VersionId must equal the other's.
				// Example: "com.a" and "COM.A" with versions "1.0" and "1.0" gives true. Empty
				// versions on both sides with VersionId 0 gives false.
				if (this.Identifier.Length > 0) {
					if (String.Compare(this.Identifier, packageInfo.Identifier, true) == 0) {
						if ((this.Version.Length > 0 && String.Compare(this.Version, packageInfo.Version, true) == 0) || (this.VersionId > 0L && this.VersionId == packageInfo.VersionId)) {
							result = true;
						}
					}
				} else {
					// Without an identifier, the two objects are equal when their PackagePath
					// values match ignoring case. Two empty paths therefore count as equal.
					if (String.Compare(this.PackagePath, packageInfo.PackagePath, true) == 0) {
						result = true;
					}
				}
			}
			return result;
		}

		public Boolean CheckSDKGame()
		{
			// Uses the same zip-entry lookup as ContainerExist, with a different entry name.
			return Utility.zipContains(this.PackagePath, "SDK_GAME_ENTRY_PLACEHOLDER");
		}

	    private String name;

	    private String version;

	    private String appleVersion;

	    private String identifier;

	    private String description;

	    private String packagePath;

	    private String appIconUrl;

	    private String minimumOSVersion;

	    private String appleId;

	    private String artistName;

	    private String artistId;

	    private String genre;

	    private String genreId;

	    private String itemId;

	    private String price;

	    /// <summary>
	    /// Display text paired with fileSize. It is written only by the constructor and by the
	    /// FileSize setter when the value changes.
	    /// </summary>
	    private String fileSizeText;

	    private Int64 fileSize;

	    private PackageType packageType;

	    private ApplicationType applicationType;

	    private DateTime purchaseDate;

	    private DateTime lastModifyDate;

	    private DateTime installedDate;

	    private String pinyinSort;

	    private UIDeviceFamily uiDeviceFamily;

	    /// <summary>
	    /// Cache filled by the AppIcon getter or its setter. It stays null until one of them stores
	    /// an image.
	    /// </summary>
	    private NSImage appIcon;

	    private Int64 versionNumber;

	    private SoftWatchState softWatchState;

	    private Boolean uiFileSharingEnabled;

	    private String executableName;

	    private String urlSchemes;

	    private CrakedInfo crackedInfo;

	    private String storeId;

	    private Int64 versionId;

	    private String reservedText1;

	    private Object tag;

	    private String reservedText2;

	    private String reservedText3;

	    private Boolean isMyWorldBox;

	    private tbTuiType tuiType;

	    private String softwareType;

	    private List<String> provisionedDevices;

	    private DateTime provisionedExpirationDate;

	    private Boolean isRingtoneApp;

	    private Boolean isVip;

	    private Boolean isLoadding;

	    private Boolean isBreaking;

	    private Boolean canInstall;

	    private Boolean canUpdate;

	    private Int32 checkState;

	    private String displayName;

	    private String cosignedName;

	    private String accountHashId;

	    private Boolean isBackuping;
	}
}
