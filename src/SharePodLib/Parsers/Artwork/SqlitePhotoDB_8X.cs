/*
 * Reads a device's photo library SQLite database into in-memory photo items, albums and ID
 * counters, choosing table and column names by schema version. CheckDB must run first: it fills
 * the table-name fields that LoadAlbums and LoadIDs format into their SQL. LoadItems fills
 * mPhotoItems, the trashed, hidden and selfie ID lists and the special albums. LoadAlbums reads
 * those lists, so it has to run after LoadItems, or deleted and hidden assets are not filtered and
 * the main album cannot be filled from the items. LoadIDs collects the highest IDs and file
 * numbers already in use on the device.
 */
using System;
using System.IO;
using System.Data;
using System.Text;
using System.Collections.Generic;
using quameVik.Device;
using quameVik.CoreFoundation;

namespace SharePodLib.Parsers.Artwork
{
    /// <summary>
    /// Extends the 5.x parser with schema-dependent album tables, boomerang and burst handling in
    /// the camera album, live-photo video paths and selfie detection.
    /// </summary>
    public class SqlitePhotoDB_8X : SqlitePhotoDB_5X
    {
        #region construct fuctions

        /// <summary>
        /// These six names are empty until CheckDB runs, and CheckDB sets all six in every branch.
        /// They are passed as string.Format arguments, so SQL built before CheckDB gets empty table
        /// and column names.
        /// </summary>
        private string mAlbumListTable = string.Empty;
        private string mAlbumTable = string.Empty;
        private string mAlbumAssetTable = string.Empty;
        private string mAssetColumn = string.Empty;
        private string mAlbumListJoinTable = string.Empty;
        private string mAlbumListColumn = string.Empty;
        /// <summary>
        /// The base constructor runs first, so the two entity numbers set at the end replace
        /// whatever the base assigned.
        /// </summary>
        public SqlitePhotoDB_8X(iPhoneDevice device)
            : base(device)
        {
            //Init the local vars
            mAlbumListTable = string.Empty;
            mAlbumTable = string.Empty;
            mAlbumAssetTable = string.Empty;
            mAssetColumn = string.Empty;
            mAlbumListJoinTable = string.Empty;
            mAlbumListColumn = string.Empty;
            Z_ENT_ALBUM = 8;
            Z_ENT_ASSET = 15;
        }

