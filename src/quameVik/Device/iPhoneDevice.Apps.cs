/*
 * Installs application packages on a connected device and keeps a cache of the device's installed
 * apps. The public InstallApplication first checks or unzips the package and reads its package
 * info. On devices that are not jailbroken it checks provisioning. It may back up the old app's
 * sandbox and uninstall it, then transfers the package and installs it through the installation
 * proxy service, and on success restores the app record and sandbox data. Progress and failures go
 * to the caller's callbacks. The cache mInstalledApps is built by GetInstalledApplications, filled
 * with details by GetInstalledApplicationsDetail and trimmed by UninstallApplication.
 */
using System;
using System.IO;
using System.Data;
using System.Web;
using quameVik.CoreFoundation;
using System.Collections.Generic;
using MonoMac.Foundation;
using CoreUtil;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction
    {
        /// <summary>
        /// Accepts a package by its lowercased extension. A zip-type package is unzipped into
        /// tmpPackageDir, and inPackagePath is replaced with the first bundle directory found
        /// inside it. App, IPA, IPCC and Kup packages pass through unchanged, and any other
        /// extension fails. Each failure raises InstallFailed on the callback and returns false,
        /// and the caller then deletes the staging folder. Because the extension is lowercased
        /// first, the resource values only match if they are lowercase.
        /// </summary>
        private bool CheckInstallPackage (ref string inPackagePath, ref string tmpPackageDir, InstallApplicationEventHandler inCallback)
        {
            string SourceFileType = Path.GetExtension (inPackagePath).ToLower ();
            if (SourceFileType == Resources.Resources.ZipPackageExtension || SourceFileType == Resources.Resources.ZipSuffix) {
                if (inCallback != null) {
                    inCallback (this, new InstallApplicationEventArgs (InstallapplicationProgress.OnUnzip));
                }
                // Only a return of -1 counts as an unzip failure; any other value goes on to the
                // bundle search.
                if (Utility.unzip (inPackagePath, tmpPackageDir) == -1) {
                    if (inCallback != null) {
                        inCallback (this, new InstallApplicationEventArgs (InstallapplicationProgress.InstallFailed, InstallFailureType.UnzipFail, Resources.Resources.ResourceManager.GetString ("UnzipFail")));
                    }
                    return false;
                }
                // Searches every depth for directories ending in the app extension. When several
                // match, only appDirs[0] is used, and Directory.GetDirectories does not guarantee
                // any order.
                string[] appDirs = Directory.GetDirectories (tmpPackageDir, "*" + Resources.Resources.AppPackageExtension, SearchOption.AllDirectories);
                if (appDirs.Length > 0) {
                    inPackagePath = appDirs [0];
                    // Patches the metadata plist against the extracted bundle before the package
                    // info is read from it.
                    UpdateiTunesMetadataPList (inPackagePath, tmpPackageDir);
                } else {
                    if (inCallback != null) {
                        inCallback (this, new InstallApplicationEventArgs (InstallapplicationProgress.InstallFailed, InstallFailureType.FileNoExist, Resources.Resources.ResourceManager.GetString ("NotFindAppFile")));
                    }
                    return false;
                }
            } else if (SourceFileType != Resources.Resources.AppPackageExtension && SourceFileType != Resources.Resources.IPA && SourceFileType != Resources.Resources.IPCC && SourceFileType != Resources.Resources.KupPackageExtension) {
                if (inCallback != null) {
                    inCallback (this, new InstallApplicationEventArgs (InstallapplicationProgress.InstallFailed, InstallFailureType.FileNoMatch, Resources.Resources.ResourceManager.GetString ("FileNoMatch")));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns every path under paraDir, each directory listed before its contents. The method
        /// recurses into any entry whose info reports a directory, whatever the recursive argument
        /// is, because that argument is only passed on to GetFiles. An entry whose info is null is
        /// still listed but is not descended into.
        /// </summary>
        private string[] GetAFCDirectoryTree (IntPtr afc, string paraDir, bool recursive)
        {
            List<string> list = new List<string> ();

            foreach (string file in GetFiles (afc, paraDir, recursive)) {
                string dir = Path.Combine (paraDir, file);
                iPhoneFileInfo info = GetFileInfo (afc, dir);

                list.Add (dir);

                if (info != null) {
                    if (info.isDirectory) {
                        list.AddRange (GetAFCDirectoryTree (afc, dir, true));
                    }
                }
            }
            return list.ToArray ();
        }

        /// <summary>
        /// Returns the local backup folder, or an empty string when nothing was backed up or an
        /// error occurred. It only acts when VersionNumber is at least 813 and the new package is
        /// Personal or Enterprise signed. The package must also have a cosigned name that the
        /// installed app's CosignedNameFormat does not contain. In that case the sandbox is backed
        /// up unless the package is an SDK game or its container exists, and the old app is
        /// uninstalled unless justRecord is set.
        /// </summary>
        private string BackupAppRecord (PackageInfo package, FileSharingPackageInfo appInfo, ref string LastErrMsg, DataTransferEventHandler callback, bool justRecord)
        {
            string ret = String.Empty;
            if (package == null || appInfo == null) {
                return ret;
            }

            try {
                if (VersionNumber >= 813) {
                    if (package.CrackedInfo == CrakedInfo.Enterprise || package.CrackedInfo == CrakedInfo.Personal) {
                        if (package.CosignedName.Length > 0 && !appInfo.CosignedNameFormat.Contains (package.CosignedNameFormat)) {
                            bool isSDK=package.CheckSDKGame();
                            if (!isSDK&&!package.ContainerExist()) {
                                ret = BackupAppSandbox (package.Identifier, appInfo, ref LastErrMsg, callback);
                                // Skips the uninstall, so the old app stays on the device when its
                                // data could not be saved.
                                if (LastErrMsg.Length > 0) {
                                    goto Failed;
                                }
                            }
                            // A failed uninstall that reached the service writes the error status
                            // into LastErrMsg. The Failed block then clears ret, and the caller
                            // reports BackupFail.
                            if (!justRecord)
                                UninstallApplication (package.Identifier, ref LastErrMsg);

                        }
                    }
                }
            } catch (Exception ex) {
                // A caught exception is only logged and does not set LastErrMsg, so the caller
                // carries on as if the backup succeeded and uses whatever ret held.
                Common.LogException (ex.ToString (), "BackupAppRecord");
            }
            Failed:
            if (LastErrMsg.Length > 0) {
                Common.LogException ("BackupAppRecord LastErrMsg: " + LastErrMsg);
                ret = String.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Returns the container path recorded for bundleId in the application lookup. It returns
        /// an empty string when the app or its container key is absent.
        /// </summary>
        public string GetAppContainerPath (string bundleId)
        {
            string ret = string.Empty;
            Dictionary<object, object> applications = LookupApplications(false,false,true);
            if (applications.ContainsKey(bundleId)) {
                Dictionary<object, object> app = applications [bundleId] as Dictionary<object, object>;
                if (app.ContainsKey (Resources.Resources.iTunesMetadataContainerPathKey)) {
                    ret=app [Resources.Resources.iTunesMetadataContainerPathKey].ToString();
                }
            }

            return ret;
        }

        /// <summary>
        /// Copies the app's Documents, Library and tmp trees into a local folder named from
        /// SerialNumber, the identifier, the version and the current date in yy-MM-dd form. It
        /// returns that folder's AppDataDirectory subfolder. Problems are reported only through
        /// LastErrMsg, and the folder path is returned even on error.
        /// </summary>
        private string BackupAppSandbox (string appIndentify, FileSharingPackageInfo fileInfo, ref string LastErrMsg, DataTransferEventHandler callback)
        {
            string destDir = string.Empty;
            DataTransferEventArgs e = new DataTransferEventArgs (string.Empty, string.Empty);
            string fileSharingDir = Path.Combine (Folder.BackupAppRecordFolder, SerialNumber);
            IntPtr afc = IntPtr.Zero;
            string prefix = string.Empty;

            fileSharingDir = Path.Combine (fileSharingDir, string.Format ("{0}-{1}-{2}", fileInfo.Identifier, fileInfo.Version, DateTime.Now.ToString ("yy-MM-dd")));
            destDir = Path.Combine (fileSharingDir, Resources.Resources.AppDataDirectory);
            {
                // Tries up to three times to open a file-sharing AFC handle and waits three
                // seconds after every failed try, including the last one. That adds up to about
                // nine seconds of waiting when no handle opens.
                if (CheckUIFileSharingEnabled (appIndentify)) {
                    for (int i = 0; i < 3; i++) {
                        afc = GetAfcByFileSharing (appIndentify, HouseArrestType.Backup, true);
                        if (afc != IntPtr.Zero) {
                            break;
                        }
                        Utility.WaitSeconds (3);
                    }
                }
                // On a jailbroken device the default handle replaces any file-sharing handle.
                // Paths are then read under the app's container path, which becomes the prefix.
                if (Jailbreaked) {
                    afc = DefaultAfcHandle;
                    prefix = GetAppContainerPath (appIndentify);
                }
                if (afc != IntPtr.Zero) {             
                    // Both local folders are created before the listing. An app with no files
                    // therefore still returns destDir, with no index and no error.
                    Folder.CheckFolder (fileSharingDir);
                    Folder.CheckFolder (destDir);
                    // prepare files list spended time.
                    List<string> list = new List<string> ();
                    list.AddRange (GetAFCDirectoryTree (afc, prefix + "/Documents", true));
                    list.AddRange (GetAFCDirectoryTree (afc, prefix + "/Library", true));
                    list.AddRange (GetAFCDirectoryTree (afc, prefix + "/tmp", true));
                    if (list.Count > 0) {
                        NSMutableDictionary mdic = new NSMutableDictionary ();
                        try {
                            // FileSize holds the number of entries rather than bytes, and
                            // TransSize counts entries as they are processed.
                            e.FileSize = list.Count;
                            foreach (string s in list) {
                                string key = s;
                                // Removing the container prefix makes jailbroken keys look like
                                // file-sharing keys, for example "/Documents/a.db". String.Replace
                                // removes every occurrence of the prefix, not only the leading
                                // one.
                                if (!String.IsNullOrEmpty (prefix)) {					
                                    key = s.Replace (prefix, String.Empty);
                                }
                                // Each entry is stored under the hex MD5 of its key, so the backup
                                // folder is flat. The index maps each hash back to the original
                                // path.
                                string outFile = Common.ToHexString (Common.GetMd5Array (key));
                                iPhoneFileInfo sourceFileInfo = GetFileInfo (afc, s);
                                if (sourceFileInfo != null) {
                                    if (sourceFileInfo.isDirectory) {
                                        // Directories get an index entry but no file, so the index
                                        // can recreate empty folders.
                                        mdic.Add (new NSString (outFile), new NSString (key));
                                    } else {
                                    
                                        bool down = DownFromPhone (afc, s, Path.Combine (destDir, outFile));
                                        if (down) {
                                            mdic.Add (new NSString (outFile), new NSString (key));
                                        }
                                        // A failed download outside tmp aborts the whole backup,
                                        // unless the entry is a link whose target contains
                                        // "AppSandboxMapped". A skipped link does not advance
                                        // TransSize, and failures under tmp are ignored.
                                        if (!down && !s.StartsWith (prefix + "/tmp")) {
                                            iPhoneFileInfo outFileInfo = null;
                                            IsDirectory (afc, s, ref outFileInfo);
                                            if (outFileInfo != null && outFileInfo.LinkTarget != null && outFileInfo.LinkTarget.Contains ("AppSandboxMapped")) {
                                                continue;
                                            }

                                            LastErrMsg = String.Format ("file or dirctory: {0} does not exists.", s);
                                            // Returns before the index is written. BackupAppRecord
                                            // sees LastErrMsg and discards this path.
                                            return destDir;
                                        }                             
                                    }
                                }

                                e.TransSize++;
                                if (callback != null) {
                                    callback (e);
                                }
                            }
                        } catch (Exception ex) {
                            // After an exception the entries collected so far are still written to
                            // the index below, but LastErrMsg makes the caller treat the backup as
                            // failed.
                            LastErrMsg = "Error: backup did not complete. " + ex.Message;
                        }
                        list.Clear ();
                        list = null;

                        string str = mdic.ToString ();
                        // An empty string from the dictionary counts as nothing to back up.
                        // Otherwise the index is written atomically beside the hashed files.
                        if (String.IsNullOrEmpty (str)) {
                            LastErrMsg = "Error: no file to backup.";
                        } else {
                            mdic.WriteToFile (Path.Combine (destDir, Resources.Resources.AppDataDirIndexFileName), true);
                        }
                    }                    
                } else {
                    LastErrMsg = "Error: no file to backup.";
                }
            }
            return destDir;
        }

        /// <summary>
        /// Finds the installed user app whose key matches identifier, ignoring case, and returns
        /// null when there is none. Calling it can build the installed-app cache as a side effect.
        /// </summary>
        private FileSharingPackageInfo GetInstalledFileSharingApplication (string identifier)
        {
            FileSharingPackageInfo ret = null;
            Dictionary<string, FileSharingPackageInfo> apps = new Dictionary<string, FileSharingPackageInfo> ();
            apps = GetInstalledApplications (quameVik.CoreFoundation.ApplicationType.User);
            foreach (string s in apps.Keys) {
                if (String.Compare (identifier, s, true) == 0) {
                    ret = apps [s];
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends the package to the device and returns true when it arrived. When it fails, the
        /// UploadFail event is raised and the app cache is cleared.
        /// </summary>
        private bool transferApplication (string srcFile, ref string destFile, InstallApplicationEventHandler callback, DataTransferEventHandler transCallback, bool unzip)
        {
            bool ret = false;
            if (callback != null) {
                callback (this, new InstallApplicationEventArgs (InstallapplicationProgress.OnTransfer));
            }

            // Creates the device transfer directory on first use so that the copy or unzip below
            // has a target.
            if (!ExistsByAFC(Resources.Resources.TransferDirectory)) {
                CreateDirectoryByAFC(Resources.Resources.TransferDirectory);
            }

            bool transfered = false;

            // special deal with ipa file
            if (srcFile.EndsWith (Resources.Resources.IPA, StringComparison.OrdinalIgnoreCase) && !unzip) {
                int res = UnzipFileToPhoneByAFC (srcFile, destFile, transCallback, false);
                // A result of 1 means the unzip finished. A result of 0 falls back to a plain
                // copy, and any other value counts as a failed transfer.
                if (res == 1) {
                    transfered = true;
                }
                if (res == 0) {
                    // The fallback copy goes to a new device path made from six hex characters of
                    // a new GUID and the source extension. Because destFile is a ref parameter,
                    // the installer then uses this path.
                    destFile = string.Format (Resources.Resources.PhoneIPATempPathFormat, Guid.NewGuid ().ToString ("N").Substring (0, 6), Path.GetExtension (srcFile));
                    transfered = CopyToPhoneByAFC (srcFile, destFile, transCallback);
                }
            } else {
                transfered = CopyToPhoneByAFC (srcFile, destFile, transCallback);
            }

            if (!transfered) {
                if (callback != null) {
                    callback (this, new InstallApplicationEventArgs (InstallapplicationProgress.InstallFailed, InstallFailureType.UploadFail, Resources.Resources.ResourceManager.GetString ("UploadFail")));
                }
                ApplicationCacheClear ();
            } else {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Runs the installation proxy for destFile and turns its status into an
        /// InstallFailureType. StartServerFail is returned directly. The other codes are mapped
        /// only when the install is not genuine or is a retry.
        /// </summary>
        private InstallFailureType HandleInstall (string srcFile, string destFile, InstallApplicationEventHandler callback, TalkingStatusEventHandler statusCallback, bool isRetry, bool genuine, bool silence)
        {
            InstallFailureType ret = InstallFailureType.None;
            long status = 0;
            string installErrCode = string.Empty;
            try {
                if (silence) {
                    // With silence the proxy is never called. Status stays 0 and the error code
                    // stays empty, so the mapping below returns None. The install-record-only path
                    // therefore counts as success with only the transfer done.
                    goto Install;
                }
                if (callback != null) {
                    callback (this, new InstallApplicationEventArgs (InstallapplicationProgress.OnInstall));
                }
                int conn = 0;

                // Without a proxy connection the method clears the app cache and skips the status
                // mapping.
                if (!TryStartServiceAndGetHandle (Resources.Resources.instproxyService, ref conn)) {
                    ret = InstallFailureType.StartServerFail;
                    ApplicationCacheClear ();
                    goto Fail;
                }
                try {
                    Dictionary<object, object> options = new Dictionary<object, object> ();
                    // The option under InstProxyPackageTypeKey carries the device path destFile.
                    options.Add (Resources.Resources.InstProxyClientOptions, Resources.Resources.CompatibilityOverride);
                    options.Add (Resources.Resources.InstProxyPackageTypeKey, destFile);

                    // Every package except an IPA gets an app-type option dictionary. Kup packages
                    // get the first personal value and all the others get the second.
                    if (!srcFile.EndsWith (Resources.Resources.IPA, StringComparison.OrdinalIgnoreCase)) {
                        Dictionary<object, object> dic;
                        if (srcFile.EndsWith (Resources.Resources.KupPackageExtension, StringComparison.OrdinalIgnoreCase)) {
                            dic = new Dictionary<object, object> { { Resources.Resources.InstProxyPersonalAppTypeKey, Resources.Resources.InstProxyPersonalAppTypeValue } };
                        } else {
                            dic = new Dictionary<object, object> { { Resources.Resources.InstProxyPersonalAppTypeKey, Resources.Resources.InstProxyPersonalAppTypeValue1 } };
                        }
                        options.Add (Resources.Resources.InstProxyAppTypeOptionKey, dic);

                    }
                    // Install results other than the two cases below leave whatever status
                    // CallInstproxy wrote through the ref parameter.
                    switch (CallInstproxy (srcFile, conn, options, statusCallback, ref status, ref installErrCode)) {
                    case kApplicationStatus.Complete:                    
                        InstallImageMounter (srcFile);   
                        break;
                    case kApplicationStatus.DeviceOSVersionTooLow:
                        // This code is one of the two that the mapping below turns into
                        // DeviceTypeNotConform.
                        status = -402653056;
                        break;
                    }
                } catch {                  
                }              
                // The connection is closed after the call even when the inner try swallowed an
                // exception.
                CloseServiceConnectionFromSearchResult (ref conn);
            } catch {
            }
            Install:
            if (!genuine || isRetry) {
                if (installErrCode.CompareTo ("ProfileOverdue") == 0) {
                    // The "ProfileOverdue" error text overrides the numeric status with the code
                    // that maps to InstallProhibited.
                    status = -402620393;
                }
                if (status == -402620392) {
                    ret = InstallFailureType.PackageOverdue;
                } else if (status == -402636802 || status == -402653126) {
                    ret = InstallFailureType.VerificationFailed;
                } else if (status == -402620393) {
                    ret = InstallFailureType.InstallProhibited;
                } else if (status == -402653056 || status == -402620415) {
                    ret = InstallFailureType.DeviceTypeNotConform;
                } else if (status != 0) {
                    ret = InstallFailureType.Unknow;
                }
            }
            Fail:
            return ret;
        }

        /// <summary>
        /// The ref string passed as LastErrMsg is filled with the package identifier, not an error
        /// message, and then dropped. Only success or failure reaches the caller.
        /// </summary>
        public bool InstallApplication (string inPackagePath, InstallApplicationEventHandler installCallback, DataTransferEventHandler transferCallback,
                                              DataTransferEventHandler restoreCallback, DataTransferEventHandler recordCallback, TalkingStatusEventHandler statusCallback = null, bool blnGenuine = false, bool blnOnlyInstallRecord = false)
        {
            string LastErrMsg = string.Empty;
            return InstallApplication (inPackagePath, ref LastErrMsg, installCallback, transferCallback, restoreCallback, recordCallback, statusCallback, blnGenuine, blnOnlyInstallRecord);
        }

        /// <summary>
        /// Transfers the package and then installs it. A transfer failure gives TransferPackageFail
        /// without calling HandleInstall, and Completed is raised only when the install result is
        /// None.
        /// </summary>
        private InstallFailureType InstallApplication (string srcFile, string destFile, InstallApplicationEventHandler callback, DataTransferEventHandler transferCallback, TalkingStatusEventHandler statusCallback, bool genuine, bool isRetry, bool silence)
        {
            InstallFailureType ret = InstallFailureType.None;
            if (!transferApplication (srcFile, ref destFile, callback, transferCallback, isRetry)) {
                ret = InstallFailureType.TransferPackageFail;
                
            } else {
                ret = HandleInstall (srcFile, destFile, callback, statusCallback, isRetry, genuine, silence);
                if (ret == InstallFailureType.None) {
                    if (callback != null) {
                        callback (this, new InstallApplicationEventArgs (InstallapplicationProgress.Completed));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Installs the application.
        /// </summary>
        /// <returns><c>true</c>, if application was installed, <c>false</c> otherwise.</returns>
        /// <param name="inPackagePath">In package path.</param>
        /// <param name="appIndentify">Identifier of the package being installed.</param>
        /// <param name="installCallback">Install callback.</param>
        /// <param name="transferCallback">Transfer callback.</param>
        /// <param name="restoreCallback">Restore callback.</param>
        /// <param name="recordCallback">Record callback.</param>
        public bool InstallApplication (string inPackagePath, ref string appIndentify, InstallApplicationEventHandler installCallback, DataTransferEventHandler transferCallback,
                                              DataTransferEventHandler restoreCallback, DataTransferEventHandler recordCallback, TalkingStatusEventHandler statusCallback = null, bool blnGenuine = false, bool blnOnlyInstallRecord = false)
        {
            string LastErrMsg = string.Empty;
            string destDir = string.Empty;
            // The staging path is the public staging folder string joined directly to the package
            // file name without a separator, so any separator must come from the folder string.
            string tmpPackageDir = Folder.PublicStaging + Path.GetFileName (inPackagePath);
            InstallFailureType status = InstallFailureType.None;

            if (!CheckInstallPackage (ref inPackagePath, ref tmpPackageDir, installCallback)) {
                ApplicationCacheClear ();
                LocalizationExtensions.DeleteDirectory (tmpPackageDir);
                return false;
            }
            string tmpPackageFile = Resources.Resources.DeviceTmpPackageDir;
            Guid g = Guid.NewGuid ();
            // Builds the device temp package path from six GUID hex characters and the extension
            // of inPackagePath. After an unzip that path is the bundle directory, so the extension
            // is the app extension.
            tmpPackageFile = string.Format (tmpPackageFile, g.ToString ("N").Substring (0, 6), Path.GetExtension (inPackagePath));

            // package can be null. Each later use checks for null, and the identifier then becomes
            // an empty string.
            PackageInfo package = PackageInfoReader.GetPackageInfo (inPackagePath, false, true);

            FileSharingPackageInfo appInfo = package != null ? GetInstalledFileSharingApplication (package.Identifier) : null;

            appIndentify = package != null ? package.Identifier : String.Empty;

            if (!Jailbreaked) {
                if (package != null && package.CrackedInfo == CrakedInfo.Personal) {
                    // Only Personal packages on devices that are not jailbroken are checked. An
                    // empty device list, a device not on the list, or a device clock past the
                    // expiration date all fail the install.
                    if (package.ProvisionedDevices.Count == 0 || !package.ProvisionedDevices.Contains (this.UniqueDeviceID) || this.PhoneTime > package.ProvisionedExpirationDate) {
                        Common.LogException (package.PackagePath + " expired.");
                        status = InstallFailureType.PackageOverdue;
                        // An empty list or a missing device reports NotCompatible. PackageOverdue
                        // therefore remains only when the device is listed but the profile has
                        // expired.
                        if (!package.ProvisionedDevices.Contains (this.UniqueDeviceID)) {
                            status = InstallFailureType.NotCompatible;
                        }
                        goto Fail;
                    }
                }
            } 
            // The backup runs before anything is sent to the device and may uninstall the old app.
            // Any backup error stops the install.
            destDir = BackupAppRecord (package, appInfo, ref LastErrMsg, recordCallback, blnOnlyInstallRecord);
            if (LastErrMsg.Length > 0) {
                status = InstallFailureType.BackupFail;
                goto Fail;
            }
            // Precedence makes this (package set and Personal or Enterprise and mVersionNumber at
            // least 930) OR VersionNumber at least 1000, so on VersionNumber 1000 and up the
            // direct path is taken even when package is null.
            bool installdirect=package != null && ((package.CrackedInfo== CrakedInfo.Personal||package.CrackedInfo== CrakedInfo.Enterprise) && mVersionNumber >= 930)||VersionNumber>=1000;
            if (installdirect) {
                status = InstallApplication (inPackagePath, installCallback, transferCallback, statusCallback);
            } else {
                // The first attempt passes isRetry true, which makes an IPA copy whole, and passes
                // blnOnlyInstallRecord as silence, which skips the proxy call.
                status = InstallApplication (inPackagePath, tmpPackageFile, installCallback, transferCallback, statusCallback, blnGenuine, true, blnOnlyInstallRecord);
            }

            if (status == InstallFailureType.TransferPackageFail) {
                goto Fail;
            }
            if (status == InstallFailureType.InstallFail) {                   
                // The genuine retry deletes the old device temp file and reinstalls with isRetry
                // false. That switches the IPA to the on-device unzip path and turns off the
                // status mapping in HandleInstall.
                if (blnGenuine) {
                    DeleteDirectoryByAFC (tmpPackageFile);
                    status = InstallApplication (inPackagePath, tmpPackageFile, installCallback, transferCallback, statusCallback, blnGenuine, false, blnOnlyInstallRecord);
                }
            }
            Fail:
            if (status == InstallFailureType.None) {
                // The record and sandbox are restored only after a successful install. The sandbox
                // is restored only when the backup produced a folder.
                RestoreAppRecord (inPackagePath, tmpPackageDir, installCallback, restoreCallback);
                if (destDir.Length > 0) {
                    RestoreAppSandbox (destDir, appIndentify, transferCallback);
                }
            }

            if (installCallback != null) {
                if (status != InstallFailureType.None) {
                    string errMsg = string.Empty;
                    if (string.IsNullOrEmpty (LastErrMsg)) {
                        // When no message was recorded, the failure enum name is used as the
                        // message.
                        LastErrMsg = status.ToString ();
                    }
                    if (package != null) {
                        errMsg = package.Name;
                    } else {
                        errMsg = Path.GetFileName (inPackagePath); 
                    }
                    installCallback (this, new InstallApplicationEventArgs (InstallapplicationProgress.InstallFailed, errMsg, status, LastErrMsg));
                }
            }
            ApplicationCacheClear ();
            // The local staging folder is always removed. The sandbox backup is deleted only on
            // success, so after a failure it stays on disk.
            LocalizationExtensions.DeleteDirectory (tmpPackageDir);
            if (status == InstallFailureType.None) {
                LocalizationExtensions.DeleteDirectory (destDir);
            }
            return status == InstallFailureType.None;
        }

        public Dictionary<string, FileSharingPackageInfo> InstalledApplications {
            get {
                // Returns the cache object itself. It is null until GetInstalledApplications has
                // built it, and later calls and uninstalls change it in place.
                return mInstalledApps;
            }
        }

        /// <summary>
        /// Returns the installed apps of one type, building the cache on first use or when
        /// isRefresh is set. The cache is filled with ToDictionaryPackageInfo from a device lookup.
        /// </summary>
        public Dictionary<string, FileSharingPackageInfo> GetInstalledApplications (quameVik.CoreFoundation.ApplicationType appType, bool isRefresh = false)
        {
            Dictionary<string, FileSharingPackageInfo> ret = new Dictionary<string, FileSharingPackageInfo> ();
            // The cache is built once and rebuilt only on request; resetting mAppDetailsLoaded makes the
            // next detail call fetch metadata and artwork again.
            lock (mAppListLock) {
                try {
                    if (mInstalledApps == null || isRefresh) {
                        if (mInstalledApps != null) {
                            mInstalledApps.Clear ();
                        }                      
                        Dictionary<object, object> applications = LookupApplications (false, false, false, false);	
                        mInstalledApps = ToDictionaryPackageInfo (applications);
                        mAppDetailsLoaded = false;
                    }
                    if (mInstalledApps != null) {
                    
                        switch (appType) {
                        case quameVik.CoreFoundation.ApplicationType.System:
                        case quameVik.CoreFoundation.ApplicationType.User:
                            foreach (var d in mInstalledApps) {
                                if (d.Value.ApplicationType == appType) {
                                    // Index is stored on the shared cached objects as the position
                                    // in this filtered result. A later call for the other type
                                    // overwrites it.
                                    d.Value.Index = ret.Count;
                                    ret.Add (d.Key, d.Value);
                                }
                            }
                            break;
                        case quameVik.CoreFoundation.ApplicationType.Any:
                            // Any returns the cache itself rather than a copy, so changes a caller
                            // makes to it change the cache.
                            ret = mInstalledApps;
                            break;
                        }
                    }
                } catch (Exception ex) {     
                    // After an exception the caller gets whatever was gathered before it, which
                    // may be an empty or partial dictionary.
                    Common.Log (ex, string.Format ("Device get installed apps: {0} failed", Identifier));
                }
            }
            return ret;
        }

        /// <summary>
        /// Adds metadata and artwork to the cached entries once per cache build and then filters
        /// them like GetInstalledApplications. It runs under its own lock, separate from the list
        /// lock.
        /// </summary>
        public Dictionary<string, FileSharingPackageInfo> GetInstalledApplicationsDetail (quameVik.CoreFoundation.ApplicationType appType)
        {
            Dictionary<string, FileSharingPackageInfo> ret = new Dictionary<string, FileSharingPackageInfo> ();
            try {    
                lock (mAppDetailLock) {
                    if (!mAppDetailsLoaded) {
                        // The flag is set before loading, so a failed load is not tried again
                        // until a refresh rebuilds the cache and clears the flag.
                        mAppDetailsLoaded = true;
                        Dictionary<object, object> applications = LookupApplications (true, false, false, false);
                        LoadMetadataDetails (applications, mInstalledApps);
                        AddiTunesArtwork (applications, mInstalledApps);
                    }
                    if (mInstalledApps != null) {                    
                        switch (appType) {
                        case quameVik.CoreFoundation.ApplicationType.System:
                        case quameVik.CoreFoundation.ApplicationType.User:
                            foreach (var d in mInstalledApps) {
                                if (d.Value.ApplicationType == appType) {
                                    // Unlike the list method, this filter leaves Index unchanged.
                                    ret [d.Key] = d.Value;
                                }
                            }
                            break;
                        case quameVik.CoreFoundation.ApplicationType.Any:
                            ret = mInstalledApps;
                            break;
                        }
                    }
                }
            } catch (Exception ex) {
                Console.WriteLine ("GetInstalledApplicationsDetail Error: " + ex.Message);
            }
            return ret;
        }

        public bool RenameByAFC (string sourceName, string destName)
        {
            // When mInstallProxyAfcOpen is set, the rename uses the default handle with both paths
            // mapped through strPathMainLink. Otherwise it uses the mobile handle with the paths
            // unchanged.
            if (mInstallProxyAfcOpen) {
                return Rename (DefaultAfcHandle, strPathMainLink (sourceName), strPathMainLink (destName)); 
            } else {
                return Rename (MobileAfcHandle, sourceName, destName); 
            }
        }

        public bool Rename (IntPtr afcHandle, string sourceName, string destName)
        {
            // Both paths are copied to unmanaged memory as UTF-8 for the native call and freed
            // right after it. Only kAMDSuccess counts as success.
            IntPtr pSourceName = CoreFoundation.StringToHeap (sourceName, System.Text.Encoding.UTF8);
            IntPtr pDestName = CoreFoundation.StringToHeap (destName, System.Text.Encoding.UTF8);
            kAMDError status = kAMDError.kAMDSuccess;
            status = MobileDevice.AFCRenamePath (afcHandle, pSourceName, pDestName);
            CoreFoundation.FreeCoTaskMem (pSourceName);
            CoreFoundation.FreeCoTaskMem (pDestName);
            return status == kAMDError.kAMDSuccess;
        }

        /// <summary>
        /// Returns false and raises no event when the cache was never built. Otherwise it removes
        /// the app from the cache if it is present and raises UninstallApplicationCompleted either
        /// way.
        /// </summary>
        private bool removeLstUninstalledApp (string appIdentify)
        {
            if (mInstalledApps == null) {
                return false;
            }
            if (mInstalledApps.ContainsKey (appIdentify)) {
                mInstalledApps.Remove (appIdentify);
            }
            if (UninstallApplicationCompleted != null) {
                UninstallApplicationCompleted (this, new UninstallApplicationCompletedEventArgs (appIdentify));
            }
            return true;
        }

        public bool UninstallApplication (string inBundleIdentifier, ref string LastErrMsg)
        {
            bool ret = false;
            int conn = 0;
            // When the proxy service cannot be started, the method returns false and leaves
            // LastErrMsg unchanged.
            if (TryStartServiceAndGetHandle (Resources.Resources.instproxyService, ref conn)) {
                kAMDError status = kAMDError.kAMDSuccess;
                try {
                    status = MobileDevice.AMDeviceUninstallApplication (conn, CoreFoundation.StringToCFString (inBundleIdentifier), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                } catch {
                }
                CloseServiceConnectionFromSearchResult (ref conn);
                // On success the app is removed from the cached list and the completion event is
                // raised. On failure the status name becomes LastErrMsg.
                if (status == kAMDError.kAMDSuccess) {
                    ret = true;
                    removeLstUninstalledApp (inBundleIdentifier);
                } else {
                    LastErrMsg = status.ToString ();
                }
            }
            return ret;
        }
    }
}
