/*
 * Reads a SQLite photo library on the device into in-memory photo items and albums, and collects
 * the highest existing keys, UUIDs and camera/photo file numbers. LoadItems fills mPhotoItems,
 * builds the special albums and raises mMaxUUID. LoadAlbums groups joined album/asset rows into
 * AlbumItem objects, and fills an empty library album from mPhotoItems, so it expects LoadItems to
 * have run first. LoadIDs runs a chain of max queries whose results land in shared fields. Every
 * load method catches and discards all exceptions, so a failure leaves whatever was filled up to
 * that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using quameVik.Device;
using System.Resources;
using System.Drawing.Imaging;
using quameVik.CoreFoundation;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib.Parsers;

namespace SharePodLib.Parsers.Artwork
{
    /// <summary>
    /// Subclass of SqlitePhotoDB_5X that declares only the constructor, the three load overrides
    /// and two private album queries.
    /// </summary>
    public class SqlitePhotoDB_7X : SqlitePhotoDB_5X
    {
        public SqlitePhotoDB_7X(iPhoneDevice device)
            : base(device)
        {

            // Set after the base constructor runs, so these values replace whatever the base
            // leaves in these members.
            Z_ENT_ALBUM = 8;
            Z_ENT_ASSET = 15;
        }

        /// <summary>
        /// 加载相册
        /// </summary>
        protected override void LoadAlbums()
        {
            try
            {
                // v2 runs only when v1 yields null, which happens when its query fails or returns
                // no rows. v2 keeps only AlbumPC rows and sorts them by title.
                List<DataRow> _rows = LoadAlbums_v1();
                if (null == _rows)
                {
                    _rows = LoadAlbums_v2();
                }

                if (null == _rows)
                {
                    // Returning here leaves mAlbumList untouched, so albums from an earlier load
                    // survive when both queries come up empty.
                    return;
                }

                mAlbumList.Clear();

                AlbumItem _lib_album = null;
                AlbumItem _item = null;
                // A new AlbumItem starts only when Z_PK differs from the previous row, so all rows
                // of one album must be adjacent. Starting at 0 means a first row whose Z_PK is 0
                // creates no item; _item stays null and the first dereference throws into the
                // catch.
                int _lastAlnumrID = 0;
                foreach (DataRow _row in _rows)
                {
                    int _currentAlbumnID = quameVik.CoreFoundation.Common.GetValue<int>(_row["Z_PK"], 0);
                    if (_currentAlbumnID != _lastAlnumrID)
                    {
                        _item = new AlbumItem();
                        _item.ID = _currentAlbumnID;
                        _item.ENT = pNameENT.Album;
                        // A missing ZKIND falls back to AlbumPC.
                        _item.Kind = (pAlbumKind)quameVik.CoreFoundation.Common.GetValue<int>(_row[COLUMN__ZKIND], (int)pAlbumKind.AlbumPC);
                        _item.OPT = quameVik.CoreFoundation.Common.GetValue<int>(_row[COLUMN_ZCACHEDINDEXOPT], 0);
                        _item.Title = quameVik.CoreFoundation.Common.GetValue<string>(_row["ZTITLE"], string.Empty);
                        _item.Count = quameVik.CoreFoundation.Common.GetValue<int>(_row["ZCACHEDCOUNT"], 0);
                        _item.ZUUID = quameVik.CoreFoundation.Common.GetValue<byte[]>(_row["ZUUID"], null);
                        // Only PC albums raise mMaxUUID here; LoadItems raises it from photo
                        // assets, so the field ends as the largest UUID across both.
                        if (_item.Kind == pAlbumKind.AlbumPC)
                        {
                            if (_item.UUID > mMaxUUID)
                            {
                                mMaxUUID = _item.UUID;
                            }
                        }

                        _lastAlnumrID = _currentAlbumnID;
                        mAlbumList.Add(_item);
                    }

                    // This runs for every row, not only the first row of an album, so these fields
                    // are reassigned to the same item repeatedly. A later album of the same kind
                    // wins.
                    switch (_item.Kind)
                    {
                        case pAlbumKind.CameraDesc:
                            {
                                mCameraDesc = _item;
                            }
                            break;
                        case pAlbumKind.CameraAsc:
                            {
                                mCameraAsc = _item;
                            }
                            break;
                        case pAlbumKind.AlbumLib:
                            {
                                _item.IsMaster = true;
                                _lib_album = _item;
                            }
                            break;
                    }


                    //这里注意：数据源是通过左连接产生的所以有了分主Album数据外还会有相册内的asset数据；
                    if (!(_row[COLUMN_Z_4ASSETS] is DBNull))
                    {
                        // A DBNull Z_4ASSETS row still creates its album but adds no asset. For
                        // example, rows (Z_PK 3, asset 10), (3, 11), (4, null) give album 3 with
                        // assets 10 and 11, and an empty album 4.
                        int _ZMODELID = quameVik.CoreFoundation.Common.GetValue<int>(_row[COLUMN_Z_4ASSETS], 0);
                        _item.Assets.Add(_ZMODELID);
                    }
                }

                if (_lib_album != null)
                {
                    // A library album stored without a UUID gets a fresh one from CreateUUID.
                    if (_lib_album.UUID == 0)
                    {
                        _lib_album.ZUUID = CreateUUID(pUUIDLibrary._100);
                    }

                    // An empty library album is filled with every PhotoData item from mPhotoItems,
                    // skipping duplicate IDs. If LoadItems has not run, there is nothing to add.
                    if (_lib_album.Assets.Count == 0)
                    {
                        foreach (PhotoItem _photo in mPhotoItems)
                        {
                            if (_photo.AssetType == pAssetType.PhotoData)
                            {
                                if(!_lib_album.Assets.Contains(_photo.ID))
                                {
                                    _lib_album.Assets.Add(_photo.ID);
                                }
                            }
                        }
                    }
                }

            }
            catch { }
        }

        /// <summary>
        /// 加载生成ID的关键数据，为创建新数据做准备；
        /// </summary>
        protected override void LoadIDs()
        {
            // Each query reads a single maximum from Rows[0][0] into a field. A null or empty
            // result leaves that field at its previous value, and an exception skips every later
            // query.
            try
            {
                string _sql = string.Empty;
                DataTable _table = null;

                _sql = COMMAND_MAX_THUMB_INDEX;
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mMaxThumbIndex = quameVik.CoreFoundation.Common.GetValue<int>(_table.Rows[0][0], 0);
                }

                _sql = COMMAND_MAX_GenericAlbum;
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mMaxGenericAlbumID = quameVik.CoreFoundation.Common.GetValue<int>(_table.Rows[0][0], 0);
                }



                _sql = COMMAND_MAX_GenericAsset;
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mMaxGenericAssetID = quameVik.CoreFoundation.Common.GetValue<int>(_table.Rows[0][0], 0);
                }

                _sql = COMMAND_MAX_ADDTION;
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mMaxAddtionID = quameVik.CoreFoundation.Common.GetValue<int>(_table.Rows[0][0], 0);
                }

                _sql = COMMAND_MAX_Z11ASSETS;
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mMax_X_AlbumLists = quameVik.CoreFoundation.Common.GetValue<int>(_table.Rows[0][0], 0);
                }

                _sql = COMMAND_MAX_Z_FOK_11ASSETS;
                // This query is formatted with mMax_X_AlbumLists from the step just above, so the
                // two steps must stay in this order.
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(string.Format(_sql, mMax_X_AlbumLists), mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mMaxFOK_X_Albums = quameVik.CoreFoundation.Common.GetValue<int>(_table.Rows[0][0], 0);
                }

                _sql = COMMAND_LAST_CAMERA_FILE;
                _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    // Tracks the highest camera and photo directory numbers and the file number
                    // seen with them. A larger directory number resets the file number to that
                    // row's; otherwise the file number only rises. Example: (100, 5) then (101, 2)
                    // gives 101/2, and a later (101, 7) gives 101/7.
                    foreach (DataRow row in _table.Rows)
                    {
                        string filePath = quameVik.CoreFoundation.Common.GetValue<string>(row["ZDIRECTORY"], string.Empty);
                        string file = quameVik.CoreFoundation.Common.GetValue<string>(row["ZFILENAME"], string.Empty);

                        if (filePath.EndsWith(DIRECTORY_CAMERA, StringComparison.OrdinalIgnoreCase))
                        {
                            int dirMaxNumber = quameVik.CoreFoundation.Common.GetInteger(Path.GetFileName(filePath));
                            // The first four characters of the file name are skipped before the
                            // number is read. A name shorter than four characters throws, and the
                            // catch ends the whole method.
                            int fileMaxNumber = quameVik.CoreFoundation.Common.GetInteger(file.Substring(4));

                            if (this.mLastDirectoryNumberCamera < dirMaxNumber)
                            {
                                this.mLastDirectoryNumberCamera = dirMaxNumber;
                                this.mLastFileNumberCamera = fileMaxNumber;
                            }
                            else if (fileMaxNumber > this.mLastFileNumberCamera)
                            {
                                this.mLastFileNumberCamera = fileMaxNumber;
                            }
                        }
                        else if (filePath.EndsWith(DIRECTORY_PHOTO, StringComparison.OrdinalIgnoreCase))
                        {
                            int dirMaxNumber = quameVik.CoreFoundation.Common.GetInteger(Path.GetFileName(filePath));
                            int fileMaxNumber = quameVik.CoreFoundation.Common.GetInteger(file.Substring(4));

                            if (this.mLastDirectoryNumberPhoto < dirMaxNumber)
                            {
                                this.mLastDirectoryNumberPhoto = dirMaxNumber;
                                this.mLastFileNumberPhoto = fileMaxNumber;
                            }
                            else if (fileMaxNumber > this.mLastFileNumberPhoto)
                            {
                                this.mLastFileNumberPhoto = fileMaxNumber;
                            }
                        }
                    }
                }
            }
            catch { }
        }



        /// <summary>
        /// 加载相片项目
        /// </summary>
        protected override void LoadItems()
        {
            try
            {
                // mPhotoItems and mDictSpecialAlbums are cleared only when the query returns rows,
                // so an empty or failed query keeps the previous contents.
                string _sql = COMMAND_GET_PHOTO_ITEM;
                DataTable _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    mPhotoItems.Clear();
                    mDictSpecialAlbums.Clear();
                    foreach (DataRow row in _table.Rows)
                    {
                        string _fileName = quameVik.CoreFoundation.Common.GetValue<string>(row["ZFILENAME"], string.Empty);
                        string _fileDirectory = quameVik.CoreFoundation.Common.GetValue<string>(row["ZDIRECTORY"], string.Empty);
                        // A row without a file name is skipped entirely: it is not added to
                        // mPhotoItems, joins no special album and does not raise mMaxUUID.
                        if (_fileName.Length == 0)
                        {
                            continue;
                        }

                        // Example: directory a/b and file c.jpg give /a/b/c.jpg.
                        PhotoItem _item = new PhotoItem(string.Format("/{0}/{1}", _fileDirectory, _fileName));
                        _item.ID = quameVik.CoreFoundation.Common.GetValue<int>(row["Z_PK"], 0);
                        _item.ENT = pNameENT.GenericAsset;
                        _item.CreateDate = ConvertToPcTime(quameVik.CoreFoundation.Common.GetValue<long>(row[COLUMN_ZCREATEDATE], 0));
                        _item.ModifyDate = ConvertToPcTime(quameVik.CoreFoundation.Common.GetValue<long>(row[COLUMN_ZMODDATE], 0));
                        _item.SortDate = ConvertToPcTime(quameVik.CoreFoundation.Common.GetValue<long>(row[COLUMN_ZSORTDATE], 0));
                        _item.Width = quameVik.CoreFoundation.Common.GetValue<int>(row[COLUMN_ZWIDTH], 0);
                        _item.Height = quameVik.CoreFoundation.Common.GetValue<int>(row[COLUMN_ZHEIGHT], 0);
                        _item.ThumbIndex = quameVik.CoreFoundation.Common.GetValue<int>(row[COLUMN_ZTHUMBNAILINDEX], 0);
                        _item.AddtionID = quameVik.CoreFoundation.Common.GetValue<int>(row[COLUMN_ZADDTIONALATTRIBUTES], 0);
                        _item.Duration = quameVik.CoreFoundation.Common.GetValue<double>(row[COLUMN_ZDURATION], 0);
                        _item.FileSize = quameVik.CoreFoundation.Common.GetValue<long>(row[COLUMN_ZIMAGEDATALENGTH], 0);
                        _item.Type = GetItemType(quameVik.CoreFoundation.Common.GetValue<string>(row[COLUMN_ZORIGINALJPEGPATH], string.Empty));
                        _item.AssetType = (pAssetType)quameVik.CoreFoundation.Common.GetValue<int>(row[COLUMN_ZASSETTYPE], 0);
                        _item.ZUUID = quameVik.CoreFoundation.Common.GetValue<byte[]>(row["ZUUID"], null);
                        _item.TypeSub = (pItemTypeSub)quameVik.CoreFoundation.Common.GetValue<int>(row["ZGOOFYSTATE"], 0);
                        // Each non-Normal ZGOOFYSTATE value gets one synthetic album per load,
                        // held in mDictSpecialAlbums and collecting the IDs of items in that
                        // state.
                        if (_item.TypeSub != pItemTypeSub.Normal)
                        {
                            AlbumItem _albumItem = null;
                            if (mDictSpecialAlbums.ContainsKey(_item.TypeSub))
                            {
                                _albumItem = mDictSpecialAlbums[_item.TypeSub];
                            }
                            else
                            {
                                _albumItem = new AlbumItem();
                                // The ID is the first eight hex digits of a new GUID read as a
                                // 32-bit value, so it changes on every load and can be negative;
                                // "ffffffff" converts to -1.
                                _albumItem.ID = Convert.ToInt32(Guid.NewGuid().ToString("D").Substring(0, 8), 16);
                                // The pItemTypeSub name must also exist in pAlbumKind (case is
                                // ignored). Otherwise Enum.Parse throws and the catch ends the
                                // whole load.
                                _albumItem.Kind = (pAlbumKind)Enum.Parse(typeof(pAlbumKind), _item.TypeSub.ToString(), true);
                                mDictSpecialAlbums[_item.TypeSub] = _albumItem;
                            }

                            if (!_albumItem.Assets.Contains(_item.ID))
                            {
                                _albumItem.Assets.Add(_item.ID);
                            }
                        }

                        // A negative stored size triggers an AFC lookup of the file on the device,
                        // and st_size replaces the size when the lookup returns info.
                        if (_item.FileSize < 0)
                        {
                            iPhoneFileInfo _fileInfo = null;
                            mDevice.IsDirectoryByAFC(_item.FilePathOnPhone, ref _fileInfo);
                            if (_fileInfo != null)
                            {
                                _item.FileSize = _fileInfo.st_size;
                            }
                        }

                        // Only PhotoData items raise mMaxUUID. Every other asset type has SortDate
                        // overwritten with ModifyDate.
                        if (_item.AssetType == pAssetType.PhotoData)
                        {
                            if (_item.UUID > mMaxUUID)
                            {
                                mMaxUUID = _item.UUID;
                            }
                        }
                        else
                        {
                            _item.SortDate = _item.ModifyDate;
                        }

                        mPhotoItems.Add(_item);
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// 查询当前PC设置的所有Album；
        /// </summary>
        private List<DataRow> LoadAlbums_v1()
        {
            // Returns null rather than an empty list when the query fails or finds nothing, and
            // that null is what makes LoadAlbums try v2.
            List<DataRow> _rows = null;
            try
            {
                string _sql = COMMAND_GETALLALBUM;
                DataTable _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    _rows = new List<DataRow>();
                    foreach (DataRow row in _table.Rows)
                    {
                        _rows.Add(row);
                    }
                }

            }
            catch { }

            return _rows;
        }

        /// <summary>
        /// 查询当前PC设置的所有Album；
        /// </summary>
        private List<DataRow> LoadAlbums_v2()
        {
            List<DataRow> _rows = null;
            try
            {
                string _sql = COMMAND_GETALLALBUM_HIDE;
                DataTable _table = quameVik.CoreFoundation.SQLite3Class.ExecuteSQL(_sql, mConn);
                if (_table != null && _table.Rows.Count > 0)
                {
                    _rows = new List<DataRow>();
                    // DataTable.Select keeps only AlbumPC rows and orders them by title rather
                    // than by Z_PK.
                    foreach (DataRow row in _table.Select(COLUMN__ZKIND + "=" + (int)pAlbumKind.AlbumPC, COLUMN_ZTITLE + " asc"))
                    {
                        _rows.Add(row);
                    }
                }

            }
            catch { }

            return _rows;
        }
    }
}
