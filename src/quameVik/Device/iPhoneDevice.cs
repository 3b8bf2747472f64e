using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Mono.Unix;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using System.Collections;
using System.Xml.Serialization;
using System.Threading;
using MonoMac.Foundation;
using quameVik.CoreFoundation;


namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction
    {
        public string GetFileNameWithoutExtension(string strPath)
        {
            // Trailing slashes are trimmed first so that "dir/" yields "dir" instead of an empty
            // name.
            strPath = strPath.TrimEnd(new char[] { '/' });
            string rtn = string.Empty;
            int i = quameVik.CoreFoundation.Strings.InStrRev(strPath, @"/");

            // Falls back to a backslash separator. If neither search gives a positive position,
            // the result is empty even when the path has a name.
            if (i == 0)
            {
                i = quameVik.CoreFoundation.Strings.InStrRev(strPath, @"\");
            }
            if (i > 0)
            {
                rtn = quameVik.CoreFoundation.Strings.Right(strPath, strPath.Length - i);

                int t = quameVik.CoreFoundation.Strings.InStrRev(rtn, ".");
                if (t > 0)
                {
                    rtn = quameVik.CoreFoundation.Strings.Left(rtn, t - 1);
                }
            }
            return rtn;
        }

        #region Get Files of Directory

        /// <summary>
        /// Gets the files in the specified directory.
        /// </summary>
        public string[] GetFiles(string path)
        {
            // Listing defaults to DefaultAfcHandle, while the IsDirectory overloads without a
            // handle use MobileAfcHandle.
            return this.GetFiles(this.DefaultAfcHandle, path);
        }

        public string[] GetFiles(IntPtr afcHandle, string path)
        {
            return GetFiles(afcHandle, path, false);
        }

        public string[] GetFiles(string path, bool includeDirectory)
        {
            return this.GetFiles(this.DefaultAfcHandle, path, includeDirectory);
        }

        public string[] GetFiles(IntPtr afcHandle, string path, bool includeDirectory)
        {
            // Only a missing connection throws. A directory that cannot be opened returns an empty
            // array.
            if (!this.IsConnected)
            {
                throw new Exception(Resources.Resources.DeviceNotConnected);
            }

            IntPtr directory_handle = new IntPtr();
            kAMDError error = kAMDError.kAMDSuccess;

            System.IntPtr dirname = UnixMarshal.StringToHeap(path, System.Text.Encoding.UTF8);
            error = MobileDevice.AFCDirectoryOpen(afcHandle, dirname, ref directory_handle);
            UnixMarshal.FreeHeap(dirname);

            if (error != kAMDError.kAMDSuccess)
            {
                return new string[] { };
            }

            string filename = string.Empty;
            ArrayList myfiles = new ArrayList();

            do
            {
                // Reading stops at the first empty name. The "." and ".." entries are never
                // returned.
                MobileDevice.AFCDirectoryRead(afcHandle, directory_handle, ref filename);

                if (!string.IsNullOrEmpty(filename) && filename != "." && filename != "..")
                {
                    // Filtering out directories costs one extra file-info query per entry.
                    if (!includeDirectory)
                    {
                        string path2 = string.Empty;
                        // Avoids a double slash when the caller's path already ends with one.
                        if (path.EndsWith("/", StringComparison.InvariantCulture))
                        {
                            path2 = string.Format("{0}{1}", path, filename);
                        }
                        else
                        {
                            path2 = string.Format("{0}/{1}", path, filename);
                        }
                        if (!this.IsDirectory(afcHandle, path2))
                        {
                            myfiles.Add(filename);
                        }
                    }
                    else
                    {
                        myfiles.Add(filename);
                    }
                }
            } while (!(string.IsNullOrEmpty(filename)));
            MobileDevice.AFCDirectoryClose(afcHandle, directory_handle);

            return (string[])myfiles.ToArray(typeof(string));
        }

        public string[] GetFilesByAFC(string path, bool includeDirectory)
        {
            return GetFiles(this.MobileAfcHandle, path, includeDirectory);
        }

        /// <summary>
        /// Delete the specified directory
        /// </summary>
        /// <param name="path">Path of the directory to delete on the device</param>
        private bool DeleteDirectory(IntPtr fh, string path, FileDeleteHandler callback)
        {
            if (!this.IsConnected) return false;

            IntPtr directory_handle = new IntPtr();

            IntPtr dirname = UnixMarshal.StringToHeap(path, System.Text.Encoding.UTF8);
            kAMDError error = MobileDevice.AFCDirectoryOpen(fh, dirname, ref directory_handle);
            UnixMarshal.FreeHeap(dirname);

            if (error != kAMDError.kAMDSuccess)
            {
                return false;
            }

            string strDir = null;
            List<string> alDirs = new List<string>();
            List<string> alFiles = new List<string>();

            // One event object is reused for every callback. Setting Cancel on it stops the whole
            // tree, because each recursive call returns false up the chain.
            FileDeleteEventArgs e = new FileDeleteEventArgs(path);

            do
            {
                // A lost connection mid-listing returns false without closing the open directory
                // handle.
                if (!this.IsConnected) return false;
                MobileDevice.AFCDirectoryRead(fh, directory_handle, ref strDir);
                if ((strDir != null) && strDir != "." && strDir != "..")
                {
                    string strFilePath = string.Empty;
                    if (path.EndsWith("/"))
                    {
                        strFilePath = string.Format("{0}{1}", path, strDir);
                    }
                    else
                    {
                        strFilePath = string.Format("{0}/{1}", path, strDir);
                    }
                    // Directory entries are queued for recursion and all other entries for
                    // DeleteFile. Children are removed before the folder itself, so the folder is
                    // empty when its own delete runs last.
                    if (this.IsDirectory(fh, strFilePath))
                    {
                        alDirs.Add(strFilePath);
                    }
                    else
                    {
                        alFiles.Add(strFilePath);
                    }
                }
            } while (strDir != null);
            MobileDevice.AFCDirectoryClose(fh, directory_handle);

            foreach (var strFile in alFiles)
            {
                if (callback != null)
                {
                    e.FilePath = strFile;
                    callback(e);
                    // A cancel leaves the entries already deleted removed. Nothing is restored.
                    if (e.Cancel) return false;
                }
                this.DeleteFile(fh, strFile);
            }

            foreach (var strSubDir in alDirs)
            {
                if (!this.DeleteDirectory(fh, strSubDir, callback)) return false;
            }

            if (callback != null)
            {
                // Delete current folder
                e.FilePath = path;
                callback(e);
                if (e.Cancel) return false;
            }

            // The result of removing the folder itself is not checked. True only means that no
            // cancel or failed child stopped the walk.
            this.DeleteDirectory(fh, path);
            return true;
        }

        #endregion

        #region Get Directory Information

        public bool IsDirectory(string path)
        {
            iPhoneFileInfo info = null;
            return this.IsDirectory(path, ref info);
        }

        public bool IsDirectory(IntPtr afcHandle, string path)
        {
            iPhoneFileInfo info = null;
            return this.IsDirectory(afcHandle, path, ref info);
        }

        public bool IsDirectory(string path, ref iPhoneFileInfo fileInfo)
        {
            return this.IsDirectory(this.MobileAfcHandle, path, ref fileInfo);
        }

        public bool IsDirectoryByAFC(string path, ref iPhoneFileInfo fileInfo)
        {
            return this.IsDirectory(this.MobileAfcHandle, path, ref fileInfo);
        }

        public bool IsDirectoryByAFC(string path)
        {
            iPhoneFileInfo info = new iPhoneFileInfo();
            return this.IsDirectory(this.MobileAfcHandle, path, ref info);
        }

        public bool IsDirectory(IntPtr afcHandle, string path, ref iPhoneFileInfo fileInfo)
        {
            // When not connected, false is returned and fileInfo is not touched, so callers cannot
            // tell this apart from a plain file.
            if (!this.IsConnected) return false;

            bool ret = false;
            string key = string.Empty;
            string value = string.Empty;
            string info = string.Empty;
            IntPtr kvDicts = IntPtr.Zero;

            IntPtr pPath = UnixMarshal.StringToHeap(path, System.Text.Encoding.UTF8);
            kAMDError err = kAMDError.kAMDUndefinedError;
            // mHasFileInfoOpen selects between two ways of reading file info: a key-value iterator, or a
            // flat buffer of NUL-terminated key and value strings that is iCount bytes long.
            if (this.mHasFileInfoOpen)
            {
                kvDicts = IntPtr.Zero;
                err = MobileDevice.AFCFileInfoOpen(afcHandle, pPath, ref kvDicts);

                // When the info cannot be read, the method returns false and fileInfo is left
                // unchanged.
                if (err != kAMDError.kAMDSuccess)
                {
                    Console.WriteLine(Resources.Resources.AfcLockFailedError, err.ToString(), path);
                    UnixMarshal.FreeHeap(pPath);
                    return ret;
                }

                while (true)
                {
                    IntPtr pKey = IntPtr.Zero;
                    IntPtr pValue = IntPtr.Zero;
                    MobileDevice.AFCKeyValueRead(kvDicts, ref pKey, ref pValue);
                    key = Marshal.PtrToStringAnsi(pKey);
                    value = Marshal.PtrToStringAnsi(pValue);
                    if (string.IsNullOrEmpty(key)) break;
                    // Builds the detail string as ";key-value" pairs, for example
                    // ";st_ifmt-S_IFDIR", which is then passed to iPhoneFileInfo.
                    info = string.Format("{0};{1}-{2}", info, key, value);
                    if (key == "st_ifmt")
                    {
                        if (value == "S_IFDIR")
                        {
                            ret = true;
                        }
                        else if (value == "S_IFLNK")
                        {
                            IntPtr dirHandle = IntPtr.Zero;
                            err = MobileDevice.AFCDirectoryOpen(afcHandle, pPath, ref dirHandle);
                            if (err == kAMDError.kAMDSuccess)
                            {
                                ret = true;
                                MobileDevice.AFCDirectoryClose(afcHandle, dirHandle);
                            }
                            else
                            {
                                ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }

                MobileDevice.AFCKeyValueClose(kvDicts);
            }
            else
            {
                IntPtr pArray = IntPtr.Zero;
                uint iCount = 0;
                uint index = 0;
                err = MobileDevice.AFCGetFileInfo(afcHandle, pPath, ref kvDicts, ref iCount);
                if (err != kAMDError.kAMDSuccess)
                {
                    UnixMarshal.FreeHeap(pPath);
                    return ret;
                }

                while (index < iCount)
                {
                    pArray = IntPtr.Add(kvDicts, (int)index);
                    key = Marshal.PtrToStringAnsi(pArray);
                    // Each string is followed by one NUL, so the offset moves on by its length
                    // plus one. A key of "st_ifmt" advances the offset by 8.
                    index = (uint)(index + (key.Length + 1));
                    pArray = IntPtr.Add(kvDicts, (int)index);
                    value = Marshal.PtrToStringAnsi(pArray);
                    index = (uint)(index + (value.Length + 1));
                    info = string.Format("{0};{1}-{2}", info, key, value);
                    if (key == "st_ifmt")
                    {
                        if (value == "S_IFDIR")
                        {
                            ret = true;
                        }
                        else if (value == "S_IFLNK")
                        {
                            IntPtr dirHandle = IntPtr.Zero;
                            if (MobileDevice.AFCDirectoryOpen(afcHandle, pPath, ref dirHandle) == kAMDError.kAMDSuccess)
                            {
                                ret = true;
                                MobileDevice.AFCDirectoryClose(afcHandle, dirHandle);
                            }
                            else
                            {
                                ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }
            }

            fileInfo = new iPhoneFileInfo(info, ret);

            UnixMarshal.FreeHeap(pPath);
            return ret;
        }
        #endregion




        #region Install OSBundle and Apps

        private void BackupApp(string strBakupPath, string strAppId, DataTransferEventHandler progressCallback)
        {
            try
            {
                IntPtr ptrAFC = IntPtr.Zero;
                DataTransferEventArgs e = new DataTransferEventArgs(string.Empty, string.Empty);
                string strHome = string.Empty;

                if (this.CheckUIFileSharingEnabled(strAppId))
                {
                    int count = 0;
                    // Tries the file-sharing connection up to three times, waiting three seconds
                    // after each failure.
                    while (count < 3)
                    {
                        ptrAFC = this.GetAfcByFileSharing(strAppId, HouseArrestType.Backup, true);
                        if (ptrAFC != IntPtr.Zero) break;
                        count += 1;
                        Utility.WaitSeconds(3);
                    }
                }

                // On a jailbroken device the default handle replaces any file-sharing handle, and
                // paths are prefixed with the app container path. Otherwise strHome stays empty
                // and paths are relative to the file-sharing root.
                if (this.Jailbreaked)
                {
                    ptrAFC = this.DefaultAfcHandle;
                    strHome = this.GetAppContainerPath(strAppId);
                }

                if (ptrAFC == IntPtr.Zero) return;

                string strMetadataPlist = System.IO.Path.Combine(strBakupPath, "iTunesMetadata.plist");
                // The metadata plist maps each local file name (key) to its device path (value). A
                // key with no matching local file is treated as a folder and only created.
                if (System.IO.File.Exists(strMetadataPlist))
                {
                    NSDictionary dictMetadata = NSDictionary.FromFile(strMetadataPlist);
                    if (dictMetadata.Count > 0)
                    {
                        // Progress counts entries, not bytes: FileSize is the number of plist
                        // entries and TransSize goes up by one per entry.
                        e.FileSize = dictMetadata.Count;

                        foreach (NSObject item in dictMetadata.Keys)
                        {
                            NSString key = (NSString)item;
                            string strAppFile = strHome + dictMetadata.ValueForKey(key).ToString();
                            string strSource = System.IO.Path.Combine(strBakupPath, key.ToString());
                            if (System.IO.File.Exists(strSource))
                            {
                                this.CheckFolder(this.GetDirectoryName(strAppFile), ptrAFC);
                                this.CopyToPhone(ptrAFC, strSource, strAppFile);
                            }
                            else
                            {
                                this.CheckFolder(strAppFile, ptrAFC);
                            }
                            e.TransSize += 1;
                            if (progressCallback != null)
                            {
                                progressCallback(e);
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Installs the specified application.
        /// </summary>
        private void InstallApplication(string fileOnPC, string backupPath, InstallApplicationEventHandler progressCallback, DataTransferEventHandler transferCallback)
        {
            // Only .ipa files that contain a "payload/" entry are handled. Any other input returns
            // without reporting progress.
            if (fileOnPC.EndsWith(".ipa", StringComparison.OrdinalIgnoreCase) && Utility.zipContains(fileOnPC, "payload/"))
            {
                string strPlist = System.IO.Path.Combine(backupPath, Global.FILE_METADATA_PLIST);
                // The old metadata plist is removed first, so the existence check below reflects
                // only this extraction.
                CoreUtil.LocalizationExtensions.DeleteFile(strPlist);

                List<string> lstFileSkipped = new List<string>();

                List<quameVik.CoreFoundation.UnzipInfo> lstSkipped = new List<quameVik.CoreFoundation.UnzipInfo>();

                // Entries under "/SC_Info/" are excluded from the local extraction.
                lstSkipped.Add(new quameVik.CoreFoundation.UnzipInfo("/SC_Info/", true, false, true));

                int unzipResult = Utility.unzip(fileOnPC, backupPath, lstSkipped, lstFileSkipped, true, false, true);

                // A result of zero or below is reported as an unzip failure, and the method stops
                // before touching the device.
                if (unzipResult <= 0)
                {
                    if (progressCallback != null)
                    {
                        progressCallback(this, new InstallApplicationEventArgs(InstallapplicationProgress.InstallFailed, InstallFailureType.UnzipFail, "Invalid IPA file"));
                    }
                    return;
                }



                if (System.IO.File.Exists(strPlist))
                {
                    var dictMetadata = CoreFoundation.ReadPlist_managed(strPlist) as Dictionary<object, object>;
                    if (dictMetadata != null && dictMetadata.ContainsKey("appIdentifier"))
                    {
                        string appIdentifier = Convert.ToString(dictMetadata["appIdentifier"]);
                        // The container handle is requested twice at most, three seconds apart. If
                        // both attempts fail, or the plist has no appIdentifier, the method ends
                        // without reporting a failure.
                        IntPtr pAFC = this.GetAfcByFileSharing(appIdentifier, HouseArrestType.Internal, true);
                        if (pAFC == IntPtr.Zero)
                        {
                            Utility.WaitSeconds(3);
                            pAFC = this.GetAfcByFileSharing(appIdentifier, HouseArrestType.Internal, true);
                        }
                        if (pAFC != IntPtr.Zero)
                        {
                            UnzipContainerToPhone(pAFC, fileOnPC, "/", transferCallback, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts the container entries of an IPA file into the app's container on the device.
        /// </summary>
        private int UnzipContainerToPhone(IntPtr afcHandle, string fileOnPC, string folderOnPhone, DataTransferEventHandler progressCallback, bool blnChangeByte = false)
        {
            int ret = 1;
            DataTransferEventArgs eTrans = new DataTransferEventArgs(folderOnPhone, fileOnPC);

            List<string> lstFileSkipped = new List<string>();
            ZipInputStream s = null;
            ZipEntry theEntry = null;

            try
            {
                var fs = System.IO.File.OpenRead(fileOnPC);
                s = new ZipInputStream(fs, StringCodec.FromEncoding(Encoding.UTF8));
                System.DateTime dtSend = DateTime.Now;

                byte[] buffer = new byte[mBufferSize];

                if (quameVik.CoreFoundation.Common.CheckIPAIsEncrypted(fs))
                {
                    byte[] bytesKey = new byte[5];
                    fs.Seek(-8, SeekOrigin.End);
                    fs.Read(bytesKey, 0, bytesKey.Length);
                    Int32 val = BitConverter.ToInt32(bytesKey, 0);
                    s.UpdateParamters(val, quameVik.CoreFoundation.Common.RgbKey);
                }

                fs.Seek(0, SeekOrigin.Begin);
                eTrans.FileSize = fs.Length;

                // Ensures exactly one trailing slash, so "/a//" becomes "/a/" and an empty folder
                // becomes "/". Entry names are appended directly after it.
                folderOnPhone = folderOnPhone.TrimEnd(new char[] { '/' }) + "/";

                string containerName = "container";

                while (true)
                {
                    // A cancel ends the extraction, so no later entry is written.
                    if (eTrans.Cancel) break;
                    theEntry = s.GetNextEntry();
                    if (theEntry == null) break;

                    string entryName = theEntry.Name.ToLower();
                    // Only entries with a "container" name segment are copied (compared in lower
                    // case). Every other entry in the package is skipped here.
                    if (!(entryName == containerName || entryName.EndsWith(containerName) || entryName.EndsWith("/" + containerName) || entryName.StartsWith(containerName + "/") || entryName.Contains(string.Format("/{0}/", containerName))))
                    {
                        continue;
                    }

                    // Names containing a ".." segment are skipped so that no entry can be written
                    // outside folderOnPhone.
                    if (HasParentSegment(theEntry.Name))
                    {
                        continue;
                    }

                    iPhoneFile file = null;
                    // Each file entry returns one of four codes: 1 is success, -1 is a written
                    // size that does not match the bytes read, -2 is a user cancel, and 0 is an
                    // error outside the per-file block. A failed file is logged and extraction
                    // moves on to the next entry.
                    long imgFileSize = 0;
                    string fileRemote = folderOnPhone + theEntry.Name.Replace("Container/", string.Empty);

                    if (theEntry.IsDirectory)
                    {
                        this.CheckFolderAndFiles(fileRemote, afcHandle, ref lstFileSkipped);
                    }
                    else if (theEntry.IsFile)
                    {
                        try
                        {
                            Int32 size = s.Read(buffer, 0, buffer.Length);
                            double t1 = DateAndTime.Timer;
                            long dataCount = 0;
                            Int32 speed = 0;

                            string strDirectory = this.GetDirectoryName(fileRemote);
                            this.CheckFolderAndFiles(strDirectory, afcHandle, ref lstFileSkipped);

                            imgFileSize = size;

                            file = iPhoneFile.OpenWrite(this, afcHandle, fileRemote);
                            if (file == null)
                            {
                                Console.WriteLine("Open file failed: " + fileRemote);
                                continue;
                            }

                            while (size > 0)
                            {
                                if (progressCallback != null)
                                {
                                    // The speed is bytes per second, averaged over windows of at
                                    // least one second. The window then restarts with a zero
                                    // count.
                                    dataCount += buffer.Length;
                                    double t2 = DateAndTime.Timer - t1;
                                    if (t2 >= 1)
                                    {
                                        speed = (int)(dataCount / t2);
                                        t1 = DateAndTime.Timer;
                                        dataCount = 0;
                                    }
                                    eTrans.Speed = speed;
                                    eTrans.LastTransSize = size;
                                    eTrans.TransSize = s.Position;

                                    // Progress events are sent at most once every 500 ms so the
                                    // callback does not flood the UI.
                                    if (DateTime.Now.Subtract(dtSend).TotalMilliseconds > 500)
                                    {
                                        dtSend = DateTime.Now;
                                        progressCallback(eTrans);
                                    }
                                    if (eTrans.Cancel)
                                    {
                                        // Cancelling removes the whole target folder on the
                                        // device, not only the file being written.
                                        this.DeleteFile(afcHandle, folderOnPhone);
                                        ret = -2;
                                        break;
                                    }
                                }

                                file.Write(buffer, 0, size);

                                // The written position is checked only when the running total is
                                // an exact multiple of 1,000,000 bytes. A short write then throws
                                // into the catch below, which closes and removes the partial
                                // output.
                                if (imgFileSize % 1000000 == 0)
                                {
                                    if (file.Position == 0 || file.Position < imgFileSize)
                                    {
                                        ret = -1;
                                        throw new Exception("Open file failed. Retrying...");
                                    }
                                }

                                size = s.Read(buffer, 0, buffer.Length);
                                imgFileSize = imgFileSize + size;
                            }

                            // The final check compares all bytes read against the device file
                            // position. It is skipped after a cancel because the loop broke early
                            // on purpose.
                            if (!eTrans.Cancel && imgFileSize != file.Position)
                            {
                                ret = -1;
                                throw new Exception("Open file failed. Retrying...");
                            }

                            file.Close();
                        }
                        catch (Exception err)
                        {
                            quameVik.CoreFoundation.Common.LogException(err.StackTrace + "." + fileOnPC);
                            if (file != null)
                            {
                                file.Close();
                                this.DeleteFile(afcHandle, fileRemote);
                            }
                        }

                        if (progressCallback != null)
                        {
                            eTrans.Success = ret == 1;
                            eTrans.TransSize = s.Position;

                            if (DateTime.Now.Subtract(dtSend).TotalMilliseconds > 500)
                            {
                                dtSend = DateTime.Now;
                                progressCallback(eTrans);
                            }
                        }
                    }
                }
            }
            catch
            {
                ret = 0;
            }
            finally
            {
                if (s != null) s.Close();
            }

            // A closing event is always sent with TransSize equal to FileSize, so listeners reach
            // full progress even after a failure.
            if (progressCallback != null)
            {
                eTrans.Success = ret == 1;
                eTrans.TransSize = eTrans.FileSize;
                progressCallback(eTrans);
            }

            lstFileSkipped.Clear();
            lstFileSkipped = null;

            return ret;
        }

        /// <summary>
        /// Unzips a file from the PC into a folder on the device, falling back to the alternative AFC connection on failure.
        /// </summary>
        public int UnzipFileToPhoneByAFC(string fileOnPC, string folderOnPhone, DataTransferEventHandler progressCallback, bool blnChangeByte = false)
        {
            int ret = 0;

            // Any result other than 1, including a cancel (-2), falls through to the second handle
            // when mInstallProxyAfcOpen is set. The retry targets the same folder under "iTunesRestore/".
            ret = this.UnzipFileToPhone(this.mBackupAfcHandle, fileOnPC, folderOnPhone, progressCallback, blnChangeByte);

            if (ret != 1 && this.mInstallProxyAfcOpen)
            {
                ret = this.UnzipFileToPhone(this.mInstallProxyAfcHandle, fileOnPC, "iTunesRestore/" + folderOnPhone, progressCallback, blnChangeByte);
            }
            return ret;
        }

        public Int32 UnzipFileToPhone(IntPtr afcHandle, String fileOnPC, String folderOnPhone, DataTransferEventHandler progressCallback, bool blnChangeByte = false)
        {
            Int32 ret = 1;
            DataTransferEventArgs eTrans = new DataTransferEventArgs(folderOnPhone, fileOnPC);

            List<string> lstFileSkipped = new List<string>();
            ZipInputStream s = null;

            if (eTrans.Cancel) return -2;

            try
            {
                var fs = System.IO.File.OpenRead(fileOnPC);
                s = new ZipInputStream(fs, StringCodec.FromEncoding(Encoding.UTF8));
                System.DateTime dtSend = DateTime.Now;

                byte[] buffer = new byte[mBufferSize + 1];

                byte[] bytesTail = new byte[4];

                fs.Seek(-4, SeekOrigin.End);
                fs.Read(bytesTail, 0, bytesTail.Length);

                if (System.Text.Encoding.ASCII.GetString(bytesTail) == "PK05")
                {
                    byte[] bytesKey = new byte[5];
                    fs.Seek(-8, SeekOrigin.End);
                    fs.Read(bytesKey, 0, bytesKey.Length);
                    Int32 val = BitConverter.ToInt32(bytesKey, 0);
                    s.UpdateParamters(val, quameVik.CoreFoundation.Common.RgbKey);
                }

                fs.Seek(0, SeekOrigin.Begin);
                eTrans.FileSize = fs.Length;

                folderOnPhone = folderOnPhone.TrimEnd(new char[] { '/' }) + "/";

                ZipEntry theEntry = null;

                do
                {
                    theEntry = s.GetNextEntry();

                    if (theEntry != null)
                    {
                        // Entries with a ".." segment are skipped so nothing is written outside
                        // folderOnPhone.
                        if (HasParentSegment(theEntry.Name))
                        {
                            continue;
                        }

                        iPhoneFile file = null;

                        long imgFileSize = 0;

                        string fileRemote = folderOnPhone + theEntry.Name;
                        if (theEntry.IsDirectory)
                        {
                            this.CheckFolderAndFiles(fileRemote, afcHandle, ref lstFileSkipped);
                        }
                        else if (theEntry.IsFile)
                        {
                            #region Extract File
                            try
                            {
                                Int32 size = s.Read(buffer, 0, buffer.Length);

                                Int32 speed = 0;

                                long dataCount = 0;

                                double t1 = DateAndTime.Timer;

                                string strDirectory = this.GetDirectoryName(fileRemote);
                                this.CheckFolderAndFiles(strDirectory, afcHandle, ref lstFileSkipped);

                                imgFileSize = size;

                                // Returning here still runs the finally block that closes the zip
                                // stream, but the closing progress event below is not sent.
                                if (eTrans.Cancel) return -2;

                                file = iPhoneFile.OpenWrite(this, afcHandle, fileRemote);

                                while (size > 0)
                                {
                                    if (progressCallback != null)
                                    {
                                        dataCount += buffer.Length;
                                        double t2 = DateAndTime.Timer - t1;
                                        if (t2 >= 1)
                                        {
                                            speed = (int)(dataCount / t2);
                                            t1 = DateAndTime.Timer;
                                            dataCount = 0;
                                        }
                                        eTrans.Speed = speed;
                                        eTrans.LastTransSize = size;
                                        eTrans.TransSize = s.Position;

                                        if (DateTime.Now.Subtract(dtSend).TotalMilliseconds > 500)
                                        {
                                            dtSend = DateTime.Now;
                                            progressCallback(eTrans);
                                        }
                                        // On cancel the whole target folder is deleted, and the
                                        // event fields are zeroed so listeners see an empty,
                                        // unsuccessful transfer.
                                        if (eTrans.Cancel)
                                        {
                                            ret = -2;
                                            this.DeleteFile(afcHandle, folderOnPhone);
                                            eTrans.FileSize = 0;
                                            eTrans.LastTransSize = 0;
                                            eTrans.Speed = 0;
                                            eTrans.Success = false;
                                            eTrans.TransSize = 0;
                                            break;
                                        }
                                    }

                                    file.Write(buffer, 0, size);

                                    // 0x6400000 is 104,857,600 bytes. The written position is
                                    // verified only when the running total lands exactly on a
                                    // multiple of that value.
                                    if (imgFileSize % 0x6400000 == 0)
                                    {
                                        if (file.Position == 0 | file.Position < imgFileSize)
                                        {
                                            ret = -1;
                                            throw new Exception("Open file failed. Retrying...");
                                        }
                                    }

                                    size = s.Read(buffer, 0, buffer.Length);
                                    imgFileSize = imgFileSize + size;

                                }


                                if (!eTrans.Cancel && imgFileSize != file.Position)
                                {
                                    ret = -1;
                                    throw new Exception("Open file failed. Retrying...");
                                }

                                file.Close();
                            }
                            catch
                            {
                                if (file != null)
                                {
                                    file.Close();
                                    this.DeleteFile(afcHandle, folderOnPhone);
                                }

                                // A size mismatch keeps -1. Any other failure becomes 0, and
                                // either one stops the whole extraction rather than moving on to
                                // the next entry.
                                if (ret > -1) ret = 0;
                                break;
                            }
                            #endregion
                        }

                        if (progressCallback != null)
                        {
                            // Success here means ret is still positive. Both -1 and -2 report
                            // failure.
                            eTrans.Success = ret > 0;
                            eTrans.TransSize = s.Position;

                            if (DateTime.Now.Subtract(dtSend).TotalMilliseconds > 500)
                            {
                                dtSend = DateTime.Now;
                                progressCallback(eTrans);
                            }
                        }
                    }
                }
                while (theEntry != null);
            }
            catch
            {
                ret = 0;
            }
            finally
            {
                if (s != null) s.Close();
            }

            if (progressCallback != null)
            {
                eTrans.Success = ret > 0;
                eTrans.TransSize = eTrans.FileSize;
                progressCallback(eTrans);
            }

            lstFileSkipped.Clear();
            lstFileSkipped = null;

            return ret;
        }

        /// <summary>
        /// Splits on both '/' and '\' so that "a/../b" and "a\..\b" are both rejected. A name like
        /// "a..b" passes because only whole segments are compared. A null or empty name returns
        /// false.
        /// </summary>
        private static bool HasParentSegment(string entryName)
        {
            if (string.IsNullOrEmpty(entryName)) return false;
            foreach (string part in entryName.Split('/', '\\'))
            {
                if (part == "..") return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the host information dictionary for a sync session.
        /// </summary>
        /// <returns></returns>
        private object GetComputerID(List<object> arrData, ATHostSyncType syncType)
        {
            // A null list defaults to contacts as the only data class. A list the caller passes in
            // is stored by reference, so later changes to it show in the result.
            if (arrData == null)
            {
                arrData = new List<object>();
                arrData.Add("DataClassContacts");
            }

            var dicResult = new Dictionary<object, object>();
            dicResult.Add("HostID", this.mHostID);
            dicResult.Add("HostName", System.Environment.MachineName);
            dicResult.Add("dataclasses", arrData);

            string iTunesVersion = CoreFoundation.iTunesVersionString;
            // For keybag syncs, the reported version is raised to the server-configured version
            // when the local version string compares lower.
            if (syncType == ATHostSyncType.Keybag && iTunesVersion.CompareTo(quameVik.CoreFoundation.ServerSetting.GetInstance().iTunesVersion) == -1)
            {
                iTunesVersion = quameVik.CoreFoundation.ServerSetting.GetInstance().iTunesVersion;
            }

            dicResult.Add("Version", iTunesVersion);

            return dicResult;
        }

        /// <summary>
        /// Same dictionary as above, but the local version is always sent unchanged.
        /// </summary>
        private Dictionary<object, object> GetComputerID(List<object> arrData = null)
        {
            List<object> dataClasses = arrData;
            if (dataClasses == null)
            {
                dataClasses = new List<object>();
                dataClasses.Add("DataClassContacts");
            }
            Dictionary<object, object> dicResult = new Dictionary<object, object>();
            dicResult.Add("HostID", this.mHostID);
            dicResult.Add("HostName", System.Environment.MachineName);
            dicResult.Add("dataclasses", dataClasses);
            dicResult.Add("Version", CoreFoundation.iTunesVersionString);
            return dicResult;
        }

        #endregion

    }
}
