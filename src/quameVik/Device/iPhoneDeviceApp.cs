/*
 * Exchanges property-list messages with device services, drives installation-proxy commands, and
 * loads per-app metadata for iPhoneDevice. Each message travels as a 4-byte big-endian length
 * followed by the serialized plist. In USB mode it goes over the raw socket; otherwise it goes
 * through the SslContext stored for that socket. RunInstallationProxyCommand uses send_message and
 * receive_message to send one command and read status dictionaries until completion, an error, a
 * cancel or a failed read. The metadata and disk-usage helpers fill FileSharingPackageInfo objects
 * in place, and RestoreMetadataPaths moves files listed in a local metadata file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

using quameVik.CoreFoundation;
using quameVik.Device;
using CoreUtil;

namespace quameVik.Device
{   
    public partial class iPhoneDevice
    {
        #region -- rewrite -- //

        /// <summary>
        /// - 卸载应用 - //
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="appName"></param>
        /// <param name="statusCallback"></param>
        /// <returns></returns>
        public bool InstProxy_Uninstall(string itemId, string appName, TalkingStatusEventHandler statusCallback)
        {
            // An empty package path keeps the package-path key out of the command. itemId becomes
            // the application identifier, and appName is only passed through to status callbacks.
            // Returns true only when the service reports Complete.
            return RunInstallationProxyCommand(CoreFoundation.AFC_APPLICATION_UNINSTALL, string.Empty, appName, itemId, statusCallback);
        }

        /// <summary>
        /// - 与上层发送信息 - //
        /// </summary>
        /// <param name="sock"></param>
        /// <param name="dict"></param>
        /// <returns></returns>
        public bool send_message_managed(int sock, object dict)
        {
            // Converts the managed object graph into a CoreFoundation object so it can go through
            // the native framing in send_message; a negative sock or a zero result makes
            // send_message return false.
            IntPtr msg = CoreFoundation.CFTypeFromManagedType(dict);
            return send_message(sock, msg);
        }

        /// <summary>
        /// - 发送信息 - //
        /// </summary>
        /// <param name="sock"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool send_message(int sock, IntPtr message)
        {
            // A negative socket or a null message fails before any native call is made.
            if (sock < 0 || message == IntPtr.Zero)
            {
                return false;
            }

            bool isOk = false;

            // Prepares the native data object that the serialization below works with; every later
            // step depends on it being non-zero.
            IntPtr xmlData = CoreFoundation.ReferenceXmlFromPropertyList(IntPtr.Zero, IntPtr.Zero);
            if (xmlData != IntPtr.Zero)
            {
                if (!CoreFoundation.CFDataEnable(xmlData))
                {
                    return isOk;
                }

                IntPtr errMsg = IntPtr.Zero;
                // Serialization proceeds only when this call returns a positive value for the
                // binary v1.0 format; otherwise nothing is sent, and false is returned after
                // xmlData is released.
                if (CoreFoundation.CFPropertyListIsValid(message, xmlData, CoreFoundation.CFPropertyListFormat.kCFPropertyListBinaryFormat_v1_0, ref errMsg) > 0)
                {
                    IntPtr writeStream = CoreFoundation.CFWriteStreamCreateWithAllocatedBuffers(CoreFoundation.kCFAllocatorDefault, CoreFoundation.kCFAllocatorDefault);
                    IntPtr memoryStream = CoreFoundation.CFWriteStreamReferenceMemoryStream(xmlData, writeStream);
                    // pDataPointer and plistSize describe the serialized bytes held by
                    // memoryStream. They are used only while memoryStream is alive, so both sends
                    // must happen before it is released below.
                    IntPtr pDataPointer = CoreFoundation.GetMutableFooterDataReturndPointer(memoryStream);
                    int plistSize = CoreFoundation.GetFooterDataSize(memoryStream);

                    // The length prefix goes out in network byte order: a 300-byte plist is
                    // preceded by the four bytes 00 00 01 2C. Marshal.SizeOf on a uint gives 4.
                    uint plistSizeLit = NativeMethods.Htonl((uint)plistSize);
                    int plistSizeLitSize = System.Runtime.InteropServices.Marshal.SizeOf(plistSizeLit);

                    // USB mode writes to the socket handle directly. Any other mode routes both
                    // writes through the SSL context stored for this socket in mSocketInfos, so
                    // that entry must exist for sock.
                    if (mConnectMode == ConnectMode.USB)
                    {
                        // The payload is sent only after the full 4-byte prefix went out; a short
                        // write on either part leaves isOk false.
                        if (NativeMethods.UsbSend(sock, ref plistSizeLit, plistSizeLitSize, 0) != plistSizeLitSize)
                        {
                            Console.WriteLine("Could not send size information");
                        }
                        // 实际消息
                        else if (NativeMethods.UsbSendData(sock, pDataPointer, plistSize, 0) != plistSize)
                        {
                            Console.WriteLine("Could not send xml information");
                        }
                        else
                        {
                            isOk = true;
                        }
                    }
                    else
                    {
                        if (NativeMethods.WifiSend(mSocketInfos[sock].SslContext.ToInt32(), ref plistSizeLit, plistSizeLitSize) != plistSizeLitSize)
                        {
                            Console.WriteLine("Could not send size information");
                        }
                        // 实际消息
                        else if (NativeMethods.WifiSendData(mSocketInfos[sock].SslContext.ToInt32(), pDataPointer, plistSize) != plistSize)
                        {
                            Console.WriteLine("Could not send xml information");
                        }
                        else
                        {
                            isOk = true;
                        }
                    }

                    // 释放
                    CoreFoundation.CFRelease(memoryStream);
                }

                // Released on every path past the CFDataEnable check, whether or not serialization
                // succeeded.
                CoreFoundation.CFRelease(xmlData);
            }

            return isOk;
        }

        /// <summary>
        /// - 接收到的信息 - //
        /// </summary>
        /// <param name="sock"></param>
        /// <returns></returns>
        public object receive_message(int sock)
        {
            // Mirrors the framing of send_message: a 4-byte big-endian length, then exactly that
            // many payload bytes.
            if (sock < 0)
            {
                return null;
            }

            int nRet = -1;
            
            uint bytes = 0;
            uint pos = 0;
            uint piSize = 0;
            IntPtr pyMemLocation = IntPtr.Zero;

            if (mConnectMode == ConnectMode.USB)
            {
                // Only a call interrupted by a signal (EINTR, 4) is tried again; any other error
                // ends the receive.
                do
                {
                    nRet = NativeMethods.UsbRecv(sock, ref piSize, 4, 0);
                } while (nRet < 0 && Marshal.GetLastWin32Error() == 4);

                // Anything other than a full 4-byte prefix, including a closed connection, yields
                // null.
                if (nRet != 4)
                {
                    return null;
                }

                // Converts the prefix from network order, so the bytes 00 00 01 00 become a length
                // of 256.
                bytes = NativeMethods.Ntohl(piSize);

                // bytes is unsigned, so this only catches a zero length, and nothing is allocated
                // for an empty message.
                if (bytes <= 0L)
                {
                    Console.WriteLine("could not receive plist size, received length = {0}", bytes);
                    return null;
                }

                // Unmanaged buffer that collects the raw payload; it is freed further down once
                // parsing is done.
                pyMemLocation = Marshal.AllocCoTaskMem((int)bytes);
                if (pyMemLocation == IntPtr.Zero)
                {
                    Console.WriteLine("could not allocate {0} bytes of memory", bytes);
                    return null;
                }
                IntPtr currentPtr = pyMemLocation;

                // Reads until the full length has arrived, asking each time only for the
                // remainder. For 256 bytes with a first read of 100, the pointer moves 100 ahead
                // and the next call asks for 156. An error or a zero-byte read stops the loop with
                // pos short of bytes.
                while (pos < bytes)
                {
                    nRet = NativeMethods.UsbRecvData(sock, currentPtr, (int)(bytes - pos), 0);
                    if (nRet <= -1)
                    {
                        Console.WriteLine("could not receive plist: error number = {0}", nRet);
                        break;
                    }
                    else if (nRet == 0)
                    {
                        Console.WriteLine("could not receive plist; 'bytes' is zero");
                        break;
                    }
                    currentPtr = IntPtr.Add(currentPtr, nRet);
                    pos += (uint)nRet;
                }
            }
            else
            {
                // 先接收消息内容的长度
                if (NativeMethods.WifiRecv(mSocketInfos[sock].SslContext.ToInt32(), ref piSize, 4) != 4)
                {
                    return null;
                }

                // Same decoding as the USB branch; unlike it, the Wi-Fi prefix read is not retried
                // after an interrupted call.
                bytes = NativeMethods.Ntohl(piSize);

                if (bytes <= 0L)
                {
                    Console.WriteLine("could not receive plist size, received length = {0}", bytes);
                    return null;
                }

                pyMemLocation = Marshal.AllocCoTaskMem((int)bytes);
                if (pyMemLocation == IntPtr.Zero)
                {
                    Console.WriteLine("could not allocate {0} bytes of memory", bytes);
                    return null;
                }
                IntPtr currentPtr = pyMemLocation;

                while (pos < bytes)
                {
                    // Same remainder-only loop as the USB branch, reading through the socket's SSL
                    // context instead of the raw handle.
                    nRet = NativeMethods.WifiRecvData(mSocketInfos[sock].SslContext.ToInt32(), currentPtr, (int)(bytes - pos));
                    if (nRet <= -1)
                    {
                        Console.WriteLine("could not receive plist: error number = {0}", nRet);
                        break;
                    }
                    else if (nRet == 0)
                    {
                        Console.WriteLine("could not receive plist; 'bytes' is zero");
                        break;
                    }
                    currentPtr = IntPtr.Add(currentPtr, nRet);
                    pos += (uint)nRet;
                }
            }

            IntPtr xmlData = IntPtr.Zero;
            IntPtr message = IntPtr.Zero;
            // Only a complete payload is parsed; after a short read, message stays zero and no
            // plist is built.
            if (pos == bytes)
            {
                xmlData = CoreFoundation.CFDataCreate(CoreFoundation.kCFAllocatorDefault, pyMemLocation, (int)bytes);
                if (xmlData == IntPtr.Zero)
                {
                    Console.WriteLine("could not allocate new data");
                }
                else
                {
                    IntPtr outRef = IntPtr.Zero;
                    // On failure outRef receives an error object, which is converted to managed
                    // form only so it can be logged.
                    message = CoreFoundation.CFPropertyListCreateFromXMLData(CoreFoundation.kCFAllocatorDefault, xmlData, CoreFoundation.CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref outRef);
                    if (message == IntPtr.Zero)
                    {
                        Console.WriteLine("ERROR: could not create new plist from data" + System.Convert.ToString(CoreFoundation.ManagedTypeFromCFType(ref outRef)));
                        return null;
                    }
                }
            }

            if (xmlData != IntPtr.Zero)
            {
                try
                {
                    CoreFoundation.CFRelease(xmlData);
                }
                catch
                {

                }
            }

            if (pyMemLocation != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(pyMemLocation);
            }

            // Converts while message is still held, then releases it, so the caller receives
            // managed objects such as Dictionary<object, object> and holds no native reference.
            object resp = CoreFoundation.ManagedTypeFromCFType(ref message);

            if(message != IntPtr.Zero)
            {
                CoreFoundation.CFRelease(message);
            }

            return resp;
        }

        #endregion

        #region -- APP - //

        /// <summary>
        /// - 取得详细信息 - //
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="dictInfo"></param>
        void LoadMetadataDetails(Dictionary<object, object> dict, Dictionary<string, FileSharingPackageInfo> dictInfo)
        {
            // Both maps are required. dict is keyed by app identifier, and only entries whose key
            // text already exists in dictInfo are updated; apps missing from dictInfo are skipped,
            // not added.
            if (dict == null || dictInfo == null)
            {
                return;
            }
            try
            {
                foreach (KeyValuePair<object, object> keyValuePair in dict)
                {
                    if (keyValuePair.Key != null && dictInfo.ContainsKey(keyValuePair.Key.ToString()))
                    {
                        Dictionary<object, object> subDict = keyValuePair.Value as Dictionary<object, object>;
                        if (subDict == null || !subDict.ContainsKey("iTunesMetadata"))
                        {
                            continue;
                        }

                        FileSharingPackageInfo info = dictInfo[keyValuePair.Key.ToString()];

                        // The iTunesMetadata value must be the raw bytes of a nested property
                        // list; entries lacking it or holding another type are skipped without
                        // change.
                        byte[] buffer = subDict["iTunesMetadata"] as byte[];
                        if (buffer == null || buffer.Length == 0)
                        {
                            continue;
                        }
                        
                        Dictionary<object, object> subDict2 = CoreFoundation.ManagedPropertyListFromXMLData(buffer) as Dictionary<object, object>;
                        if (subDict2 == null)
                        {
                            continue;
                        }

                        // Each field is overwritten only when its key is present, so values set
                        // earlier survive a partial metadata dictionary.
                        if (subDict2.ContainsKey("itemId"))
                        {
                            info.ItemId = Convert.ToString(subDict2["itemId"]);
                        }
                        if (subDict2.ContainsKey("apple-id"))
                        {
                            info.AppleId = Convert.ToString(subDict2["apple-id"]);
                        }
                        else if (subDict2.ContainsKey("com.apple.iTunesStore.downloadInfo"))
                        {
                            // Used only when apple-id is absent: the account is read from
                            // downloadInfo, then accountInfo, then its AppleID key.
                            Dictionary<object, object> subDict3 = subDict2["com.apple.iTunesStore.downloadInfo"] as Dictionary<object, object>;
                            if (subDict3 != null && subDict3.ContainsKey("accountInfo"))
                            {
                                Dictionary<object, object> subDict4 = subDict3["accountInfo"] as Dictionary<object, object>;
                                if (subDict4.ContainsKey("AppleID"))
                                {
                                    info.AppleId = Convert.ToString(subDict4["AppleID"]);
                                }
                            }
                        }
                        if (subDict2.ContainsKey("storeItemId"))
                        {
                            info.StoreId = Convert.ToString(subDict2["storeItemId"]);
                        }
                        if (subDict2.ContainsKey("bundleVersion"))
                        {
                            // Common.GetValue gets 0 as its second argument here, the same call
                            // UpdateFileSharingPackageInfo makes for this key.
                            info.VersionId = Common.GetValue(subDict2["bundleVersion"], 0);
                        }
                        if (subDict2.ContainsKey("genreId"))
                        {
                            info.GenreId = Convert.ToString(subDict2["genreId"]);
                        }
                        if (subDict2.ContainsKey("genre"))
                        {
                            info.Genre = Convert.ToString(subDict2["genre"]);
                        }
                        // A stored Apple ID without '@' is cleared, so a value such as "12345"
                        // becomes empty while any value containing '@' is kept.
                        if (!string.IsNullOrEmpty(info.AppleId) && !info.AppleId.Contains("@"))
                        {
                            info.AppleId = string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining entries from being processed; entries already
                // handled keep their new values.
                Common.LogException(ex.ToString(), "取得应用列表详细信息失败.");
            }
        }

        /// <summary>
        /// - 取得占用空间 - //
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="dictInfo"></param>
        void LoadDiskUsageDetails(Dictionary<object, object> dict, Dictionary<string, FileSharingPackageInfo> dictInfo)
        {
            if (dict == null || dictInfo == null)
            {
                return;
            }
            // A value that is not a dictionary, or a number Convert.ToInt64 rejects, throws, and
            // the empty catch then silently ends the whole loop.
            try
            {
                foreach (KeyValuePair<object, object> keyValuePair in dict)
                {
                    if (keyValuePair.Key != null && dictInfo.ContainsKey(keyValuePair.Key.ToString()))
                    {
                        FileSharingPackageInfo info = dictInfo[keyValuePair.Key.ToString()];
                        // Static usage goes to AppDocumentDiskUsage and dynamic usage to
                        // AppDiskUsage; a missing key leaves that field as it was.
                        Dictionary<object, object> subDict4 = keyValuePair.Value as Dictionary<object, object>;
                        if(subDict4.ContainsKey("StaticDiskUsage"))
                        {
                            info.AppDocumentDiskUsage = Convert.ToInt64(subDict4["StaticDiskUsage"]);
                        }
                        if (subDict4.ContainsKey("DynamicDiskUsage"))
                        {
                            info.AppDiskUsage = Convert.ToInt64(subDict4["DynamicDiskUsage"]);
                        }
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// - update - //
        /// </summary>
        /// <param name="info"></param>
        /// <param name="blnReload"></param>
        /// <param name="blnGetInstallDate"></param>
        public void UpdateFileSharingPackageInfo(FileSharingPackageInfo info, bool blnReload = false, bool blnGetInstallDate = false)
        {
            // Without blnReload, apps already loaded and non-User apps are left untouched;
            // blnReload forces a fresh read for any app type.
            if (!blnReload && (info.HasLoadiTunesMetadata || info.ApplicationType != ApplicationType.User))
            {
                return;
            }

            IntPtr hAfc = IntPtr.Zero;

            // When requested, the install date comes from the birth time of the root of the app's
            // house-arrest container. If that container cannot be opened, the info is marked
            // loaded and nothing else is fetched.
            if (blnGetInstallDate)
            {
                hAfc = this.GetAfcByFileSharing(info.Identifier, HouseArrestType.Internal, false);
                if (hAfc == IntPtr.Zero)
                {
                    info.HasLoadiTunesMetadata = true;
                    return;
                }

                iPhoneFileInfo fileInfo = null;
                IsDirectory(hAfc, "/", ref fileInfo);
                if (fileInfo != null)
                {
                    info.LastModifyDate = fileInfo.st_birthtime;
                }
            }

            // For VersionNumber 600 and above, the data comes from mInstalledApps after
            // GetInstalledApplicationsDetail is called for User apps, and only non-empty or
            // positive values replace what info holds. This path returns without setting
            // HasLoadiTunesMetadata, so the next call without blnReload repeats the lookup.
            if (VersionNumber >= 600)
            {
                GetInstalledApplicationsDetail(ApplicationType.User);
                if (mInstalledApps.ContainsKey(info.Identifier))
                {
                    FileSharingPackageInfo info2 = mInstalledApps[info.Identifier];
                    if (!string.IsNullOrEmpty(info2.ItemId))
                    {
                        info.ItemId = info2.ItemId;
                    }
                    if (!string.IsNullOrEmpty(info2.AppleId))
                    {
                        info.AppleId = info2.AppleId;
                    }
                    if (!string.IsNullOrEmpty(info2.StoreId))
                    {
                        info.StoreId = info2.StoreId;
                    }
                    if (info2.VersionId > 0L)
                    {
                        info.VersionId = info2.VersionId;
                    }
                    if (!string.IsNullOrEmpty(info2.GenreId))
                    {
                        info.GenreId = info2.GenreId;
                    }
                    if (!string.IsNullOrEmpty(info2.Genre))
                    {
                        info.Genre = info2.Genre;
                    }
                }
                return;
            }

            // hAfc is non-zero here only if the install-date step already opened the container,
            // which is then reused.
            if (hAfc == IntPtr.Zero)
            {
                hAfc = this.GetAfcByFileSharing(info.Identifier, HouseArrestType.Internal, false);
                if (hAfc == IntPtr.Zero)
                {
                    info.HasLoadiTunesMetadata = true;
                    return;
                }
            }

            // Below that version, the metadata file is copied from the container root to a temp
            // file and parsed locally.
            string remoteItunesMetapath = string.Format("/{0}", "iTunesMetadata.plist");

            if (this.Exists(hAfc, remoteItunesMetapath))
            {
                string localItunesMetaPath = Folder.GetTempFilePath();

                if (this.DownFromPhone(hAfc, remoteItunesMetapath, localItunesMetaPath) && System.IO.File.Exists(localItunesMetaPath))
                {
                    Dictionary<object, object> metadataDict = CoreFoundation.ManagedPropertyListFromXMLData(localItunesMetaPath) as Dictionary<object, object>;

                    // An unreadable plist returns before HasLoadiTunesMetadata is set, so a later
                    // call tries again.
                    if(metadataDict == null)
                    {
                        return;
                    }

                    // itemId falls back to the CFBundleIdentifier value. Unlike
                    // LoadMetadataDetails, this path keeps an Apple ID even when it has no '@'.
                    if (metadataDict.ContainsKey("itemId"))
                    {
                        info.ItemId = Convert.ToString(metadataDict["itemId"]);
                    }
                    else if (metadataDict.ContainsKey("CFBundleIdentifier"))
                    {
                        info.ItemId = Convert.ToString(metadataDict["CFBundleIdentifier"]);
                    }

                    if (metadataDict.ContainsKey("apple-id"))
                    {
                        info.AppleId = Convert.ToString(metadataDict["apple-id"]);
                    }
                    else if (metadataDict.ContainsKey("com.apple.iTunesStore.downloadInfo"))
                    {
                        Dictionary<object, object> subDict3 = metadataDict["com.apple.iTunesStore.downloadInfo"] as Dictionary<object, object>;
                        if (subDict3 != null && subDict3.ContainsKey("accountInfo"))
                        {
                            Dictionary<object, object> subDict4 = subDict3["accountInfo"] as Dictionary<object, object>;
                            if (subDict4.ContainsKey("AppleID"))
                            {
                                info.AppleId = Convert.ToString(subDict4["AppleID"]);
                            }
                        }
                    }

                    if (metadataDict.ContainsKey("storeItemId"))
                    {
                        info.StoreId = Convert.ToString(metadataDict["storeItemId"]);
                    }

                    if (metadataDict.ContainsKey("bundleVersion"))
                    {
                        info.VersionId = Common.GetValue(metadataDict["bundleVersion"], 0);
                    }
                    if (metadataDict.ContainsKey("genreId"))
                    {
                        info.GenreId = Convert.ToString(metadataDict["genreId"]);
                    }
                    if (metadataDict.ContainsKey("genre"))
                    {
                        info.Genre = Convert.ToString(metadataDict["genre"]);
                    }
                }

                // Runs after a failed download as well as after a successful parse.
                LocalizationExtensions.DeleteFile(localItunesMetaPath);
            }

            // Also reached when the metadata file is absent, so that app is not checked again
            // unless blnReload is set.
            info.HasLoadiTunesMetadata = true;
        }

        #endregion

        #region -- InstallationProxyStatus -- //

        /// <summary>
        /// Moves items found under dir to places under path, using the entries of
        /// UIRequiredDeviceCapabilities in dir/iTunesMetadata.plist. Each entry's Path names the
        /// source relative to dir, and its Name is used to build the destination.
        /// </summary>
        void RestoreMetadataPaths(string path, string dir)
        {
            string localPath = dir + "/iTunesMetadata.plist";
            if (System.IO.File.Exists(localPath))
            {
                Object metadataDict = CoreFoundation.ReadPlist_managed(localPath);
                // If the first parse fails, the file is rewritten as UTF-8 with every
                // /Users/mobile/Media replaced by /Users/mobile/mediam and parsed once more; the
                // rewritten text stays on disk either way.
                if (metadataDict == null)
                {
                    string sInfo = string.Empty;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(localPath))
                    {
                        sInfo = sr.ReadToEnd().Replace("/Users/mobile/Media", "/Users/mobile/mediam");
                    }
                    if (!string.IsNullOrEmpty(sInfo))
                    {
                        using (System.IO.StreamWriter sw = new System.IO.StreamWriter(localPath, false, System.Text.Encoding.UTF8))
                        {
                            sw.Write(sInfo);
                        }
                    }
                    metadataDict = CoreFoundation.ReadPlist_managed(localPath);
                }
                if (metadataDict != null && (metadataDict as Dictionary<object, object>).ContainsKey("UIRequiredDeviceCapabilities"))
                {
                    // The app name is the lower-cased last segment of path and is used to locate
                    // the app within each entry's Name.
                    string appName = System.IO.Path.GetFileName(path).ToLowerInvariant();
                    Object[] arrObj = ((metadataDict as Dictionary<object, object>)["UIRequiredDeviceCapabilities"] as Object[]);
                    foreach (Dictionary<object, object> child in arrObj)
                    {
                        try
                        {
                            string name = Convert.ToString(child["Name"]);
                            // An entry moves only when its Name contains the app name, ignoring
                            // case, and its Path is not just the app name itself.
                            if (name.ToLowerInvariant().Contains(appName) && Convert.ToString(child["Path"]).ToLowerInvariant() != appName)
                            {
                                // The destination is path followed by the piece of Name that
                                // Strings.Mid returns, starting from the position Strings.InStr
                                // finds for the app name.
                                name = path + Strings.Mid(name, Strings.InStr(name, appName) - 1 + appName.Length, 0);
                                string itPath = dir + "/" + Convert.ToString(child["Path"]);
                                // Both source and destination must resolve inside their roots, so
                                // a Path or Name whose .. segments climb out is skipped instead of
                                // moved.
                                if (!IsWithinFolder(dir + "/", itPath) || !IsWithinFolder(path, name))
                                {
                                    continue;
                                }
                                // Directory.Move and File.Move throw if the destination exists or
                                // the source is missing; the empty catch skips that entry and
                                // moves on to the next.
                                if (System.IO.Directory.Exists(itPath))
                                {
                                    System.IO.Directory.Move(itPath, name);
                                }
                                else
                                {
                                    System.IO.File.Move(itPath, name);
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Compares fully resolved paths case-insensitively after trimming trailing separators.
        /// With folder C:\data\app, both C:\data\app\x and C:\data\app itself pass. C:\data\apps\x
        /// fails because the prefix must end with a separator, and C:\data\app\..\b fails because
        /// GetFullPath resolves it to C:\data\b.
        /// </summary>
        private static bool IsWithinFolder(string folder, string target)
        {
            char[] separators = new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar };
            string root = System.IO.Path.GetFullPath(folder).TrimEnd(separators);
            string full = System.IO.Path.GetFullPath(target).TrimEnd(separators);
            return string.Equals(full, root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Sends one command to the installation proxy service and reads replies until Complete, an
        /// error description, a cancel from the callback or a failed read. Returns true only for
        /// Complete.
        /// </summary>
        bool RunInstallationProxyCommand(string commandName, string packagePath, string appName, string appIdentifier, TalkingStatusEventHandler statusCallback)
        {
            bool isOk = false;

            int npService = 0;
            try
            {
                // 启动服务
                if (!TryStartServiceAndGetHandle(CoreFoundation.AFC_INSTALLATION_PROXY, ref npService, false))
                {
                    // When the service cannot be started, the application cache is cleared before
                    // returning false.
                    ApplicationCacheClear();
                    return isOk;
                }

                // The command always carries its name, while the identifier and package path are
                // added only when non-empty, so an uninstall sends no package path.
                Dictionary<object, object> command = new Dictionary<object, object>();
                command.Add(CoreFoundation.AFC_COMMAND, commandName);
                if (!string.IsNullOrEmpty(appIdentifier))
                {
                    command.Add(CoreFoundation.AFC_APPLICATION_IDENTIFIER, appIdentifier);
                }
                if (!string.IsNullOrEmpty(packagePath))
                {
                    command.Add(CoreFoundation.AFC_PACKAGE_PATH, packagePath);
                }

                if (send_message_managed(npService, command))
                {
                    Dictionary<object, object> dict = null;
                    // Each reply is one framed plist. Replies with neither a status nor an error
                    // description are ignored and reading continues, while a null read ends the
                    // loop with isOk false.
                    do
                    {
                        dict = receive_message(npService) as Dictionary<object, object>;
                        if (dict != null)
                        {
                            int nPercentComplete = 0;

                            if (dict.ContainsKey(CoreFoundation.AFC_PERCENT_COMPLETE))
                            {
                                nPercentComplete = Convert.ToInt32(dict[CoreFoundation.AFC_PERCENT_COMPLETE]);
                            }
                            if (dict.ContainsKey(CoreFoundation.AFC_STATUS))
                            {
                                string status = Convert.ToString(dict[CoreFoundation.AFC_STATUS]);

                                // Every status before Complete is reported as
                                // CreatingStagingDirectory, whatever the status text says. Only
                                // Complete switches it to kSuccess and forces the percentage to
                                // 100.
                                kPackageCommandStatus command_status = kPackageCommandStatus.CreatingStagingDirectory;

                                Console.WriteLine(status);

                                if (statusCallback != null)
                                {
                                    if (status == "Complete")
                                    {
                                        nPercentComplete = 100;
                                        command_status = kPackageCommandStatus.kSuccess;
                                    }
                                    kApplicationStatus tipStatus = kApplicationStatus.Error;
                                    try
                                    {
                                        // A status string matching no kApplicationStatus name
                                        // leaves tipStatus as Error; the callback still receives
                                        // the percentage and command name.
                                        tipStatus = (kApplicationStatus)Enum.Parse(typeof(kApplicationStatus), status);
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("[APP] 应用安装 - 状态信息转换出错: " + ex.Message);
                                    }
                                    TalkingStatusEventArgs e = new TalkingStatusEventArgs(tipStatus, nPercentComplete, appName, command_status, commandName);
                                    statusCallback(e);

                                    // Setting Cancel in the callback stops reading with false,
                                    // even when the status was Complete, because this check runs
                                    // first.
                                    if (e.Cancel)
                                    {
                                        isOk = false;
                                        break;
                                    }
                                }

                                // Without a callback, Complete alone decides success.
                                if (status == "Complete")
                                {
                                    isOk = true;
                                    break;
                                }
                            }
                            // 错误
                            else if (dict.ContainsKey(CoreFoundation.AFC_ERROR_DESCRIPTION))
                            {
                                // The error text is mapped to kApplicationStatus the same way and
                                // reported with kFailure; the command name is not passed on this
                                // path.
                                if (statusCallback != null)
                                {
                                    kApplicationStatus tipStatus = kApplicationStatus.Error;
                                    try
                                    {
                                        tipStatus = (kApplicationStatus)Enum.Parse(typeof(kApplicationStatus), Convert.ToString(dict[CoreFoundation.AFC_ERROR_DESCRIPTION]));
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("[APP] 应用安装 - 状态信息转换出错: " + ex.Message + Convert.ToString(dict[CoreFoundation.AFC_ERROR_DESCRIPTION]));
                                    }
                                    statusCallback(new TalkingStatusEventArgs(tipStatus, nPercentComplete, appName, kPackageCommandStatus.kFailure));
                                }
                                isOk = false;
                                break;
                            }
                        }
                    } while (dict != null);
                }

                // Closes the service connection after the loop on every path that does not throw,
                // including a failed send.
                CloseServiceConnectionFromSearchResult(ref npService);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return isOk;
        }
        #endregion
    }
}