        /// <summary>
        /// mCameraDesc  读取boomerang 视频（camera desc视频）
        /// </summary>
        private void LoadBoomerangVideo()
        {
            try
            {
                // On devices below 1000 nothing is added, and mCameraDesc stays whatever
                // LoadAlbums left, possibly null.
                if (Device.VersionNumber < 1000)
                    return;

                // An album already found by LoadAlbums keeps its assets, and boomerang IDs are
                // appended to it. An album created here lives only in mCameraDesc and is not added
                // to mAlbumList.
                if (mCameraDesc == null)
                {
                    //add camera array album
                    mCameraDesc = new AlbumItem();
                    mCameraDesc.Kind = pAlbumKind.CameraDesc;
                }

                string sqliteCommand = ConstVal_IOS.SqlBoomerangItems;
                DataTable table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (table != null && table.Rows.Count > 0)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        int assetId = Common.GetValue<int>(row[ConstVal_IOS.ColId], 0);
                        // The Contains check keeps each asset ID once, even when it is also a
                        // burst item or already came from the album rows.
                        if (!mCameraDesc.Assets.Contains(assetId))
                        {
                            mCameraDesc.Assets.Add(assetId);
                        }
                    }
                }
            }
            catch { }
        }

        #region BaseClass function overriding

        #region CheckDatabase

        /// <summary>
        ///Check database, default is current
        /// </summary>
        protected override void CheckDB()
        {
            // The device version is only the starting value. A marker table found below replaces
            // it.
            int databaseVersion = Device.VersionNumber;
            string sqliteCommand = ConstVal_IOS.SqlTableList;
            DataTable table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
            if (table != null)
            {
                // The first marker that matches in the order rows come back wins, because of the
                // break. Markers can only give 700, 800, 830 or 900, so versions of 1010 and above
                // always come from the device. Example: a device reporting 1100 whose database has
                // the V900 marker is handled as 900.
                foreach (DataRow row in table.Rows)
                {
                    string tableName = row[ConstVal_IOS.ColName].ToString();
                    if (tableName == ConstVal_IOS.TableMarkerV700)
                    {
                        databaseVersion = 700;
                        break;
                    }
                    else if (tableName == ConstVal_IOS.TableMarkerV800)
                    {
                        databaseVersion = 800;
                        break;
                    }
                    else if (tableName == ConstVal_IOS.TableMarkerV830)
                    {
                        databaseVersion = 830;
                        break;
                    }
                    else if (tableName == ConstVal_IOS.TableMarkerV900)
                    {
                        databaseVersion = 900;
                        break;
                    }
                }
            }

            // Ranges are checked from low to high, so each branch covers [previous bound, its
            // bound). Every branch uses the same album-list column.
            if (databaseVersion < 800)
            {
                mAlbumListTable = ConstVal_IOS.TableMarkerV700;
                mAlbumTable = ConstVal_IOS.AlbumTableV700;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV700;
                mAssetColumn = ConstVal_IOS.AssetColumnV700;
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV700;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
            else if (databaseVersion < 830)
            {
                mAlbumListTable = ConstVal_IOS.TableMarkerV800;
                mAlbumTable = ConstVal_IOS.AlbumTableV800;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV800;
                mAssetColumn = ConstVal_IOS.AssetColumnV800;
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV800;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
            else if (databaseVersion < 900)
            {
                mAlbumListTable = ConstVal_IOS.TableMarkerV830;
                mAlbumTable = ConstVal_IOS.AlbumTableV830;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV830;
                mAssetColumn = ConstVal_IOS.AssetColumnV830;
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV830;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
            else if (databaseVersion < 1010)
            {
                mAlbumListTable = ConstVal_IOS.TableMarkerV900;
                mAlbumTable = ConstVal_IOS.AlbumTableV900;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV900;
                mAssetColumn = ConstVal_IOS.AssetColumnV900;
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV900;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
            else if (databaseVersion < 1011)
            {
                // Because the version is an integer, this branch matches exactly 1010.
                mAlbumListTable = ConstVal_IOS.AlbumListTableV1010;
                mAlbumTable = ConstVal_IOS.AlbumTableV1010;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV1010;
                mAssetColumn = ConstVal_IOS.AssetColumnV1010;
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV1010;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
            else if (databaseVersion < 1030)
            {
                mAlbumListTable = ConstVal_IOS.AlbumListTableV1010;
                mAlbumTable = ConstVal_IOS.AlbumTableV1010;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV1010;
                mAssetColumn = ConstVal_IOS.AssetColumnV1010;
                // 1011 through 1029 keep the 1010 tables and change only the join table. Example:
                // version 1020 with no marker table takes this branch.
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV1011;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
            else
            {
                // Every version from 1030 up, including anything newer, uses the 1030 names.
                mAlbumListTable = ConstVal_IOS.AlbumListTableV1030;
                mAlbumTable = ConstVal_IOS.AlbumTableV1030;
                mAlbumAssetTable = ConstVal_IOS.AlbumAssetTableV1030;
                mAssetColumn = ConstVal_IOS.AssetColumnV1030;
                mAlbumListJoinTable = ConstVal_IOS.AlbumListJoinTableV1030;
                mAlbumListColumn = ConstVal_IOS.AlbumListColumn;
            }
        }
        #endregion

        #region LoadAlbums

        /// <summary>
        /// Formats the album SQL with the album table as {0}, the album-asset table as {1} and the
        /// asset column as {2}. It returns null when the query gives no rows or throws, and never
        /// returns an empty list.
        /// </summary>
        private List<DataRow> LoadAlbumRows()
        {
            List<DataRow> list = null;
            try
            {
                string sqliteCommand = ConstVal_IOS.SqlAlbums;
                DataTable table = SQLite3Class.ExecuteSQL(
                    string.Format(sqliteCommand, mAlbumTable, mAlbumAssetTable, mAssetColumn), mConn);
                if (table != null && table.Rows.Count > 0)
                {
                    list = new List<DataRow>();
                    foreach (DataRow row in table.Rows)
                    {
                        list.Add(row);
                    }
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Query album rows with the fallback statement, filtered and sorted
        /// </summary>
        /// <returns></returns>
        private List<DataRow> LoadAlbumRowsBySelect()
        {
            // Uses the same three format arguments as LoadAlbumRows, then filters and sorts in
            // memory with DataTable.Select. If the query returns rows but the filter matches none,
            // the result is an empty list, not null.
            List<DataRow> list = null;
            try
            {
                string sqliteCommand = string.Format(ConstVal_IOS.SqlAlbumsFallback, mAlbumTable, mAlbumAssetTable,
                    mAssetColumn);
                DataTable table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (table != null && table.Rows.Count > 0)
                {
                    list = new List<DataRow>();
                    //Find all album
                    foreach (DataRow row in table.Select(ConstVal_IOS.AlbumRowFilter, ConstVal_IOS.AlbumRowSort))
                    {
                        list.Add(row);
                    }
                }
            }
            catch { }
            return list;
        }

        /// <summary>
        /// Load Photo Albums
        /// </summary>
        protected override void LoadAlbums()
        {
            //需要根据版本，确定使用哪种表
            try
            {
                // The fallback query is tried only when the first one gave null, meaning no rows
                // or an exception.
                List<DataRow> dataItems = LoadAlbumRows();
                if (dataItems == null)
                    dataItems = LoadAlbumRowsBySelect();

                // The album list is left untouched only when both queries give null. An empty list
                // from the fallback still clears mAlbumList below.
                if (dataItems == null)
                {
                    return;
                }
                mAlbumList.Clear();
                AlbumItem mainalbum = null;
                AlbumItem album = null;
                // Rows come one per album-asset pair, and a new AlbumItem is opened only when the
                // ID differs from the previous row's. So all rows of one album must be adjacent;
                // if they are not, a second AlbumItem with the same ID is added.
                int albumid = 0;
                foreach (DataRow dr in dataItems)
                {
                    bool trashed = (Common.GetValue<int>(dr[ConstVal_IOS.ColTrashed], 0) == 1);
                    bool hidden = (Common.GetValue<int>(dr[ConstVal_IOS.ColAlbumHidden], 0) == 1);
                    // Trashed or hidden albums are dropped before grouping, so none of their rows
                    // reach the album or its assets.
                    if (trashed || hidden) continue;
                    int ID_Album = Common.GetValue<int>(dr[ConstVal_IOS.ColId], 0);
                    if (ID_Album != albumid)
                    {
                        album = new AlbumItem();
                        album.ID = ID_Album;
                        album.ENT = pNameENT.Album;
                        // With no kind value the album falls back to AlbumPC, which also makes it
                        // count toward mMaxUUID.
                        album.Kind = (pAlbumKind)Common.GetValue<int>(
                            dr[ConstVal_IOS.ColKind], (int)pAlbumKind.AlbumPC);
                        album.OPT = Common.GetValue<int>(dr[ConstVal_IOS.ColOpt], 0);
                        album.Title = Common.GetValue<string>(dr[ConstVal_IOS.ColTitle], string.Empty);
                        album.Count = Common.GetValue<int>(dr[ConstVal_IOS.ColCount], 0);
                        album.Trashed = trashed;
                        album.TrashedDate = ConvertToPcTime(Common.GetValue<long>(
                            dr[ConstVal_IOS.ColTrashedDate], 0L));

                        // The UUID text is stored as its ASCII bytes, not parsed as hex as
                        // LoadItems does for photo items.
                        string hex = Common.GetValue<string>(dr[ConstVal_IOS.ColUuid], string.Empty);
                        album.ZUUID = System.Text.Encoding.ASCII.GetBytes(hex);
                        // mMaxUUID only grows from user-created PC albums. Other kinds never raise
                        // it here.
                        if (album.Kind == pAlbumKind.AlbumPC && album.UUID > mMaxUUID)
                        {
                            mMaxUUID = album.UUID;
                        }
                        albumid = ID_Album;
                        mAlbumList.Add(album);
                    }
                    // The switch runs for every row, not just the first row of an album, and
                    // simply assigns the same album again. A CameraDesc row here gives
                    // LoadBoomerangVideo an existing album to add to.
                    switch (album.Kind)
                    {
                        case pAlbumKind.CameraDesc: mCameraDesc = album; break;
                        case pAlbumKind.CameraAsc: mCameraAsc = album; break;
                        case pAlbumKind.AlbumLib:
                            album.IsMaster = true;
                            mainalbum = album;
                            break;
                    }
                    //Album收纳创建的
                    if (!(dr[mAssetColumn] is DBNull))
                    {
                        // A DBNull asset column marks an album with no assets, so such a row only
                        // registers the album.
                        int ID_Asset = Common.GetValue<int>(dr[mAssetColumn], 0);
                        // These lists come from LoadItems. The continue skips just this asset; the
                        // album itself is already in mAlbumList.
                        if (mListDelete.Contains(ID_Asset) || mListHidden.Contains(ID_Asset))
                        {
                            continue;
                        }
                        album.Assets.Add(ID_Asset);
                    }
                }

                // The library album gets a generated UUID if it has none. If it has no asset rows,
                // it is filled with every PhotoData item, each ID once.
                if (mainalbum != null)
                {//AlbumLib
                    if (mainalbum.UUID == 0)
                    {
                        mainalbum.ZUUID = CreateUUID(pUUIDLibrary._100);
                    }
                    if (mainalbum.Assets.Count == 0)
                    {
                        foreach (PhotoItem item in mPhotoItems)
                        {
                            if (item.AssetType == pAssetType.PhotoData)
                            {
                                if (!mainalbum.Assets.Contains(item.ID))
                                    mainalbum.Assets.Add(item.ID);
                            }
                        }
                    }
                }
                //add camera array album
                LoadBoomerangVideo();
                // Burst items (ContinuousShots) stored as DCIM assets are added to the camera
                // album after the boomerang videos. When mCameraDesc is still null, both are
                // skipped.
                if (mCameraDesc != null)
                {
                    foreach (PhotoItem item in mPhotoItems)
                    {
                        if (item.TypeSub == pItemTypeSub.ContinuousShots && item.AssetType == pAssetType.DCIM)
                        {
                            if (!mCameraDesc.Assets.Contains(item.ID))
                                mCameraDesc.Assets.Add(item.ID);
                        }
                    }
                }
            }
            catch { }
        }
        #endregion

        #region LoadIDs

        /// <summary>
        /// Each max query reads only the first cell of the first row. When a query returns no rows,
        /// the field keeps its earlier value. Any exception is printed and stops every later step,
        /// including the file scan.
        /// </summary>
        protected override void LoadIDs()
        {
            try
            {
                string sqliteCommand = string.Empty;
                DataTable t_table = null;
                //mMaxThumbIndex
                sqliteCommand = ConstVal_IOS.SqlMaxThumbIndex;
                t_table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    mMaxThumbIndex = Common.GetValue<int>(t_table.Rows[0][0], 0);
                }

                //mMaxGenericAlbumID
                sqliteCommand = ConstVal_IOS.SqlMaxGenericAlbumId;
                t_table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    mMaxGenericAlbumID = Common.GetValue<int>(t_table.Rows[0][0], 0);
                }

                //mMaxGenericAssetID
                sqliteCommand = ConstVal_IOS.SqlMaxGenericAssetId;
                t_table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    mMaxGenericAssetID = Common.GetValue<int>(t_table.Rows[0][0], 0);
                }

                //mMaxAddtionID
                sqliteCommand = ConstVal_IOS.SqlMaxAdditionId;
                t_table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    mMaxAddtionID = Common.GetValue<int>(t_table.Rows[0][0], 0);
                }

                //mMax_X_AlbumLists
                sqliteCommand = ConstVal_IOS.SqlMaxAlbumLists;
                t_table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    mMax_X_AlbumLists = Common.GetValue<int>(t_table.Rows[0][0], 0);
                }

                //mMaxFOK_X_Albums
                sqliteCommand = ConstVal_IOS.SqlMaxAlbumListJoin;
                // The album-list join query uses mMax_X_AlbumLists as {0}, so it must come after
                // that field is loaded. It also needs the CheckDB names as {1} to {3}.
                t_table = SQLite3Class.ExecuteSQL(
                    string.Format(sqliteCommand, mMax_X_AlbumLists, mAlbumListTable, mAlbumListJoinTable, mAlbumListColumn), mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    mMaxFOK_X_Albums = Common.GetValue<int>(t_table.Rows[0][0], 0);
                }

                // Scans every stored file to find the highest folder number and file number
                // already used in camera and synced-photo folders.
                sqliteCommand = ConstVal_IOS.SqlFileNames;
                t_table = SQLite3Class.ExecuteSQL(sqliteCommand, mConn);
                if (t_table != null && t_table.Rows.Count > 0)
                {
                    foreach (DataRow dr in t_table.Rows)
                    {
                        string directory = Common.GetValue<string>(dr[ConstVal_IOS.ColDirectory], string.Empty);
                        string file = Common.GetValue<string>(dr[ConstVal_IOS.ColFilename], string.Empty);
                        if (directory.EndsWith(ConstVal_IOS.CameraFolderSuffix, StringComparison.OrdinalIgnoreCase))
                        {
                            // The folder number comes from the last path segment and the file
                            // number from the file name after its first four characters. A name
                            // shorter than four characters makes Substring throw, and the outer
                            // catch ends the scan.
                            int folder = Common.GetInteger(Path.GetFileName(directory));
                            int first_number = Common.GetInteger(file.Substring(4));
                            // A higher folder replaces both values. Otherwise only the file number
                            // is compared, whatever the folder. Example: files 100/0005, then
                            // 101/0002, then 100/0009 leave folder 101 with file number 9.
                            if (mLastDirectoryNumberCamera < folder)
                            {
                                mLastDirectoryNumberCamera = folder;
                                mLastFileNumberCamera = first_number;
                            }
                            else if (first_number > mLastFileNumberCamera)
                            {
                                mLastFileNumberCamera = first_number;
                            }
                        }
                        else if (directory.EndsWith(ConstVal_IOS.PhotoFolderSuffix, StringComparison.OrdinalIgnoreCase))
                        {
                            // The digits of "100SYNCD" and "0001.JPG" are read, as for the camera.
                            int folder = Common.GetInteger(Path.GetFileName(directory));
                            int first_number = Common.GetInteger(file.Substring(4));
                            if (mLastDirectoryNumberPhoto < folder)
                            {
                                mLastDirectoryNumberPhoto = folder;
                                mLastFileNumberPhoto = first_number;
                            }
                            else if (first_number > mLastFileNumberPhoto)
                            {
                                mLastFileNumberPhoto = first_number;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Console.Write(ex); }
        }
        #endregion

        #region LoadItems

        /// <summary>
        /// The items query has two placeholders: {0} for extra columns and {1} for a join.
        /// Everything collected here is rebuilt only when the query returns rows. If it returns
        /// null or nothing, the earlier items and lists stay. mErrorMsg is reset and then filled by
        /// reference with the query's error text.
        /// </summary>
        protected override void LoadItems()
        {
            try
            {
                string sqliteCommand = ConstVal_IOS.SqlItems;
                mErrorMsg = string.Empty;
                string itemsCommand = string.Empty;
                bool live = false;
                // 900 and up: live-photo devices add the live columns and join and set live. Other
                // devices add plain item columns with no join. Below 900 there are no extra
                // columns, only the legacy join.
                if (mDevice.VersionNumber >= 900)
                {
                    if (mDevice.IsLivePhotoDevice)
                    {
                        itemsCommand = string.Format(sqliteCommand, ConstVal_IOS.LiveItemColumns, ConstVal_IOS.LiveItemJoin);
                        live = true;
                    }
                    else
                    {
                        itemsCommand = string.Format(sqliteCommand, ConstVal_IOS.ItemColumns, string.Empty);
                    }
                }
                else
                {
                    itemsCommand = string.Format(sqliteCommand, string.Empty, ConstVal_IOS.LegacyItemJoin);
                }
                DataTable table = SQLite3Class.ExecuteSQL(
                    itemsCommand,
                    mConn, ref mErrorMsg);
                if (table != null && table.Rows.Count > 0)
                {
                    mPhotoItems.Clear();
                    mDictSpecialAlbums.Clear();
                    mListDelete.Clear();
                    mListHidden.Clear();
                    mListSelfie.Clear();
                    PhotoItem photoItem = null;
                    foreach (DataRow row in table.Rows)
                    {
                        string fileName = Common.GetValue<string>(row[ConstVal_IOS.ColFilename], string.Empty);
                        // Rows without a file name cannot form a device path and are skipped.
                        if (string.IsNullOrEmpty(fileName))
                        {
                            continue;
                        }
                        string directory = Common.GetValue<string>(row[ConstVal_IOS.ColDirectory], string.Empty);
                        if (fileName.Length == 0)
                            continue;

                        // The device path is "/directory/file", and the live-photo video path
                        // below reuses the same directory.
                        photoItem = new PhotoItem(string.Format(@"/{0}/{1}", directory, fileName));
                        photoItem.ID = Common.GetValue<int>(row[ConstVal_IOS.ColId], 0);
                        photoItem.ENT = pNameENT.GenericAsset;
                        photoItem.CreateDate = this.ConvertToPcTime(Common.GetValue<long>(row[ConstVal_IOS.ColCreateDate], 0L));
                        photoItem.ModifyDate = this.ConvertToPcTime(Common.GetValue<long>(row[ConstVal_IOS.ColModifyDate], 0L));
                        photoItem.SortDate = this.ConvertToPcTime(Common.GetValue<long>(row[ConstVal_IOS.ColSortDate], 0L));
                        // Only the date parts are compared. When the modify day is after the sort
                        // day, the whole sort timestamp replaces the modify date.
                        if (photoItem.ModifyDate.Date > photoItem.SortDate.Date)
                        {
                            photoItem.ModifyDate = photoItem.SortDate;
                        }
                        photoItem.Width = Common.GetValue<int>(row[ConstVal_IOS.ColWidth], 0);
                        photoItem.Height = Common.GetValue<int>(row[ConstVal_IOS.ColHeight], 0);
                        photoItem.ThumbIndex = Common.GetValue<int>(row[ConstVal_IOS.ColThumbIndex], 0);
                        photoItem.AddtionID = Common.GetValue<int>(row[ConstVal_IOS.ColAdditionId], 0);
                        photoItem.Duration = Common.GetValue<double>(row[ConstVal_IOS.ColDuration], 0.0);
                        photoItem.FileSize = Common.GetValue<long>(row[ConstVal_IOS.ColFileSize], 0L);
                        photoItem.OriginalFileName = Common.GetValue<string>(row[ConstVal_IOS.ColOriginalFileName], string.Empty);
                        photoItem.Type = this.GetItemType(Common.GetValue<string>(row[ConstVal_IOS.ColUniformType], string.Empty));
                        photoItem.AssetType = (pAssetType)Common.GetValue<int>(row[ConstVal_IOS.ColAssetType], 0);
                        // The UUID text loses its separators and is decoded as hex, unlike the
                        // ASCII bytes used for albums.
                        photoItem.ZUUID = Common.FromHexString(Common.GetValue<string>(
                            row[ConstVal_IOS.ColUuid], string.Empty).Replace(ConstVal_IOS.UuidSeparator, string.Empty));
                        photoItem.Trashed = Common.GetValue<int>(row[ConstVal_IOS.ColTrashed], 0) == 1;
                        photoItem.TrashedDate = this.ConvertToPcTime(Common.GetValue<long>(row[ConstVal_IOS.ColTrashedDate], 0L));
                        photoItem.Hidden = Common.GetValue<int>(row[ConstVal_IOS.ColHidden], 0) == 1;
                        // The video path is set only for live queries and only when the file has
                        // the expected video extension. Otherwise LivePhotoOnPhone is left unset.
                        if (live)
                        {
                            string videoFileName = Common.GetValue<string>(row[ConstVal_IOS.ColVideoFilename], string.Empty);
                            if (videoFileName.EndsWith(ConstVal_IOS.VideoExtension, StringComparison.OrdinalIgnoreCase))
                            {
                                photoItem.LivePhotoOnPhone = string.Format(@"/{0}/{1}", directory, videoFileName);
                            }
                        }
                        // The selfie column is read only on 900 and up, where the selfie flag is
                        // used. On older versions Selfie is never set here.
                        if (mDevice.VersionNumber >= 900)
                        {
                            photoItem.Selfie = Common.GetValue<int>(row[ConstVal_IOS.ColSelfie], 0) == 1;
                        }
                        // The stored sub-type is only a start. The checks below may override it in
                        // order: burst, trashed, hidden, selfie, with the last one that applies
                        // winning.
                        photoItem.TypeSub = (pItemTypeSub)Common.GetValue<int>(row[ConstVal_IOS.ColTypeSub], 0);
                        {
                            int groupItemType = Common.GetValue<int>(row[ConstVal_IOS.ColGroupType], 0);
                            // Group types 2 and 52 are both treated as burst shots.
                            if (groupItemType == 2 || groupItemType == 52)
                            {
                                photoItem.TypeSub = pItemTypeSub.ContinuousShots;
                            }

                            if (photoItem.Trashed)
                            {
                                photoItem.TypeSub = pItemTypeSub.Delete;
                                // Items trashed more than 30 days ago are skipped entirely: they
                                // join no list, no special album and not mPhotoItems. Example:
                                // trashed 31 days ago is dropped, while trashed 10 days ago goes
                                // to mListDelete.
                                DateTime date = photoItem.TrashedDate.AddDays(30);
                                if (date < DateTime.Now)
                                {
                                    continue;
                                }
                                else
                                {
                                    mListDelete.Add(photoItem.ID);
                                }
                            }
                            // Hidden overrides Delete. A trashed, hidden item is in both lists,
                            // with TypeSub Hidden.
                            if (photoItem.Hidden)
                            {
                                photoItem.TypeSub = pItemTypeSub.Hidden;
                                mListHidden.Add(photoItem.ID);
                            }
                            // Only the Delete type blocks this. A hidden selfie, or a trashed,
                            // hidden selfie, ends as Selfie while staying in the earlier lists.
                            if (photoItem.Selfie && photoItem.TypeSub != pItemTypeSub.Delete)
                            {
                                photoItem.TypeSub = pItemTypeSub.Selfie;
                                mListSelfie.Add(photoItem.ID);
                            }

                            // Each non-Normal sub-type gets one special album, created on first
                            // use and keyed by the sub-type.
                            if (photoItem.TypeSub != pItemTypeSub.Normal)
                            {
                                AlbumItem smartalbum = null;
                                if (mDictSpecialAlbums.ContainsKey(photoItem.TypeSub))
                                {
                                    smartalbum = mDictSpecialAlbums[photoItem.TypeSub];
                                }
                                else
                                {
                                    smartalbum = new AlbumItem();
                                    // The ID is made by parsing the first eight characters of a
                                    // new GUID as base 16. If those are eight hex digits, a
                                    // leading digit of 8 or higher gives a negative ID.
                                    smartalbum.ID = Convert.ToInt32(Guid.NewGuid().ToString(ConstVal_IOS.GuidFormat).Substring(0, 8), 16);
                                    // The album kind is looked up by the sub-type's name, ignoring
                                    // case. A sub-type with no same-named pAlbumKind makes
                                    // Enum.Parse throw, and the outer catch then ends the load
                                    // with mPhotoItems only partly filled.
                                    smartalbum.Kind = (pAlbumKind)Enum.Parse(typeof(pAlbumKind),
                                        photoItem.TypeSub.ToString(), true);
                                    mDictSpecialAlbums[photoItem.TypeSub] = smartalbum;
                                }
                                if (!smartalbum.Assets.Contains(photoItem.ID))
                                {
                                    smartalbum.Assets.Add(photoItem.ID);
                                }
                            }

                            // A negative stored size is replaced by the file size read from the
                            // device over AFC, when that lookup returns info.
                            if (photoItem.FileSize < 0)
                            {
                                iPhoneFileInfo fileInfo = null;
                                mDevice.IsDirectoryByAFC(photoItem.FilePathOnPhone, ref fileInfo);
                                if (fileInfo != null)
                                {
                                    photoItem.FileSize = fileInfo.st_size;
                                }
                            }

                            // Only PhotoData items raise mMaxUUID. Such items with a zero UUID are
                            // written to the console with their date and path.
                            if (photoItem.AssetType == pAssetType.PhotoData)
                            {
                                if (photoItem.UUID > mMaxUUID)
                                {
                                    mMaxUUID = photoItem.UUID;
                                }
                                if (photoItem.UUID == 0)
                                {
                                    Console.WriteLine(photoItem.UUIDString + ConstVal_IOS.LogSeparator + photoItem.ModifyDate.ToString() + ConstVal_IOS.LogSeparator + photoItem.FilePathOnPhone);
                                }
                            }
                            else
                            {
                                // Non-PhotoData items sort by their modify date, which has already
                                // been limited to the earlier sort date.
                                photoItem.SortDate = photoItem.ModifyDate;
                            }

                            // The item is added only after all checks, so an exception earlier in
                            // the row leaves it out.
                            mPhotoItems.Add(photoItem);
                        }
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine(ex.ToString()); }
        }
        #endregion
        #endregion
        #endregion
    }
}
