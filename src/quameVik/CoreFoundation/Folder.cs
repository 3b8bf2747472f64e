/*
 * Builds absolute paths for the program's folders: an application folder and its resources derived
 * from the running assembly, a document root under the user's personal folder with caches,
 * downloads, plugins and backups beneath it, and scratch folders under the system temp path. Most
 * getters create their directory on every read through CreateFolder, which swallows failures, so a
 * returned path may not exist. DownloadRingtoneFolder and DownloadMusicFolder use CheckFolder
 * instead, which builds each level, and CheckDefaultFolder prepares the common set in one pass.
 */
using System;
using System.IO;
using System.Reflection;

namespace quameVik.CoreFoundation
{
	public sealed class Folder
	{
		public static string AppFolder {
			get {
				// Directory of the executing assembly; cutting at its last "/" yields its parent,
				// e.g. ".../App.app/Contents/MonoBundle" becomes ".../App.app/Contents". A
				// directory with no "/" makes Substring throw.
				string text = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
				text = text.Substring (0, text.LastIndexOf ("/"));
				return text;
			}
		}

		public static string AppResourceFolder {
			get {
				
				string text = Path.GetDirectoryName (Assembly.GetExecutingAssembly ().Location);
				text = text.Substring (0, text.LastIndexOf ("/")) + "/Resources";
				return text;
			}
		}

		public static string CacheFolder {
			get {
				// Rebuilt and re-created on each read, so a folder deleted at runtime comes back
				// on the next access.
				string text = string.Format ("{0}/Caches", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		// appIcon 缓存目录
		public static string AppImageCacheFolder {
			get {
				string text = string.Format ("{0}/Caches/Appstore/app-img", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		/// <summary>
		/// a 站安装目录
		/// </summary>
		public static string CacheAInstallFolder {
			get {
				string text = string.Format ("{0}/Caches/Appstore/ainstall", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string CacheDeviceImageFolder {
			get {
				string text = string.Format ("{0}/Caches/Appstore/iProductImages", DocumentFolder); 
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string CacheImageFolder {
			get {
				string text = string.Format ("{0}/Caches/Appstore/img", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string CacheSiteFolder {
			get {
				string text = string.Format ("{0}/Caches/h5/static", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string CacheAppsFolder {
			get {
				string text = string.Format ("{0}/Caches/h5/Apps", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string Mp4Folder {
			get {
				string text = string.Format ("{0}/Spool/DynamicNotification", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string TempFolder {
			get {
                // Unlike the document-based folders, the temp folders end with "/", so callers
                // append a name without a separator, as GetTempFilePath does.
                string text = string.Format("{0}91helper/", Path.GetTempPath());
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string TempPhotoFolder {
			get {
                string text = string.Format("{0}91helperPhoto/", Path.GetTempPath());
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string DownloadTempFolder {
			get {
                string text = string.Format("{0}91helperDownloadTemp/", Path.GetTempPath());
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string DocumentFolder {
			get {
                // This getter does not create the directory; CheckDefaultFolder does, and each
                // subfolder getter makes it implicitly because Directory.CreateDirectory also
                // creates missing parents.
                string text = string.Format("{0}/Documents/91help", Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd('/') + "/");
				return text;
			}
		}

		public static string BackupFolder {
			get {
				string text = string.Format ("{0}/Caches/ibackupdata", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string BackupAppRecordFolder {
			get {
				// Not created here; only the BackupFolder parent is ensured.
				return BackupFolder + "/AppRecord";
			}
		}


		public static string DownloadFolder {
			get {
				string text = string.Format ("{0}/Downloads", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string PublicStaging {
			get {
				string text = string.Format ("{0}/PublicStaging", TempFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string Plugins {
			get {
				string text = string.Format ("{0}/Plugins", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string CachePackagesFolder {
			get {
				string text = string.Format ("{0}/Caches/iOS", DocumentFolder);
				Folder.CreateFolder (text);
				return text;
			}
		}

		public static string CrashLogPCInfo {
			get {
				// A file path, not a folder, placed inside AppFolder.
				return Folder.AppFolder + "/application.log";
			}
		}

		public static string DownloadRingtoneFolder {
			get {
                string RingtonePath = Path.Combine(DocumentFolder, "Ringtone");
                // Uses CheckFolder, which creates each level and prints failures to the console;
                // its result is ignored here.
                CheckFolder(RingtonePath);
                return RingtonePath;
			}
		}

		public static string DownloadMusicFolder {
			get {
                string MusicPath = Path.Combine(DocumentFolder, "Music");
                CheckFolder(MusicPath);
                return MusicPath;
			}
		}

        /// <summary>
        /// Returns true if the path already exists or exists after trying to create it, and false
        /// when an exception escapes the loop.
        /// </summary>
        public static bool CheckFolder(string path)
        {
            bool result = false;
            try
            {
                if (!Directory.Exists(path))
                {
                    // Backslashes become "/" and empty segments are dropped, so "/a//b\c" splits
                    // into a, b and c.
                    string[] pathSub = path.Replace(@"\", "/").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 1; i <= pathSub.Length; i++)
                    {
                        // Builds each prefix in turn and roots it at "/": for "a/b/c" the loop
                        // tries "/a", "/a/b", "/a/b/c", skipping those that exist.
                        string curPath = string.Join("/", pathSub, 0, i);
                        if (!curPath.StartsWith("file:///") && !curPath.StartsWith("/"))
                        {
                            curPath = "/" + curPath;
                        }
                        if (!string.IsNullOrEmpty(curPath) && curPath != "file:///" && !Directory.Exists(curPath))
                            try
                            {
                                // A failure at one level is ignored and the loop moves on; the
                                // final Exists check decides the result.
                                Directory.CreateDirectory(curPath);
                            }
                            catch { }
                    }
                    result = Directory.Exists(path);
                }
                else { result = true; }
            }
            catch (System.Exception exp)
            {
                Console.WriteLine("CheckFolder:" + exp.Message);
            }
            return result;
        }

        public static bool CheckDefaultFolder()
        {
            bool result = true;
            try
            {
                // Reading TempFolder here already ran CreateFolder, which fails silently when a
                // plain file occupies that path.
                string temp = TempFolder.TrimEnd('/');
                // Such a file is unlocked and deleted so the later CheckFolder(TempFolder) can
                // make the directory.
                if (File.Exists(temp))
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(temp);
                        if (fileInfo.IsReadOnly)
                        {
                            fileInfo.IsReadOnly = false;
                        }
                        File.Delete(temp);
                    }
                    catch { }
                }
                // Each getter below also creates its folder when read, so these calls mainly
                // report failures; their results are ignored.
                CheckFolder(BackupFolder);
                CheckFolder(CacheFolder);
                CheckFolder(CachePackagesFolder);
                CheckFolder(DocumentFolder);
                CheckFolder(DownloadFolder);
                CheckFolder(PublicStaging);
                CheckFolder(Plugins);
                CheckFolder(TempFolder);

                // Only an exception escaping this block yields false.
                result = true;
            }
            catch
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Errors are swallowed, so callers get no signal when the folder cannot be made.
        /// </summary>
        public static void CreateFolder(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }
            }
            catch
            {
            }
        }

		public static string GetTempFilePath ()
		{
			// Appends the first 8 hex digits of a new GUID to TempFolder, e.g. ".../a3f09c1e"; the
			// file is not created and the name has no extension.
			return Folder.TempFolder + Guid.NewGuid ().ToString ("N").Substring (0, 8);
		}
	}
}
//End Class
