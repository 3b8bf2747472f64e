using System.Reflection;

namespace quameVik.Device.Resources
{
	/// <summary>
	/// The device layer's resource strings: file extensions, device folders, installation service
	/// keys and messages. ResourceManager.GetString looks a value up by its name.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// Format string taking two arguments, used in that order.
		/// </summary>
		internal static string AfcLockFailedError { get { return "AFC error {0} reading {1}"; } }
		internal static string AppDataDirIndexFileName { get { return "Index.plist"; } }
		internal static string AppDataDirectory { get { return "AppData"; } }
		internal static string AppPackageExtension { get { return ".app"; } }
		internal static string CompatibilityOverride { get { return "true"; } }
		internal static string DeviceNotConnected { get { return "The device is not connected."; } }
		/// <summary>
		/// Same format as PhoneIPATempPathFormat. Callers fill {0} and {1}, under the
		/// TransferDirectory folder.
		/// </summary>
		internal static string DeviceTmpPackageDir { get { return "PublicStaging/{0}{1}"; } }
		internal static string FileNoMatch { get { return "This file type cannot be installed."; } }
		internal static string InstProxyAppTypeOptionKey { get { return "ApplicationOptions"; } }
		/// <summary>
		/// This value is also the literal of CompatibilityOverride's key name. Its own value is the
		/// string "true", not a boolean.
		/// </summary>
		internal static string InstProxyClientOptions { get { return "CompatibilityOverride"; } }
		internal static string InstProxyPackageTypeKey { get { return "PackagePath"; } }
		internal static string InstProxyPersonalAppTypeKey { get { return "PackageType"; } }
		internal static string InstProxyPersonalAppTypeValue { get { return "Customer"; } }
		internal static string InstProxyPersonalAppTypeValue1 { get { return "Developer"; } }
		internal static string IPA { get { return ".ipa"; } }
		internal static string IPCC { get { return ".ipcc"; } }
		internal static string KupPackageExtension { get { return ".kup"; } }
		internal static string NotFindAppFile { get { return "No app was found in the package."; } }
		internal static string PhoneIPATempPathFormat { get { return "PublicStaging/{0}{1}"; } }
		internal static string TransferDirectory { get { return "PublicStaging"; } }
		internal static string UnzipFail { get { return "The package could not be unzipped."; } }
		internal static string UploadFail { get { return "The package could not be copied to the device."; } }
		/// <summary>
		/// ZipPackageExtension and ZipSuffix hold the same value.
		/// </summary>
		internal static string ZipPackageExtension { get { return ".zip"; } }
		internal static string ZipSuffix { get { return ".zip"; } }
		internal static string iTunesMetadataContainerPathKey { get { return "Container"; } }
		internal static string instproxyService { get { return "com.apple.mobile.installation_proxy"; } }

		internal static readonly StringTable ResourceManager = new StringTable();

		internal class StringTable
		{
			internal string GetString(string name)
			{
				// Static | NonPublic matches these internal static properties. Public, instance or
				// field members, including ResourceManager itself, are not found.
				PropertyInfo property = typeof(Resources).GetProperty(name, BindingFlags.Static | BindingFlags.NonPublic);
				// The properties are static, so GetValue takes a null target.
				return property == null ? null : (string)property.GetValue(null, null);
			}
		}
	}
}
