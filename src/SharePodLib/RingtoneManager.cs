/*
 * Keeps an in-memory list of ringtones mirrored from the device's ringtone plist and writes it
 * back. LoadRingtonePlist downloads the plist to a temp path and rebuilds the list with unique
 * GUIDs and names. For each kept entry it calls Assert, so a matching Ringtone track exists in
 * mIPod.Tracks. Add and Remove change only the in-memory lists and set mDirty. SaveRingtonePlist
 * writes the list to the same temp path and queues that file for upload, so a load after a save
 * overwrites the saved copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SharePodLib.DataTypes;
using quameVik.Device;

namespace SharePodLib
{
    /// <summary>
    /// 铃声管理
    /// </summary>
    public class RingtoneManager
    {
        #region 定义
        /// <summary>
        /// 当前使用的IPod
        /// </summary>
        private IPod mIPod;

        /// <summary>
        /// 临时文件目录
        /// </summary>
        private string mTmpPlistPath;

        /// <summary>
        /// 铃声列表
        /// </summary>
        private List<Ringtone> mRingtoneList;

        /// <summary>
        /// 铃声GUID列表
        /// </summary>
        private List<string> mRingtoneGUIDList;

        /// <summary>
        /// 铃声列表是否发生了变化
        /// </summary>
        private bool mDirty;
        #endregion 定义

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipod"></param>
        public RingtoneManager(IPod ipod)
        {
            mTmpPlistPath = string.Empty;
            mRingtoneList = new List<Ringtone>();
            mRingtoneGUIDList = new List<string>();

            mIPod = ipod;
            // The same temp file is the download target in LoadRingtonePlist and the output of
            // SaveRingtonePlist.
            mTmpPlistPath = System.IO.Path.Combine(mIPod.TempFolder, "_ipodringtone_");
        }

        #region 属性
        /// <summary>
        /// 铃声列表是否发生了变化 供外部程序访问
        /// </summary>
        public bool IsDirty
        {
            // mDirty is set by Add, Remove and GUID repairs during load. Nothing in this class
            // clears it, including a save.
            get { return mDirty; }
        }
        #endregion 属性

        #region 方法
        /// <summary>
        /// 删除一个铃声
        /// </summary>
        /// <param name="filename"></param>
        public void Remove(string filename)
        {
            // Matches the first ringtone whose FileName equals filename exactly, with case
            // counting. An unknown name changes nothing and leaves mDirty as it was.
            foreach (Ringtone r in mRingtoneList)
            {
                if (r.FileName == filename)
                {
                    
                        mDirty = true;
                        if (mRingtoneGUIDList.Contains(r.GUID))
                        {
                            mRingtoneGUIDList.Remove(r.GUID);
                        }

                        mRingtoneList.Remove(r);
                        // Returning right after the removal ends the foreach before it advances
                        // over the changed list, which would throw.
                        return;
                   
                }
            }
        }

        /// <summary>
        /// 创建铃声的Guid
        /// </summary>
        /// <returns></returns>
        private string CreateGuid()
        {
            // The "D" format is 8-4-4-4-12 hex digits, so the first 16 characters are eight
            // digits, a hyphen, four digits, a hyphen and two digits.
            return System.Guid.NewGuid().ToString("D").Substring(0, 16);
        }

        /// <summary>
        /// 添加一个铃声
        /// </summary>
        /// <param name="fingerPrint"></param>
        /// <param name="strFileName"></param>
        /// <param name="strName"></param>
        /// <param name="strArtist"></param>
        /// <param name="strAlbum"></param>
        /// <param name="lngTotalTime"></param>
        /// <param name="pid"></param>
        public void Add(long fingerPrint, string strFileName, string strName, string strArtist, string strAlbum, long lngTotalTime, long pid)
        {
            Ringtone r = new Ringtone();
            // The fingerprint becomes the GUID in lowercase hex: 255 gives "ff", and a negative
            // value gives 16 hex digits of its two's complement. Nothing here checks for existing
            // GUIDs or file names.
            r.GUID = Convert.ToString(fingerPrint, 16);
            r.FileName = strFileName;
            r.Name = strName;
            r.Artist = strArtist;
            r.Album = strAlbum;
            r.TotalTime = lngTotalTime;
            r.PID = pid;
            mRingtoneList.Add(r);
            mDirty = true;
        }

        /// <summary>
        /// 读取所有铃声
        /// </summary>
        public void LoadRingtonePlist()
        {
            // Both lists are cleared before anything can fail, so a missing plist, a failed
            // download or a parse error leaves an empty ringtone list.
            mRingtoneList.Clear();
            mRingtoneGUIDList.Clear();

            try
            {
                if (!mIPod.FileSystem.Exists(mIPod.MobileAfcHandle, mIPod.FileSystem.iPath.RingtonesPlist))
                {
                    return;
                }

                if (!mIPod.FileSystem.DownFromPhone(mIPod.MobileAfcHandle, mIPod.FileSystem.iPath.RingtonesPlist, mTmpPlistPath))
                {
                    return;
                }

                // The plist must be a dictionary whose Ringtones entry maps each file name to a
                // dictionary of properties.
                Dictionary<object, object> _dictDepth1 = CoreFoundation.ManagedPropertyListFromXMLData(mTmpPlistPath) as Dictionary<object, object>;
                if (_dictDepth1 == null || !_dictDepth1.ContainsKey("Ringtones") || _dictDepth1["Ringtones"] == null)
                {
                    return;
                }

                List<string> _nameList = new List<string>();

                foreach (KeyValuePair<object, object> _ringtoneItem in _dictDepth1["Ringtones"] as Dictionary<object, object>)
                {
                    Ringtone _ringtone = new Ringtone();
                    _ringtone.FileName = _ringtoneItem.Key.ToString();

                    foreach (KeyValuePair<object, object> _keyValue in _ringtoneItem.Value as Dictionary<object, object>)
                    {
                        // Keys are compared in lowercase, so GUID, Guid and guid all match.
                        // Purchased and unknown keys are ignored.
                        switch (_keyValue.Key.ToString().ToLower())
                        {
                            case "guid":
                                {
                                    _ringtone.GUID = _keyValue.Value.ToString();
                                    // A GUID already used by an earlier entry is replaced through
                                    // CreateGuid and mDirty is set, so the next save writes the
                                    // new GUID.
                                    if (mRingtoneGUIDList.Contains(_ringtone.GUID))
                                    {
                                        _ringtone.GUID = CreateGuid();
                                        mDirty = true;
                                    }
                                    mRingtoneGUIDList.Add(_ringtone.GUID);
                                }
                                break;
                            case "name":
                                {
                                    _ringtone.Name = _keyValue.Value.ToString();
                                }
                                break;
                            case "artist":
                                {
                                    _ringtone.Artist = _keyValue.Value.ToString();
                                }
                                break;
                            case "album":
                                {
                                    _ringtone.Album = _keyValue.Value.ToString();
                                }
                                break;
                            case "totaltime":
                                {
                                    _ringtone.TotalTime = Convert.ToInt64(_keyValue.Value.ToString());
                                }
                                break;
                            case "purchased":
                                break;
                            case "pid":
                                {
                                    // The cast unboxes and needs a boxed long. Any other type
                                    // throws, and the catch ends the load with only the entries
                                    // read so far.
                                    _ringtone.PID = (long)_keyValue.Value;
                                }
                                break;
                        }
                    }

                    // An entry whose Name repeats an earlier one is dropped, although its GUID was
                    // already added to mRingtoneGUIDList.
                    if (_nameList.Contains(_ringtone.Name))
                    {
                        continue;
                    }

                    _nameList.Add(_ringtone.Name);
                    // Assert runs once per kept ringtone, before the entry joins the list.
                    Assert(_ringtone);
                    mRingtoneList.Add(_ringtone);
                }

            }
            catch{ }
        }

        /// <summary>
        /// 确保曲目中有该铃声，否则出错
        /// </summary>
        private void Assert(Ringtone ringtone)
        {
            try
            {
                // A Ringtone track counts as present when its FilePath ends with the ringtone's
                // file name, ignoring case.
                bool _exist = false;
                foreach (SharePodLib.Parsers.iTunesDB.Track _track in mIPod.Tracks.Items)
                {
                    if (_track.MediaType != SharePodLib.Parsers.iTunesDB.MediaType.Ringtone)
                    {
                        continue;
                    }

                    if (_track.FilePath.EndsWith(ringtone.FileName, StringComparison.OrdinalIgnoreCase))
                    {
                        _exist = true;
                        break;
                    }
                }

                string _deviceFilePath = string.Format(@":Ringtones:{0}", ringtone.FileName);
                iPhoneFileInfo _fileInfo = null;
                // Colons become slashes for the AFC lookup, so :Ringtones:a.m4r is checked as
                // /Ringtones/a.m4r. If the file is absent on the device, no track is created.
                mIPod.FileSystem.IsDirectoryByAFC(_deviceFilePath.Replace(':', '/'), ref _fileInfo);
                if (_fileInfo == null)
                {
                    return;
                }

                if (!_exist)
                {
                    SharePodLib.Parsers.iTunesDB.Track _track = new SharePodLib.Parsers.iTunesDB.Track();
                    _track.InitWithoutNewTrackData(mIPod);
                    // A PID of 0 means none was stored, so a new one comes from
                    // ArtworkHelper.CreatePid.
                    if (ringtone.PID == 0)
                    {
                        _track.DBId = SharePodLib.Parsers.Artwork.ArtworkHelper.CreatePid();
                    }
                    else
                    {
                        _track.DBId = ringtone.PID;
                    }

                    _deviceFilePath = string.Format(@":Ringtones:{0}", ringtone.FileName);
                    // FindByFilePath takes the colon form of the path, an exact check on top of
                    // the suffix match above. A hit returns without adding a track.
                    SharePodLib.Parsers.iTunesDB.Track _target = mIPod.Tracks.FindByFilePath(_deviceFilePath);
                    if (_target != null)
                    {
                        return;
                    }

                    _fileInfo = null;
                    // The file info is fetched again from the same path. Its birth time,
                    // modification time and size fill the new track.
                    mIPod.FileSystem.IsDirectoryByAFC(_deviceFilePath.Replace(':', '/'), ref _fileInfo);
                    if (_fileInfo == null)
                    {
                        return;
                    }

                    _track.Title = ringtone.Name;
                    _track.DateAdded = new IPodDateTime(_fileInfo.st_birthtime);
                    // In an unchecked context, sizes above uint.MaxValue and lengths above
                    // int.MaxValue are truncated by these casts.
                    _track.FileSize = new IPodTrackSize((uint)_fileInfo.st_size);
                    _track.DateLastModified = new IPodDateTime(_fileInfo.st_mtime);
                    _track.Length = new IPodTrackLength((int)ringtone.TotalTime);
                    _track.Artist = ringtone.Artist;
                    _track.Album = ringtone.Album;
                    _track.FilePath = _deviceFilePath;
                    _track.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.Ringtone;
                    mIPod.Tracks.Add(_track, SharePodLib.Parsers.OperationType.None);
                }
            }
            catch { }
        }
        /// <summary>
        /// 保存铃声列表
        /// </summary>
        public void SaveRingtonePlist()
        {
            // Builds the Ringtones, file name, properties nesting that LoadRingtonePlist reads. A
            // repeated FileName overwrites the earlier entry through the indexer.
            Dictionary<object, object> _dictRing = new Dictionary<object, object>();
            foreach (Ringtone ringtone in mRingtoneList)
            {
                Dictionary<object, object> _prop = new Dictionary<object, object>();
                _prop.Add("GUID", ringtone.GUID);
                _prop.Add("Name", ringtone.Name);
                _prop.Add("TotalTime", ringtone.TotalTime);

                // With VersionNumber 500 or higher, PID is written only when nonzero, Purchased is
                // always false, and Artist and Album are left out. Lower versions get Artist,
                // Album and Purchased parsed from the ringtone's Purchased string, which throws
                // out of this method unless it reads as a bool.
                if (mIPod.FileSystem.VersionNumber >= 500)
                {
                    if (ringtone.PID != 0)
                    {
                        _prop.Add("PID", ringtone.PID);
                    }
                    _prop.Add("Purchased", false);
                }
                else
                {
                    _prop.Add("Artist", ringtone.Artist);
                    _prop.Add("Album", ringtone.Album);
                    _prop.Add("Purchased", bool.Parse(ringtone.Purchased));
                }

                _dictRing[ringtone.FileName] = _prop;
            }

            Dictionary<object, object> _dictDepth1 = new Dictionary<object, object>();
            _dictDepth1.Add("Ringtones", _dictRing);

            quameVik.Device.CoreFoundation.CreatePlist(_dictDepth1, mTmpPlistPath);

            // The plist is not copied to the device here. It is queued in DicUploadFiles under the
            // device path, and only when the temp file exists after writing.
            if (System.IO.File.Exists(mTmpPlistPath))
            {
                mIPod.DicUploadFiles[mIPod.FileSystem.iPath.RingtonesPlist] = mTmpPlistPath;
            }
        }
        #endregion 方法
    }
}
