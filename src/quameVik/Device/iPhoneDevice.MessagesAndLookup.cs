/*
 * Reads messages from the AirTrafficHost connection and asks the installation proxy service which
 * applications are installed, turning property-list dictionaries into state and package records.
 * StaticMessageHandler loops over incoming messages and dispatches on each "Command" value. It
 * writes its results into the shared mATHostMessage object and releases the connection when it
 * stops. LookupApplications sends one "Lookup" request and merges the streamed replies by bundle
 * identifier. ToDictionaryPackageInfo maps such raw entries to FileSharingPackageInfo objects, and
 * InstallAppCallbackHandler records a newly installed package in mInstalledApps and raises
 * InstallApplicationCompleted.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;

using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public partial class iPhoneDevice : DeviceFunction
    {
        #region - static message handler -

        /// <summary>
        /// The loop ends in one of three ways: a zero message pointer, a case 3 message, or any
        /// exception. A zero pointer or an exception leads to the ATHostConnectionRelease call at
        /// the end. Case 3 releases the connection itself and returns early.
        /// </summary>
        private void StaticMessageHandler()
        {
            try
            {
                while (true)
                {
                    // Each pass blocks on a single read from the connection returned by
                    // GetATHostConnection. A zero pointer is the signal that no more messages will
                    // arrive.
                    IntPtr data = AirTrafficHost.ATHostConnectionReadMessage(GetATHostConnection());
                    if (data == IntPtr.Zero)
                    {
                        break;
                    }

                    // The converted message is expected to be a dictionary holding a "Command"
                    // key. If it is not a dictionary, or the key is absent, the lookup below
                    // throws, and the outer catch ends the loop.
                    Dictionary<object, object> dict = CoreFoundation.ManagedTypeFromCFType(ref data) as Dictionary<object, object>;

                    Dictionary<object, object> mpayload = null;
                    string messgeType = Convert.ToString(dict["Command"]);
                    Console.WriteLine("[StaticMessageHandler]MessageType:" + messgeType);
                    if (messgeType != null)
                    {
                        Dictionary<string, int> keywords;
                        // The keyword table is built on the first message and kept in a static
                        // field, so every instance shares it. Its twelve command names map to case
                        // numbers. Seven names share case 5, which does nothing, and a command
                        // missing from the table is also ignored.
                        if (iPhoneDevice.sMessageKeywords == null)
                        {
                            keywords = new Dictionary<string, int>(12);
                            keywords.Add("CurrentIndex", 0);
                            keywords.Add("DeviceFamilyChanged", 1);
                            keywords.Add("GetAppBackupAssetsMessage", 2);
                            keywords.Add("GetAppDeltaBackupAssetsMessage", 3);
                            keywords.Add("ReplyHasClearedBackup", 4);
                            keywords.Add("BackgroundingChange", 5);
                            keywords.Add("DidTerminate", 5);
                            keywords.Add("ForegroundingChange", 5);
                            keywords.Add("SessionEndMessage", 5);
                            keywords.Add("TXRetransmit", 5);
                            keywords.Add("TXStart", 5);
                            keywords.Add("$set", 5);
                            iPhoneDevice.sMessageKeywords = keywords;
                        }
                        int value;
                        if (iPhoneDevice.sMessageKeywords.TryGetValue(messgeType, out value))
                        {
                            switch (value)
                            {
                                case 0:
                                    {
                                        mpayload = dict["MessagePayload"] as Dictionary<object, object>;
                                        // A string processID is only logged. An object array is
                                        // folded into a bit mask with one bit per known process
                                        // name. For example, ["springboard", "afcd"] gives 1 | 8 =
                                        // 9, and names not in the chain add nothing.
                                        if (mpayload.ContainsKey("processID"))
                                        {
                                            int processID = 0;
                                            if (mpayload["processID"] != null)
                                            {
                                                if (mpayload["processID"].GetType().ToString() == "System.String")
                                                {
                                                    Console.WriteLine("processID:" + mpayload["processID"]);
                                                }
                                                else if (mpayload["processID"].GetType().ToString() == "System.Object[]")
                                                {
                                                    string[] processIDs = Array.ConvertAll(mpayload["processID"] as object[], Convert.ToString);
                                                    foreach (string processName in processIDs)
                                                    {
                                                        if (processName == "springboard")
                                                        {
                                                            processID = processID | 1;
                                                        }
                                                        else if (processName == "installcoordination_proxy")
                                                        {
                                                            processID = processID | 2;
                                                        }
                                                        else if (processName == "backboardd")
                                                        {
                                                            processID = processID | 4;
                                                        }
                                                        else if (processName == "afcd")
                                                        {
                                                            processID = processID | 8;
                                                        }
                                                        else if (processName == "mediaserverd")
                                                        {
                                                            processID = processID | 16;
                                                        }
                                                        else if (processName == "lockdown")
                                                        {
                                                            processID = processID | 32;
                                                        }
                                                        else if (processName == "mobile_installation_proxy")
                                                        {
                                                            processID = processID | 64;
                                                        }
                                                        else if (processName == "file_relay_proxy")
                                                        {
                                                            processID = processID | 128;
                                                        }
                                                        else if (processName == "purplebuddy")
                                                        {
                                                            processID = processID | 256;
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        Console.WriteLine("CurrentIndex");
                                        // SyncAllowed is set for every CurrentIndex message,
                                        // whatever the payload held.
                                        mATHostMessage.SyncAllowed = true;
                                        mpayload = null;
                                        break;
                                    }
                                case 1:
                                    {
                                        // ReadyForSync is set before the payload is read. It stays
                                        // true even if a later lookup throws because
                                        // "SyncBackupKeyBagInfo" or "SyncMediaSyncStateInfo" is
                                        // missing from the payload.
                                        mATHostMessage.ReadyForSync = true;
                                        mpayload = dict["MessagePayload"] as Dictionary<object, object>;
                                        Dictionary<object, object> backup = mpayload["SyncBackupKeyBagInfo"] as Dictionary<object, object>;
                                        // GrappaData gets the "data" bytes only when the keybag
                                        // dictionary has that key. The as-cast stores null if the
                                        // value is not a byte array.
                                        if (backup != null && backup.ContainsKey("data"))
                                            mATHostMessage.GrappaData = backup["data"] as byte[];

                                        // Each of the four counters is overwritten only when its
                                        // key is present. Absent keys keep whatever value
                                        // mATHostMessage already held from an earlier message.
                                        Dictionary<object, object> mediaSync = mpayload["SyncMediaSyncStateInfo"] as Dictionary<object, object>;
                                        if (mediaSync != null)
                                        {
                                            if (mediaSync.ContainsKey("Media"))
                                            {
                                                mATHostMessage.Media = Convert.ToInt32(mediaSync["Media"]);
                                            }

                                            if (mediaSync.ContainsKey("Ringtone"))
                                            {
                                                mATHostMessage.Ringtone = Convert.ToInt32(mediaSync["Ringtone"]);
                                            }

                                            if (mediaSync.ContainsKey("VoiceMemo"))
                                            {
                                                mATHostMessage.VoiceMemo = Convert.ToInt32(mediaSync["VoiceMemo"]);
                                            }

                                            if (mediaSync.ContainsKey("Photo"))
                                            {
                                                mATHostMessage.Photo = Convert.ToInt32(mediaSync["Photo"]);
                                            }
                                        }
                                        break;
                                    }
                                case 2:
                                    {
                                        mpayload = dict["MessagePayload"] as Dictionary<object, object>;
                                        Dictionary<object, object> assets = mpayload["GetAppBackupAssetsMessage"] as Dictionary<object, object>;
                                        // DictAssetID is emptied first, so it reflects only the
                                        // latest manifest. Each ApplicationSINF value becomes a
                                        // key whose value is the name of the asset group it came
                                        // from, and a repeated SINF keeps the last group seen.
                                        mATHostMessage.DictAssetID.Clear();
                                        // Any parsing error here is swallowed, which can leave
                                        // DictAssetID partly filled. AssetManifest is still set to
                                        // true below either way.
                                        try
                                        {
                                            if (assets != null)
                                            {
                                                foreach (KeyValuePair<object, object> kv in assets)
                                                {
                                                    foreach (Dictionary<object, object> dc in kv.Value as object[])
                                                    {
                                                        if (dc.ContainsKey("ApplicationSINF"))
                                                        {
                                                            mATHostMessage.DictAssetID[Convert.ToString(dc["ApplicationSINF"])] = kv.Key.ToString();
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                        catch
                                        { }
                                        mATHostMessage.AssetManifest = true;
                                        break;
                                    }
                                case 3:
                                    {
                                        // A delta-backup request ends the handler. The connection
                                        // is released here and the method returns, so CFRelease
                                        // for this message and the final release are not reached.
                                        ATHostConnectionRelease();
                                        return;
                                    }
                                case 4:
                                    {
                                        // ReplyHasClearedBackup only marks the sync as failed. The
                                        // loop keeps reading afterwards.
                                        mATHostMessage.SyncFailed = true;
                                        break;
                                    }
                                case 5:
                                    break;
                            }
                        }
                    }
                    // Every message that did not end the handler is released after dispatch,
                    // including ignored and unknown commands.
                    CoreFoundation.CFRelease(data);
                }


            }
            catch (Exception e)
            {
                // Errors are only logged. Control then falls through to the release below, so an
                // exception also tears down the connection.
                Console.WriteLine("error:"+e.Message);
            }
            ATHostConnectionRelease();
        }

        #endregion - static message handler -

        #region - class method -

        /// <summary>
        /// Returns false and records nothing until mInstalledApps has been populated. Otherwise it
        /// reads the package file, computes CrackedInfo with the shared utility, and adds the
        /// container path when VersionNumber is at least 800. It then stores the record and raises
        /// the completion event.
        /// </summary>
        private bool InstallAppCallbackHandler(string pkgPath)
        {
            if (mInstalledApps == null)
            {
                return false;
            }

            FileSharingPackageInfo sPkgInfo = PackageInfoReader.GetPackageInfo(pkgPath);
            sPkgInfo.CrackedInfo = quameVik.CoreFoundation.Utility.CheckIPAFileIsCracked(sPkgInfo, true);

            Console.Write(sPkgInfo.UIFileSharingEnabled);
            if (VersionNumber >= 800)
            {
                sPkgInfo.ContainerPath = GetAppContainerPath(sPkgInfo.Identifier);
            }

            // The record is keyed by its bundle identifier, so reinstalling a package replaces the
            // earlier entry.
            mInstalledApps[sPkgInfo.Identifier] = sPkgInfo;

            // The event arguments carry this device's Identifier, and the package's own identifier
            // travels inside sPkgInfo.
            if (InstallApplicationCompleted != null)
                InstallApplicationCompleted(this, new InstallApplicationCompletedEventArgs(true, Identifier, sPkgInfo));
            
            return true;
        }

        /// <summary>
        /// Null input gives null output. Otherwise each entry becomes one record keyed by its
        /// identifier, and entries with a null key or value are skipped. An exception stops the
        /// conversion, but records built before it are still returned.
        /// </summary>
        private Dictionary<string, FileSharingPackageInfo> ToDictionaryPackageInfo(Dictionary<object, object> dict)
        {
            if (dict == null)
            {
                return null;
            }
            Dictionary<string, FileSharingPackageInfo> infos = new Dictionary<string, FileSharingPackageInfo>();

            try
            {
                foreach (KeyValuePair<object, object> kv in dict)
                {
                    if (kv.Key == null || kv.Value == null)
                    {
                        continue;
                    }

                    FileSharingPackageInfo info = new FileSharingPackageInfo();
                    info.Identifier = Convert.ToString(kv.Key);

                    Dictionary<object, object> keyValues = kv.Value as Dictionary<object, object>;

                    if (keyValues.ContainsKey("ApplicationType"))
                    {
                        try
                        {
                            // The check is case-insensitive: "System" or "system" gives
                            // PXL/System, and any other value gives iPA/User. When the key is
                            // absent, both fields keep their defaults.
                            string type = keyValues["ApplicationType"].ToString().ToLowerInvariant();
                            if (type == "system")
                            {
                                info.PackageType = quameVik.CoreFoundation.PackageType.PXL;
                                info.ApplicationType = quameVik.CoreFoundation.ApplicationType.System;
                            }
                            else
                            {
                                info.PackageType = quameVik.CoreFoundation.PackageType.iPA;
                                info.ApplicationType = quameVik.CoreFoundation.ApplicationType.User;
                            }
                        }
                        catch
                        {
                        }
                    }
                    
                    if (keyValues.ContainsKey("CFBundleVersion"))
                    {
                        // Version is taken only from a string CFBundleVersion, and AppleVersion
                        // only when that string contains a dot. For example, "1.2.3" fills both
                        // fields, while "456" fills Version alone and leaves AppleVersion for the
                        // AppVersion fallback.
                        object data = keyValues["CFBundleVersion"];
                        if (data != null && data.GetType() == typeof(string))
                        {
                            info.Version = Convert.ToString(data);
                            if (info.Version.Contains("."))
                                info.AppleVersion = info.Version;
                        }
                    }
                    // Fallback for the "456" case: an AppVersion of "2.0" fills AppleVersion, and
                    // Version keeps "456" because it is already set. If CFBundleVersion was
                    // missing, Version becomes "2.0" too.
                    if (String.IsNullOrEmpty(info.AppleVersion) && keyValues.ContainsKey("AppVersion"))
                    {
                        var version = Convert.ToString(keyValues["AppVersion"]);
                        if (version.Contains("."))
                            info.AppleVersion = version;
                        
                        if (String.IsNullOrEmpty(info.Version))
                            info.Version = version;
                    }

                    
                    //App name
                    if (String.IsNullOrEmpty(info.Name) && keyValues.ContainsKey("CFBundleName"))
                    {
                        info.Name = Convert.ToString(keyValues["CFBundleName"]);
                    }

                    // CFBundleDisplayName is used only when CFBundleName was missing or empty, so
                    // the bundle name wins when both exist.
                    if (String.IsNullOrEmpty(info.Name) && keyValues.ContainsKey("CFBundleDisplayName"))
                    {
                        info.Name = Convert.ToString(keyValues["CFBundleDisplayName"]);
                    }

                    
                    if (keyValues.ContainsKey("MinimumOSVersion"))
                    {
                        info.MinimumOSVersion = Convert.ToString(keyValues["MinimumOSVersion"]);
                    }
                    
                    
                    if (keyValues.ContainsKey("ItemID"))
                    {
                        info.ItemId = Convert.ToString(keyValues["ItemID"]);
                    }
                    
                    if (keyValues.ContainsKey("AppDocumentDiskUsage"))
                    {
                        // Both disk-usage values go through Convert.ToInt64. A value that cannot
                        // be converted throws, which ends the whole conversion through the outer
                        // catch.
                        info.AppDocumentDiskUsage = Convert.ToInt64(keyValues["AppDocumentDiskUsage"]);
                    }
                    
                    if (keyValues.ContainsKey("AppDiskUsage"))
                    {
                        info.AppDiskUsage = Convert.ToInt64(keyValues["AppDiskUsage"]);
                    }
                    
                    if (keyValues.ContainsKey("UIFileSharingEnabled"))
                    {
                        object data = keyValues["UIFileSharingEnabled"];
                        // A Boolean is used as is. A string counts as true only for "1" or "true",
                        // in any case. Any other type leaves the default value.
                        if (data.GetType() == typeof(Boolean))
                        {
                            info.UIFileSharingEnabled = Convert.ToBoolean(data);
                        }
                        else if (data.GetType() == typeof(String))
                        {
                            string v = Convert.ToString(data);

                            info.UIFileSharingEnabled = v.Equals("1", StringComparison.OrdinalIgnoreCase) ||
                                                        v.Equals("true", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    
                    if (keyValues.ContainsKey("Path"))
                    {
                        info.ApplicationPath = Convert.ToString(keyValues["Path"]);
                    }
                    if (keyValues.ContainsKey("UIDeviceFamily"))
                    {
                        object data = keyValues["UIDeviceFamily"]; 
                        // A two-element array maps to iPhoneAndiPad. A single element equal to 2
                        // maps to iPad. Any other array, for example [1] or an empty one, maps to
                        // iPhone, and a value already of the enum type is cast directly.
                        if (data is System.Array)
                        {
                            System.Array array = data as System.Array;
                            if (array.Length == 2)
                            {
                                info.UIDeviceFamily = quameVik.CoreFoundation.UIDeviceFamily.iPhoneAndiPad;
                            }
                            else if (array.Length == 1 && Convert.ToInt32(array.GetValue(0)) == 2)
                            {
                                info.UIDeviceFamily = quameVik.CoreFoundation.UIDeviceFamily.iPad;
                            }
                            else
                            {
                                info.UIDeviceFamily = quameVik.CoreFoundation.UIDeviceFamily.iPhone;
                            }
                        }
                        else if (data.GetType() == typeof(quameVik.CoreFoundation.UIDeviceFamily))
                        {
                            info.UIDeviceFamily = (quameVik.CoreFoundation.UIDeviceFamily) data;
                        }
                    }
                    
                    if (keyValues.ContainsKey("ApplicationDSID"))
                    {
                        info.ApplicationDSID = Convert.ToString(keyValues["ApplicationDSID"]);
                    }
                    
                    if (keyValues.ContainsKey("CosignedName"))
                    {
                        info.CosignedName = Convert.ToString(keyValues["CosignedName"]);
                    }
                    //增加破解信息
                    if (VersionNumber >= 700)
                    {
                        string BBDomain_Name = "Victor Zhou";
                        if (String.Compare(info.CosignedName, BBDomain_Name, true) == 0 && info.ApplicationDSID.Length > 0)
                        {
                            info.CrackedInfo = CrakedInfo.UnCraked;
                        }
                        else if (info.CosignedName.Length > 0 && String.Compare(info.CosignedName, BBDomain_Name, true) != 0
                                 && info.ApplicationDSID.Length == 0)
                        {
                            info.CrackedInfo = CrakedInfo.Enterprise;
                        }
                        else
                        {
                            info.CrackedInfo = CrakedInfo.Craked;
                        }
                    }

                    //初始化特定类型应用
                    PackageInfoReader.InitTuiType(info, keyValues);

                    // Keys are converted to strings, so two source keys with the same text leave
                    // only the later record.
                    infos[info.Identifier] = info;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ToDictionaryPackageInfo:"+e.Message);
            }

            return infos;
        }

        /// <summary>
        /// Only one flag takes effect, in this order of precedence: proxy, then sys, then beta,
        /// then all, then the default attribute set. The method returns null when the service
        /// cannot be started. Otherwise it returns an identifier-keyed dictionary, which may be
        /// empty or partial after an exception.
        /// </summary>
        private Dictionary<object, object> LookupApplications(bool all, bool sys = false, bool proxy = false, bool beta = false)
        {
            Dictionary<object, object> returnValue = new Dictionary<object, object>();
            try
            {
                int s = 0;
                // On success, s receives the service handle used for every send and receive below.
                // On failure, its value is only logged.
                bool success = TryStartServiceAndGetHandle(Resources.Resources.instproxyService, ref s, false);
                if (!success)
                {
                    Console.WriteLine("[LookupApplications]errno:{0},success:{1}", s, success);
                    return null;
                }
                Dictionary<object, object> dict = new Dictionary<object, object>();
                Dictionary<object, object> options = new Dictionary<object, object>();

                // CFBundleIdentifier is always requested because replies are keyed by it below.
                // Result items that lack it are dropped.
                ArrayList beginInstallValues = new ArrayList();
                beginInstallValues.Add("CFBundleIdentifier");
                // Flag behavior: proxy filters to user apps and adds Container. sys filters to
                // system apps and requests only identifiers. beta adds DataContainer, and all adds
                // disk usage, DataContainer and iTunesMetadata. The default requests the full set
                // that ToDictionaryPackageInfo reads.
                if (proxy)
                {
                    options.Add("ApplicationType", "User");
                    beginInstallValues.Add("Container");
                }
                else if (sys)
                {
                    options.Add("ApplicationType", "System");
                }
                else if (beta)
                {
                    beginInstallValues.Add("DataContainer");
                }
                else if (all)
                {
                    beginInstallValues.Add("AppDocumentDiskUsage");
                    beginInstallValues.Add("AppDiskUsage");
                    beginInstallValues.Add("DataContainer");
                    beginInstallValues.Add("iTunesMetadata");
                }
                else
                {
                    beginInstallValues.Add("CFBundleDisplayName");
                    beginInstallValues.Add("CFBundleName");
                    beginInstallValues.Add("AppVersion");
                    beginInstallValues.Add("CFBundleVersion");
                    beginInstallValues.Add("Path");
                    beginInstallValues.Add("UIDeviceFamily");
                    beginInstallValues.Add("CFBundleIconFiles");
                    beginInstallValues.Add("CFBundleIcons");
                    beginInstallValues.Add("UIFileSharingEnabled");
                    beginInstallValues.Add("ApplicationType");
                    beginInstallValues.Add("MinimumOSVersion");
                    beginInstallValues.Add("ApplicationDSID");
                    beginInstallValues.Add("CosignedName");
                    beginInstallValues.Add("Entitlements");
                    beginInstallValues.Add("SignerIdentity");
                    beginInstallValues.Add("iTunesMetadata");
                    beginInstallValues.Add("IADLHashes");
                    beginInstallValues.Add("Container");
                }
                
                options.Add("ReturnAttributes", beginInstallValues);
                dict.Add("ClientOptions", options);
                dict.Add("Command", "Lookup");
                
                // The request is the "Lookup" command with ClientOptions. If sending fails, no
                // reply is read, and the service handle is closed below.
                if (send_message_managed(s, dict))
                {
                    // Replies stream in batches while the device stays connected. Reading stops at
                    // an empty reply, one without Status, any Status other than "Complete"
                    // (compared case-insensitively), or a missing or non-array LookupResult.
                    while (this.IsConnected)
                    {
                        Dictionary<object, object> returnDict = this.receive_message(s) as Dictionary<object, object>;
                        if (returnDict == null || returnDict.Count == 0 || !returnDict.ContainsKey("Status"))
                            break;
                        string status = returnDict["Status"].ToString();
                        if (String.Compare(status, "OperationFailed", true) == 0
                            || String.Compare(status, "Complete", true) != 0
                            || !returnDict.ContainsKey("LookupResult")
                            || !(returnDict["LookupResult"] is Array))
                            break;
                        Array array = returnDict["LookupResult"] as Array;
                        if (array != null)
                        {
                            // Each element is cast to a dictionary by the foreach. A
                            // non-dictionary element throws, which ends the lookup with the items
                            // gathered so far. Identifiers that arrive again overwrite earlier
                            // items.
                            foreach (Dictionary<object, object> item in array)
                            {
                                if (item != null && item.ContainsKey("CFBundleIdentifier"))
                                {
                                    string identifier = Convert.ToString(item["CFBundleIdentifier"]);
                                    returnValue[identifier] = item;
                                }

                            }
                        }
                        // Clearing only nulls the array slots and empties the reply dictionary.
                        // The item dictionaries already stored in returnValue are kept intact.
                        Array.Clear(array, 0, array.Length);
                        returnDict.Clear();
                    }
                }
                // The service handle is closed after the reply loop ends or the send fails, by
                // passing s by reference.
                CloseServiceConnectionFromSearchResult(ref s);
            }
            catch (Exception e)
            {
                Console.WriteLine("error:"+e.Message);
            }

            return returnValue;
        }

        #endregion - class method -
    }
}
