using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using quameVik.CoreFoundation;

namespace quameVik.Device
{
	/// <summary>
	/// Reads an app package's Info.plist (an .ipa's Payload/*.app/Info.plist, or an .app folder's)
	/// through the project's own plist code, and fills a package info from it.
	/// </summary>
	internal static class PackageInfoReader
	{
		/// <summary>
		/// The Info.plist is parsed on every call. When it cannot be read, the object is still
		/// returned, but only PackagePath is set.
		/// </summary>
		public static FileSharingPackageInfo GetPackageInfo(string pkgPath)
		{
			FileSharingPackageInfo info = new FileSharingPackageInfo();
			Fill(info, pkgPath);
			return info;
		}

		/// <summary>
		/// Null when the package has no readable Info.plist.
		/// </summary>
		public static PackageInfo GetPackageInfo(string path, bool loadIcon, bool loadProvision)
		{
			PackageInfo info = new PackageInfo();
			return Fill(info, path) ? info : null;
		}

		/// <summary>
		/// Marks the store client apps (TUI) by their identifier: the iPad client is TuiHD.
		/// </summary>
		public static void InitTuiType(FileSharingPackageInfo info, Dictionary<object, object> values)
		{
			// The exact iPad client identifier is tested before CheckIsTui, so it always gets
			// TuiHD and never Tui. An identifier matching neither leaves TuiType unchanged.
			if (info.Identifier == TuiSKUConst.IPADAPPCATEGORY_ID)
			{
				info.TuiType = tbTuiType.TuiHD;
			}
			else if (Utility.CheckIsTui(info.Identifier))
			{
				info.TuiType = tbTuiType.Tui;
			}
		}

		private static bool Fill(PackageInfo info, string path)
		{
			// PackagePath is set before the plist is read, so it is present even when Fill returns
			// false.
			info.PackagePath = path;
			Dictionary<object, object> plist = ReadInfoPlist(path);
			if (plist == null)
			{
				return false;
			}
			info.Identifier = Text(plist, "CFBundleIdentifier");
			info.Name = Text(plist, "CFBundleDisplayName");
			// The display name wins. CFBundleName is used only when the display name is missing or
			// empty.
			if (string.IsNullOrEmpty(info.Name))
			{
				info.Name = Text(plist, "CFBundleName");
			}
			info.Version = Text(plist, "CFBundleVersion");
			info.AppleVersion = Text(plist, "CFBundleShortVersionString");
			info.MinimumOSVersion = Text(plist, "MinimumOSVersion");
			info.ExecutableName = Text(plist, "CFBundleExecutable");
			// A missing key means false. A present value goes through Convert.ToBoolean.
			info.UIFileSharingEnabled = plist.ContainsKey("UIFileSharingEnabled") && Convert.ToBoolean(plist["UIFileSharingEnabled"]);
			info.PackageType = PackageType.iPA;
			info.ApplicationType = ApplicationType.User;
			// Two entries mean both families. A single entry equal to 2 means iPad. An absent key,
			// a non-array value or anything else, such as [1], falls back to iPhone.
			object[] family = plist.ContainsKey("UIDeviceFamily") ? plist["UIDeviceFamily"] as object[] : null;
			if (family != null && family.Length == 2)
			{
				info.UIDeviceFamily = UIDeviceFamily.iPhoneAndiPad;
			}
			else if (family != null && family.Length == 1 && Convert.ToInt32(family[0]) == 2)
			{
				info.UIDeviceFamily = UIDeviceFamily.iPad;
			}
			else
			{
				info.UIDeviceFamily = UIDeviceFamily.iPhone;
			}
			// An .app folder is not a file, so FileSize is set only for package files.
			if (File.Exists(path))
			{
				info.FileSize = new FileInfo(path).Length;
			}
			return true;
		}

		private static string Text(Dictionary<object, object> plist, string key)
		{
			// Missing keys read as an empty string, so callers can test with IsNullOrEmpty.
			return plist.ContainsKey(key) ? Convert.ToString(plist[key]) : string.Empty;
		}

		private static Dictionary<object, object> ReadInfoPlist(string path)
		{
			if (Directory.Exists(path))
			{
				string file = Path.Combine(path, "Info.plist");
				return File.Exists(file) ? CoreFoundation.ReadPlist_managed(file) as Dictionary<object, object> : null;
			}
			if (!File.Exists(path))
			{
				return null;
			}
			using (ZipFile zip = new ZipFile(path))
			{
				foreach (ZipEntry entry in zip)
				{
					string[] parts = entry.Name.Split('/');
					// Only entries exactly three segments deep match, as in
					// Payload/X.app/Info.plist. Info.plist files nested deeper in the bundle are
					// skipped. Payload and .app match in any case, Info.plist only exactly. The
					// first match wins.
					if (parts.Length == 3 && string.Equals(parts[0], "Payload", StringComparison.OrdinalIgnoreCase)
						&& parts[1].EndsWith(".app", StringComparison.OrdinalIgnoreCase) && parts[2] == "Info.plist")
					{
						byte[] data = new byte[entry.Size];
						using (Stream stream = zip.GetInputStream(entry))
						{
							int read = 0;
							// Stream.Read may return fewer bytes than asked, so reading loops. At
							// end of stream it stops early and the rest of the buffer stays zero.
							while (read < data.Length)
							{
								int count = stream.Read(data, read, data.Length - read);
								if (count <= 0)
								{
									break;
								}
								read += count;
							}
						}
						return CoreFoundation.ManagedPropertyListFromXMLData(data) as Dictionary<object, object>;
					}
				}
			}
			return null;
		}
	}
}
