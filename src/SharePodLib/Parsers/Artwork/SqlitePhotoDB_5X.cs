/*
 * Keeps a local working copy of the device's photo SQLite database, loads its assets, albums and
 * thumbnail indexes into memory, records pending changes, and writes them back either as SQL or as
 * a sync operations plist. Reload downloads the database and its -shm and -wal companions into a
 * per-device temp folder, opens the connection mConn and runs the loaders in a fixed order:
 * library UUID, thumbnails, items, albums, key counters, then broken items. LoadAlbums relies on
 * LoadItems having run, because an empty master album is filled from mPhotoItems. AddFolder,
 * AddPhoto, RemoveFolder and RemovePhoto only set each object's Operation and raise the in-memory
 * key counters. Save turns those flags into a delete script and an insert/update script, runs
 * them, uploads the files and reopens the connection. Sync instead sends a plist of operations
 * through the device sync protocol, builds thumbnails for the added items and then resets every
 * flag with Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Data.SQLite3;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using quameVik.Device;
using quameVik.CoreFoundation;
using MonoMac;
using MonoMac.AppKit;
using MonoMac.CoreGraphics;
using MonoMac.ObjCRuntime;
using SharePodLib.IPodDevice.FileSystems;

namespace SharePodLib.Parsers.Artwork
{
    /// <summary>
    /// Supports iOS 5.x
    /// </summary>
    public partial class SqlitePhotoDB_5X : ISqlitePhotoDB, IDisposable
    {
        #region Properties
        /// <summary>
        /// Hidden assets
        /// </summary>
        protected List<int> mListHidden;

        /// <summary>
        /// Deleted assets
        /// </summary>
        protected List<int> mListDelete;

        /// <summary>
        /// Selfie assets
        /// </summary>
        protected List<int> mListSelfie;

        /// <summary>
        /// Special Albums Dictionary
        /// </summary>
        protected Dictionary<pItemTypeSub, AlbumItem> mDictSpecialAlbums;

        /// <summary>
        /// Regular Albums List
        /// </summary>
        protected List<AlbumItem> mAlbumList;

        /// <summary>
        /// Recent Photos
        /// </summary>
        protected AlbumItem mCameraAsc;

        /// <summary>
        /// Recent Photos 2
        /// </summary>
        protected AlbumItem mCameraDesc;

        /// <summary>
        /// iPod/iPhone/iPad device
        /// </summary>
        protected iPhoneDevice mDevice;

        /// <summary>
        /// Thumbnail index by file path on the device
        /// </summary>
        protected Dictionary<string, int> mDictThumbInfo;

        /// <summary>
        /// The directory number on the device
        /// </summary>
        protected int mLastDirectoryNumberCamera;
        /// <summary>
        /// Directory counter for photos filed into an album; the Camera pair counts camera-roll
        /// items. Both directory counters start at 100 and LoadIDs only ever raises them.
        /// </summary>
        protected int mLastDirectoryNumberPhoto;

        /// <summary>
        /// The file number on the device
        /// </summary>
        protected int mLastFileNumberCamera;
        /// <summary>
        /// File counter paired with mLastDirectoryNumberPhoto; AddPhoto increments it before
        /// building each new album photo's file name.
        /// </summary>
        protected int mLastFileNumberPhoto;

        /// <summary>
        /// _X_Albums_X_xxxx
        /// </summary>
        protected int mMax_X_AlbumLists;

        /// <summary>
        /// _X_Albums_FOK_xxxx
        /// </summary>
        protected int mMaxFOK_X_Albums;

        /// <summary>
        /// AdditionalAssetAttributes.Z_PK
        /// </summary>
        protected int mMaxAddtionID;

        /// <summary>
        /// GenericAlbum.Z_PK
        /// </summary>
        protected int mMaxGenericAlbumID;

        /// <summary>
        /// GenericAsset.Z_PK
        /// </summary>
        protected int mMaxGenericAssetID;

        /// <summary>
        /// Z_5ASSET.z_5THUMBNAILATFFSETINDEX
        /// </summary>
        protected int mMaxThumbIndex;

        /// <summary>
        /// GenericAsset.ZUUID
        /// </summary>
        protected int mMaxUUID;

        /// <summary>
        /// All photo items
        /// </summary>
        protected List<PhotoItem> mPhotoItems;

        /// <summary>
        /// Photo.sqlite file path on local computer
        /// </summary>
        protected string mPhotosOnPC;
        /// <summary>
        /// Local path of the -shm companion, set in Reload by appending "-shm" to the downloaded
        /// database path.
        /// </summary>
        protected string mPhotosOnPC_SHM;
        /// <summary>
        /// Local path of the -wal companion; SQLite only finds it next to the main file under this
        /// exact name, so it must share the database's base name.
        /// </summary>
        protected string mPhotosOnPC_WAL;

        /// <summary>
        /// Photo.sqlite file path on iPod/iPhone/iPad
        /// </summary>
        protected string mPhotosOnPhone;
        /// <summary>
        /// Device path of the -shm companion, derived from mPhotosOnPhone in the constructor.
        /// </summary>
        protected string mPhotosOnPhone_SHM;
        /// <summary>
        /// Device path of the -wal companion; Save uploads or deletes it depending on whether a
        /// local -wal still exists.
        /// </summary>
        protected string mPhotosOnPhone_WAL;

        /// <summary>
        /// The local temporary path
        /// </summary>
        protected string mTempFolder;

        /// <summary>
        /// Artwork thumbnail files
        /// </summary>
        protected PhotoThumbs mThumbnails;

        /// <summary>
        /// Library UUID
        /// </summary>
        protected string mLibraryUUID;

        /// <summary>
        /// Z_PRIMARYKEY.Z_ENT of AdditionalAssetAttributes
        /// </summary>
        protected int Z_ENT_ADDITIONALASSETATTRIBUTES;

        /// <summary>
        /// Z_PRIMARYKEY.Z_ENT of GenericAsset
        /// </summary>
        protected int Z_ENT_ASSET;

        /// <summary>
        /// Z_PRIMARYKEY.Z_ENT of GenericAlbum
        /// </summary>
        protected int Z_ENT_ALBUM;

        /// <summary>
        /// List of repair photo items
        /// </summary>
        protected List<PhotoItem> mRepairItems;

        /// <summary>
        /// List of repair photo folder
        /// </summary>
        protected List<AlbumItem> mRepairFolders;

        /// <summary>
        /// TRUE - Succeed, FALSE - the database could not be downloaded.
        /// </summary>
        protected bool mLoadDBSucceed;

        /// <summary>
        /// Error message
        /// </summary>
        protected string mErrorMsg;

        /// <summary>
        /// Synchronization arguments
        /// </summary>
        protected SyncPhotoEventArgs mSyncArgs;

        /// <summary>
        /// Extension lookup
        /// </summary>
        private static Dictionary<string, int> mExtDict;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="device"></param>
        public SqlitePhotoDB_5X(iPhoneDevice device)
        {
            // Every collection is created here so the loaders can Clear and Add without null
            // checks, even before the first Reload.
            mDictSpecialAlbums = new Dictionary<pItemTypeSub, AlbumItem>();
            mListHidden = new List<int>();
            mListDelete = new List<int>();
            mListSelfie = new List<int>();
            mAlbumList = new List<AlbumItem>();
            mDictThumbInfo = new Dictionary<string, int>();

            // Starting directory and file numbers; LoadIDs replaces them only with larger values
            // read from the database, so an empty library starts new names from folder 100, file
            // 2.
            mLastDirectoryNumberCamera = 100;
            mLastDirectoryNumberPhoto = 100;
            mLastFileNumberCamera = 1;
            mLastFileNumberPhoto = 1;

            // CreateUUID() increments before use, so with nothing larger found by the loaders the
            // first generated id is 103.
            mMaxUUID = 102;

            mPhotoItems = new List<PhotoItem>();

            mPhotosOnPC = string.Empty;
            mPhotosOnPC_SHM = string.Empty;
            mPhotosOnPC_WAL = string.Empty;
            mPhotosOnPhone = string.Empty;
            mPhotosOnPhone_SHM = string.Empty;
            mPhotosOnPhone_WAL = string.Empty;

            mTempFolder = string.Empty;
            mLibraryUUID = string.Empty;

            // Entity numbers written into Z_ENT and into generated column names such as Z_12ASSETS
            // in SQLAlbum; they are fixed here and not read from the database.
            Z_ENT_ADDITIONALASSETATTRIBUTES = 1;
            Z_ENT_ASSET = 12;
            Z_ENT_ALBUM = 6;

            mRepairItems = new List<PhotoItem>();
            mRepairFolders = new List<AlbumItem>();

            // Stays true until a Reload fails to download the main database file.
            mLoadDBSucceed = true;
            mErrorMsg = string.Empty;

            mDevice = device;
            // The temp folder is per device identifier, so copies from different devices do not
            // overwrite each other.
            mTempFolder = Folder.TempFolder + mDevice.Identifier + @"/";
            // Device-side database path; the -shm and -wal paths below are formed by appending
            // suffixes, matching SQLite's own naming of its companion files.
            mPhotosOnPhone = @"/PhotoData/Photos.sqlite";
            mPhotosOnPhone_SHM = mPhotosOnPhone + @"-shm";
            mPhotosOnPhone_WAL = mPhotosOnPhone + @"-wal";
            // The thumbnail reader is bound to this device and is disposed by _ClearResources.
            mThumbnails = new PhotoThumbs(mDevice);

            // The folder must exist before Reload writes the downloaded database into it.
            Folder.CheckFolder(mTempFolder);
        }
        #endregion

        #region Events

        /// <summary>
        /// Event fired when synchronization starts.
        /// </summary>
        public event EventHandler SyncStart;

        /// <summary>
        /// Event fired when synchronization ends.
        /// </summary>
        public event EventHandler SyncEnd;

        /// <summary>
        /// Event fired during synchronization providing status.
        /// </summary>
        public event EventHandler<SyncPhotoEventArgs> SyncProgress;
        #endregion

        #region Properties
        /// <summary>
        /// Regular Albums List
        /// </summary>
        public List<AlbumItem> Albums
        {
            // Returns the live list, not a copy, so adding or removing albums through it changes
            // what Save and Sync later process.
            get
            {
                return mAlbumList;
            }
        }

        /// <summary>
        /// Special Albums Dictionary
        /// </summary>
        public Dictionary<pItemTypeSub, AlbumItem> SpecialAlbums
        {
            // Returns the live dictionary itself.
            get
            {
                return mDictSpecialAlbums;
            }
        }

        /// <summary>
        /// iPod/iPhone/iPad device
        /// </summary>
        public iPhoneDevice Device
        {
            // The device passed to the constructor.
            get
            {
                return mDevice;
            }
        }
        #endregion

        #region Functions

        /// <summary>
        /// Clear resources
        /// </summary>
        private void _ClearResources()
        {
            // Exceptions are swallowed so Dispose and Reload can always continue to their next
            // step.
            try
            {
                // Only an open connection is closed; the connection object itself is kept, which
                // lets ReOpen open it again after Save.
                if (mConn != null && mConn.State == ConnectionState.Open)
                {
                    mConn.Close();
                }
                if (mThumbnails != null)
                {
                    mThumbnails.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Save calls this in the middle of its work to close the database before uploading,
            // then restores the connection with ReOpen.
            _ClearResources();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get album by type
        /// </summary>
        /// <param name="kind"></param>
        /// <returns></returns>
        protected AlbumItem GetAlbum(pAlbumKind kind)
        {
            // Linear search that returns the first album of the requested kind, or null when none
            // matches; AddPhoto uses the result without a null check, inside its own try.
            foreach (AlbumItem album in mAlbumList)
            {
                if (album.Kind == kind)
                {
                    return album;
                }
            }
            return null;
        }

        /// <summary>
        /// Get items from an album
        /// </summary>
        /// <param name="album"></param>
        /// <returns></returns>
        public List<PhotoItem> GetItems(AlbumItem album)
        {
            // The result follows the order of mPhotoItems, not the album's asset order; each item
            // costs one Contains over the album's asset IDs.
            List<PhotoItem> list = new List<PhotoItem>();
            if (album == null)
            {
                // A null album means the camera-roll album found by LoadAlbums; if that is also
                // null the result is an empty list.
                album = mCameraDesc;
            }
            if (album != null)
            {
                foreach (PhotoItem item in mPhotoItems)
                {
                    if (album.Assets.Contains(item.ID))
                    {
                        list.Add(item);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Get file type of iTunes
        /// </summary>
        /// <param name="strType"></param>
        /// <returns></returns>
        protected pItemType GetItemType(string strType)
        {
            // Unknown or empty type identifiers fall back to JPG; matching is done on the
            // lowercased string, so "Public.PNG" still yields PNG.
            pItemType type = pItemType.JPG;
            string lowerType = strType.ToLower();
            switch (lowerType)
            {
                case "public.jpeg":
                    {
                        type = pItemType.JPG;
                        break;
                    }
                case "public.png":
                    {
                        type = pItemType.PNG;
                        break;
                    }
                case "com.compuserve.gif":
                    {
                        type = pItemType.GIF;
                        break;
                    }
                case "public.mpeg-4":
                    {
                        type = pItemType.MP4;
                        break;
                    }
                case "com.apple.m4v-video":
                    {
                        type = pItemType.M4V;
                        break;
                    }
                case "com.apple.quicktime-movie":
                    {
                        type = pItemType.MOV;
                        break;
                    }
            }
            return type;
        }

        /// <summary>
        /// Get file type by extension
        /// </summary>
        /// <param name="strExt"></param>
        /// <returns></returns>
        protected pItemType GetItemTypeByExt(string strExt)
        {
            // Expects the extension with its leading dot, as FileInfo.Extension gives it; unknown
            // extensions and any exception fall back to JPG.
            pItemType type = pItemType.JPG;
            try
            {
                string lowerExt = strExt.ToLower();
                if (lowerExt != null)
                {
                    // The lookup table is static and built on the first call, then shared by every
                    // instance; ".jpg" and ".jpeg" both map to 2 and so to JPG.
                    if (mExtDict == null)
                    {
                        mExtDict = new Dictionary<string, int>(7);
                        mExtDict.Add(".png", 0);
                        mExtDict.Add(".mov", 1);
                        mExtDict.Add(".jpg", 2);
                        mExtDict.Add(".jpeg", 2);
                        mExtDict.Add(".gif", 3);
                        mExtDict.Add(".m4v", 4);
                        mExtDict.Add(".mp4", 5);
                    }
                    int value;
                    // Example: ".MOV" is lowercased to ".mov", found with value 1, and the switch
                    // returns MOV.
                    if (mExtDict.TryGetValue(lowerExt, out value))
                    {
                        switch (value)
                        {
                            case 0:
                                return pItemType.PNG;
                            case 1:
                                return pItemType.MOV;
                            case 2:
                                return pItemType.JPG;
                            case 3:
                                return pItemType.GIF;
                            case 4:
                                return pItemType.M4V;
                            case 5:
                                return pItemType.MP4;
                        }
                    }
                }
            }
            catch
            {
            }
            return type;
        }

        /// <summary>
        /// Convert to UTI-String
        /// </summary>
        /// <param name="pType"></param>
        /// <returns></returns>
        protected string GetItemTypeString(pItemType pType)
        {
            // Inverse of GetItemType, used by SQLAsset to fill the type identifier column; a type
            // not listed here yields an empty string.
            string result = string.Empty;
            switch (pType)
            {
                case pItemType.JPG:
                    {
                        result = "public.jpeg";
                        break;
                    }
                case pItemType.PNG:
                    {
                        result = "public.png";
                        break;
                    }
                case pItemType.GIF:
                    {
                        result = "com.compuserve.gif";
                        break;
                    }
                case pItemType.MOV:
                    {
                        result = "com.apple.quicktime-movie";
                        break;
                    }
                case pItemType.M4V:
                    {
                        result = "com.apple.m4v-video";
                        break;
                    }
                case pItemType.MP4:
                    {
                        result = "public.mpeg-4";
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Get thumbnail image
        /// </summary>
        /// <param name="strPathOnPhone"></param>
        /// <returns></returns>
        public NSImage GetThumbnailOfNSImage(string strPathOnPhone)
        {
            // The key must be the exact "/directory/filename" form built by _LoadThumbnails; an
            // unknown path or a read failure returns null.
            NSImage nsImage = null;
            try
            {
                if (mDictThumbInfo.ContainsKey(strPathOnPhone))
                {
                    int index = mDictThumbInfo[strPathOnPhone];
                    nsImage = mThumbnails.ReadThumbnailOfNSImage(index);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("GetThumbnailOfNSImage : " + e.Message);
            }
            return nsImage;
        }

        /// <summary>
        /// Query _X_Albums with Z_ENT
        /// </summary>
        /// <returns></returns>
        private List<DataRow> _GetAlbumListSpecial()
        {
            // Returns null rather than an empty list when the query fails or has no rows, which is
            // the signal LoadAlbums uses to fall back to _GetAlbumList.
            List<DataRow> list = null;
            try
            {
                // Only rows whose Z_ENT is 5 or 6 are taken.
                string strSQL = "SELECT * FROM _X_Albums WHERE Z_ENT=5 OR Z_ENT=6";
                DataTable dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<DataRow>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        list.Add(dr);
                    }
                }
            }
            catch
            {
            }
            return list;
        }

        /// <summary>
        /// Query _X_Albums with Z_PK
        /// </summary>
        /// <returns></returns>
        private List<DataRow> _GetAlbumList()
        {
            // Unlike _GetAlbumListSpecial, a table with rows but none in range gives an empty
            // list, not null.
            List<DataRow> list = null;
            try
            {
                string strSQL = "SELECT * FROM _X_Albums";
                DataTable dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    list = new List<DataRow>();
                    // Keeps Z_PK from 100 to 9999 and sorts ascending, so all rows of one album
                    // are adjacent, which the grouping in LoadAlbums depends on.
                    DataRow[] rows = dt.Select("Z_PK>=100 and Z_PK<10000", "Z_PK asc");
                    foreach (DataRow dr in rows)
                    {
                        list.Add(dr);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
            return list;
        }

        /// <summary>
        /// Check database
        /// </summary>
        protected virtual void CheckDB()
        {
        }

        /// <summary>
        /// Load albums and collections
        /// </summary>
        protected virtual void LoadAlbums()
        {
            // The album table has one row per album and contained asset, so consecutive rows with
            // the same Z_PK are merged into one AlbumItem and each row contributes one asset ID.
            try
            {
                List<DataRow> list = _GetAlbumListSpecial();
                // Falls back to the plain album query when the filtered one fails or finds
                // nothing.
                if (list == null)
                {
                    list = _GetAlbumList();
                }
                if (list == null)
                {
                    // Returning here leaves the albums from a previous load untouched.
                    return;
                }
                mAlbumList.Clear();

                AlbumItem master = null, album = null;
                // Starting at 0 means the first row with a non-zero Z_PK always opens a new album.
                int lastPK = 0;
                foreach (DataRow dr in list)
                {
                    int pk = Common.GetValue<int>(dr["Z_PK"], 0);
                    if (pk != lastPK)
                    {
                        album = new AlbumItem();
                        album.ID = pk;
                        album.ENT = pNameENT.Album;
                        // Z_ENT becomes the album kind; a missing value is read as AlbumPC.
                        album.Kind = (pAlbumKind)Common.GetValue<int>(dr["Z_ENT"], (int)pAlbumKind.AlbumPC);
                        album.OPT = Common.GetValue<int>(dr["Z_OPT"], 0);
                        album.Title = Common.GetValue<string>(dr["ZTITLE"], string.Empty);
                        album.Count = Common.GetValue<int>(dr["ZCOUNTCONTAINEDASSETS"], 0);
                        album.ZUUID = Common.GetValue<byte[]>(dr["ZUUID"], null);
                        
                        // Tracks the largest UUID of PC albums so CreateUUID() continues above
                        // every UUID already in use.
                        if (album.Kind == pAlbumKind.AlbumPC && album.UUID > mMaxUUID)
                        {
                            mMaxUUID = album.UUID;
                        }
                        lastPK = pk;
                        mAlbumList.Add(album);
                    }
                    // Runs for every row, so if several albums share a kind, the camera and master
                    // references end up on the last one read.
                    switch (album.Kind)
                    {
                        case pAlbumKind.CameraDesc:
                            mCameraDesc = album;
                            break;
                        case pAlbumKind.CameraAsc:
                            mCameraAsc = album;
                            break;
                        case pAlbumKind.AlbumLib:
                            album.IsMaster = true;
                            master = album;
                            break;
                    }
                    // GenericAsset.Z_PK
                    if (!(dr["Z_FOK_ASSETS"] is DBNull))
                    {
                        // Example: rows (Z_PK 120, asset 7), (120, 9), (121, 7) give album 120
                        // with assets 7 and 9 and album 121 with asset 7.
                        int value = Common.GetValue<int>(dr["Z_FOK_ASSETS"], 0);
                        album.Assets.Add(value);
                    }
                }
                if (master != null)
                {
                    // A master album without a UUID gets one built from a fixed id through
                    // CreateUUID(int).
                    if (master.UUID == 0)
                    {
                        master.ZUUID = CreateUUID(pUUIDLibrary._100);
                    }
                    // An empty master album is filled with every PhotoData item, which is why
                    // Reload must run LoadItems before LoadAlbums.
                    if (master.Assets.Count == 0)
                    {
                        foreach (PhotoItem item in mPhotoItems)
                        {
                            if ((item.AssetType == pAssetType.PhotoData) && (!master.Assets.Contains(item.ID)))
                            {
                                master.Assets.Add(item.ID);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Load current index
        /// </summary>
        protected virtual void LoadIDs()
        {
            // Reads the current maximum keys so AddFolder and AddPhoto can hand out the next
            // numbers; each query falls back to 0 when its result is empty or null.
            try
            {
                string strSQL = string.Empty;
                DataTable dt = null;
                // Max Thumbs Index
                strSQL = "SELECT MAX(Z_5THUMBNAILATFFSETINDEX) FROM Z_5ASSET";
                dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    mMaxThumbIndex = Common.GetValue<int>(dt.Rows[0][0], 0);
                }
                // Max Album ID
                strSQL = "SELECT MAX(Z_PK) FROM GenericAlbum";
                dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    mMaxGenericAlbumID = Common.GetValue<int>(dt.Rows[0][0], 0);
                }
                // Max Asset ID
                strSQL = "SELECT MAX(Z_PK) FROM GenericAsset";
                dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    mMaxGenericAssetID = Common.GetValue<int>(dt.Rows[0][0], 0);
                }
                // Max Addtion ID
                strSQL = "SELECT MAX(Z_PK) FROM AdditionalAssetAttributes";
                dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    mMaxAddtionID = Common.GetValue<int>(dt.Rows[0][0], 0);
                }
                // MAX Z_FOK_ALBUM
                strSQL = "SELECT MAX(Z_FOK_ALBUM) FROM _X_Albums_X_Album";
                dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // This maximum is inserted as a digit into column names below and in SQLAlbum;
                    // for example 3 turns the next query into "WHERE Z_3ALBUM=3".
                    mMax_X_AlbumLists = Common.GetValue<int>(dt.Rows[0][0], 0);
                }
                // MAX Z_FOK_ASSETS
                strSQL =
@"SELECT MAX(Z_FOK_ASSETS)
 FROM _X_Albums_X_Assets WHERE Z_{0}ALBUM={0}";
                dt = SQLite3Class.ExecuteSQL(string.Format(strSQL, mMax_X_AlbumLists), mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // SQLAlbum adds 1024 to this value for each new album to get its sort slot.
                    mMaxFOK_X_Albums = Common.GetValue<int>(dt.Rows[0][0], 0);
                }
                // Max Directory Number [DCIM] and File Number [XXX0020.JPG]
                strSQL = "SELECT * FROM _X_Assets";
                // Every asset row is scanned to find the highest directory and file numbers
                // already in use.
                dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string filePath = Common.GetValue<string>(dr["ZDIRECTORY"], string.Empty);
                        string fileName = Common.GetValue<string>(dr["ZTITLE"], string.Empty);
                        // DCIM, XXX{file}.ext
                        if (filePath.EndsWith("DCIM", StringComparison.OrdinalIgnoreCase))
                        {
                            // ZTITLE is read as a 4-character prefix followed by the number, so
                            // "IMG_0020" yields 20. A row whose folder or title does not parse is
                            // skipped, and later rows are still read.
                            int dNumber;
                            int fNumber;
                            if (!int.TryParse(Path.GetFileName(filePath), out dNumber) || fileName.Length < 4 || !int.TryParse(fileName.Substring(4), out fNumber))
                            {
                                continue;
                            }
                            // A higher directory replaces both counters; otherwise only the file
                            // counter can rise. Example: rows (101, 20), (102, 5), (101, 30) end
                            // with directory 102 and file 30.
                            if (mLastDirectoryNumberCamera < dNumber)
                            {
                                mLastDirectoryNumberCamera = dNumber;
                                mLastFileNumberCamera = fNumber;
                            }
                            else if (fNumber > mLastFileNumberCamera)
                            {
                                mLastFileNumberCamera = fNumber;
                            }
                        }
                        else if (filePath.EndsWith("DCIM100APPLE", StringComparison.OrdinalIgnoreCase))
                        {
                            int dNumber;
                            int fNumber;
                            // Same parsing and update rule as the branch above, applied to the
                            // photo counters; titles shorter than four characters are skipped.
                            if (!int.TryParse(Path.GetFileName(filePath), out dNumber) || fileName.Length < 4 || !int.TryParse(fileName.Substring(4), out fNumber))
                            {
                                continue;
                            }
                            if (mLastDirectoryNumberPhoto < dNumber)
                            {
                                mLastDirectoryNumberPhoto = dNumber;
                                mLastFileNumberPhoto = fNumber;
                            }
                            else if (fNumber > mLastFileNumberPhoto)
                            {
                                mLastFileNumberPhoto = fNumber;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Load all Assets
        /// </summary>
        protected virtual void LoadItems()
        {
            // Builds one PhotoItem per asset row, with its device path formed as
            // "/directory/filename".
            try
            {
                string strSQL = "SELECT * FROM _X_Assets";
                DataTable dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // The list is cleared only after the query returns rows, so a failed or empty
                    // query keeps the items of the previous load.
                    mPhotoItems.Clear();
                    foreach (DataRow dr in dt.Rows)
                    {
                        string filePath = Common.GetValue<string>(dr["ZDIRECTORY"], string.Empty);
                        string fileName = Common.GetValue<string>(dr["ZFILENAME"], string.Empty);
                        // Rows without a file name are skipped because they have no usable device
                        // path.
                        if (fileName.Length == 0)
                        {
                            continue;
                        }
                        PhotoItem item = new PhotoItem(string.Format(@"/{0}/{1}", filePath, fileName));
                        item.ID = Common.GetValue<int>(dr["Z_PK"], 0);
                        item.ENT = pNameENT.GenericAsset;
                        // Stored dates are seconds counted from 2001-01-01 shifted by the device
                        // time zone; with offset 0, a value of 86400 becomes 2001-01-02 00:00.
                        item.CreateDate = ConvertToPcTime(Common.GetValue<long>(dr["ZADDEDDATE"], 0));
                        item.ModifyDate = ConvertToPcTime(Common.GetValue<long>(dr["ZMODIFICATIONDATE"], 0));
                        item.SortDate = ConvertToPcTime(Common.GetValue<long>(dr["ZDATECREATED"], 0));
                        item.Width = Common.GetValue<int>(dr["ZWIDTH"], 0);
                        item.Height = Common.GetValue<int>(dr["ZHEIGHT"], 0);
                        item.ThumbIndex = Common.GetValue<int>(dr["Z_5THUMBNAILATFFSETINDEX"], 0);
                        item.AddtionID = Common.GetValue<int>(dr["ZADDITIONALATTRIBUTES"], 0);
                        item.Duration = Common.GetValue<double>(dr["ZDURATION"], 0);
                        item.FileSize = Common.GetValue<long>(dr["ZORIGINALFILESIZE"], 0);
                        // The uniform type identifier decides the item type; an empty value gives
                        // JPG.
                        item.Type = GetItemType(Common.GetValue<string>(dr["ZUNIFORMTYPEIDENTIFIER"], string.Empty));
                        item.AssetType = (pAssetType)Common.GetValue<int>(dr["ZKIND"], 0);
                        item.ZUUID = Common.GetValue<byte[]>(dr["ZUUID"], null);
                        // File size
                        if (item.FileSize < 0L)
                        {
                            iPhoneFileInfo pFInfo = null;
                            mDevice.IsDirectoryByAFC(item.FilePathOnPhone, ref pFInfo);
                            if (pFInfo != null)
                            {
                                item.FileSize = pFInfo.st_size;
                            }
                        }
                        // Only PhotoData items raise mMaxUUID, so generated UUIDs stay above the
                        // ones already used by such items.
                        if (item.AssetType == pAssetType.PhotoData)
                        {
                            // Max UUID
                            if (item.UUID > mMaxUUID)
                            {
                                mMaxUUID = item.UUID;
                            }
                            // Broken PhotoData(ZUUID = 0)
                            if (item.UUID == 0)
                            {
                                // Items with a zero UUID are only logged here; CheckError collects
                                // the ones whose file still exists.
                                Console.WriteLine(item.UUIDString + "\t" + item.ModifyDate.ToString() + "\t" + item.FilePathOnPhone);
                            }
                        }
                        mPhotoItems.Add(item);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Load all thumbnails of Asset-File
        /// </summary>
        /// <returns></returns>
        private bool _LoadThumbnails()
        {
            // Maps each device path to its thumbnail offset index by joining file rows with the
            // thumbnail table; if a path appears twice the later row wins.
            bool blResult = false;
            try
            {
                string strSQL =
@"SELECT A.*, B.Z_5THUMBNAILINDEX, B.Z_5THUMBNAILATFFSETINDEX, B.Z_5THUMBNAILVARIANT FROM _X_Files AS A, Z_5ASSET AS B WHERE A.Z_PK=B.Z_5THUMBNAILINDEX ORDER BY A.Z_PK ASC";
                DataTable dt = SQLite3Class.ExecuteSQL(strSQL, mConn);
                if (dt == null)
                {
                    return false;
                }
                // Clearing happens only after the query succeeds, so a failed query keeps the
                // previous mapping and returns false.
                mDictThumbInfo.Clear();
                // Add new
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        string strPathOnPhone = "/" + dr["ZDIRECTORY"].ToString() + "/" + dr["ZFILENAME"].ToString();
                        int key = Common.GetValue<int>(dr["Z_5THUMBNAILATFFSETINDEX"], 0);
                        mDictThumbInfo[strPathOnPhone] = key;
                    }
                }
                blResult = true;
            }
            catch
            {
            }
            return blResult;
        }

        /// <summary>
        /// Reload photo DB
        /// </summary>
        /// <returns></returns>
        public bool Reload()
        {
            bool blResult = true;
            try
            {
                // A disconnected device is not treated as an error: nothing is reloaded and true
                // is returned.
                if (!mDevice.IsConnected)
                {
                    return blResult;
                }
                // Clean up old data
                _ClearResources();
                // A new GUID-based file name for each reload keeps an older copy that may still be
                // open from being overwritten.
                mPhotosOnPC = string.Format(@"{0}\{1}.sqlite", mTempFolder, Guid.NewGuid().ToString("N"));
                mPhotosOnPC_SHM = mPhotosOnPC + @"-shm";
                mPhotosOnPC_WAL = mPhotosOnPC + @"-wal";
                // Download Photos.sqlite from iPhone
                if (mDevice.DownFromPhoneByAFC(mPhotosOnPhone, mPhotosOnPC))
                {
                    // Reload OK!
                    mLoadDBSucceed = true;
                    // Download Photos.sqlite-shm from iPhone
                    mDevice.DownFromPhoneByAFC(mPhotosOnPhone_SHM, mPhotosOnPC_SHM);
                    // Download Photos.sqlite-wal from iPhone
                    mDevice.DownFromPhoneByAFC(mPhotosOnPhone_WAL, mPhotosOnPC_WAL);
                    // Opening is done only after all three files are in place, so SQLite sees the
                    // write-ahead log together with the main file.
                    mConn = SQLite3Class.CreateConnectionFromFile(mPhotosOnPC);
                    if (mConn == null)
                    {
                        // This path returns false while mLoadDBSucceed stays true, since the
                        // download itself worked.
                        return false;
                    }
                    // Check Database
                    CheckDB();
                    // Check library UUID
                    LoadLibraryUUID();
                    // Load All Thumbnails
                    _LoadThumbnails();
                    // Load All Photo Items
                    LoadItems();
                    // Load All Albums
                    LoadAlbums();
                    // Load All IDs
                    LoadIDs();
                    // Check Error Items
                    CheckError();
                    return blResult;
                }
                // Reload FAILED!
                mLoadDBSucceed = false;
                return false;
            }
            catch
            {
                blResult = false;
            }
            return blResult;
        }

        /// <summary>
        /// Check broken items
        /// </summary>
        protected void CheckError()
        {
            // Rebuilds both repair lists from scratch on each call.
            try
            {
                // Clear old data
                mRepairFolders.Clear();
                mRepairItems.Clear();

                // Find All Broken Items
                foreach (PhotoItem item in mPhotoItems)
                {
                    // A PhotoData item with a zero UUID is broken only if its file still exists on
                    // the device; each candidate costs one AFC call.
                    if (item.AssetType == pAssetType.PhotoData && item.UUID == 0 && mDevice.ExistsByAFC(item.FilePathOnPhone))
                    {
                        mRepairItems.Add(item);
                    }
                }
                // Find All Broken Folders
                foreach (PhotoItem item in mRepairItems)
                {
                    // For each broken item, only the first non-master album holding it is
                    // recorded, because of the break below.
                    foreach (AlbumItem folder in mAlbumList)
                    {
                        if (!folder.IsMaster && folder.Assets.Contains(item.ID))
                        {
                            // Avoid same items
                            if (!mRepairFolders.Contains(folder))
                            {
                                mRepairFolders.Add(folder);
                            }
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Remove the folder
        /// </summary>
        /// <param name="pFolder"></param>
        public void RemoveFolder(AlbumItem pFolder)
        {
            // An album added in this session was never written, so it is simply dropped; an
            // existing one is marked Del so Save and Sync remove it. Its assets are not touched.
            if (pFolder.Operation == pChangeType.Add)
            {
                if (mAlbumList.Contains(pFolder))
                {
                    mAlbumList.Remove(pFolder);
                }
            }
            else
            {
                pFolder.Operation = pChangeType.Del;
            }
        }

        /// <summary>
        /// Remove the photo
        /// </summary>
        /// <param name="item"></param>
        public void RemovePhoto(PhotoItem item)
        {
            // Same rule as RemoveFolder: a photo added in this session is dropped, an existing one
            // is marked Del.
            if (item.Operation == pChangeType.Add)
            {
                if (mPhotoItems.Contains(item))
                {
                    mPhotoItems.Remove(item);
                }
            }
            else
            {
                item.Operation = pChangeType.Del;
            }
            // Every album holding the photo loses its ID; List.Remove drops only the first
            // occurrence in each album.
            foreach (AlbumItem album in mAlbumList)
            {
                if (album.Assets.Contains(item.ID))
                {
                    album.Assets.Remove(item.ID);
                    // Untouched albums become Mod so Save rewrites their asset links; albums
                    // already marked Add or Del keep that state.
                    if (album.Operation == pChangeType.None)
                    {
                        album.Operation = pChangeType.Mod;
                    }
                }
            }
        }

        /// <summary>
        /// Reopen DB connection
        /// </summary>
        protected void ReOpen()
        {
            // Restores the connection that Save closed through Dispose before uploading.
            try
            {
                if (mConn != null && mConn.State != ConnectionState.Open)
                {
                    mConn.Open();
                }
                // Pumps pending window messages so the interface can update after the long upload
                // in Save.
                Application.DoEvents();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        public virtual bool Save()
        {
            // Builds two SQL scripts from the pending flags, runs the delete script first, then
            // uploads the database files and reopens the connection. It returns false when any
            // step throws.
            bool blResult = false;
            try
            {
                StringBuilder sBuilder = new StringBuilder();
                StringBuilder sBuilderDel = new StringBuilder();
                List<SQLiteParameter> listParas = new List<SQLiteParameter>();
                // SQL - Items ADD/DEL
                foreach (PhotoItem item in mPhotoItems)
                {
                    // Item statements enter the scripts before album statements.
                    SQLAsset(item, sBuilder, sBuilderDel, listParas);
                }
                // SQL - Folders ADD/MOD
                foreach (AlbumItem folder in mAlbumList)
                {
                    // The master album is never written here; its contents are only sent through
                    // Sync's plist.
                    if (!folder.IsMaster)
                    {
                        SQLAlbum(folder, sBuilder, sBuilderDel, listParas);
                    }
                }
                // SQL - Update the PK
                SQLPrimaryKey(sBuilder);
                SQLiteTransaction pTrans = null;
                string strError = string.Empty;
                string sql = string.Empty;
                // Deletes run first and in their own transaction, so the link rows SQLAlbum clears
                // are gone before the insert script writes them again.
                sql = sBuilderDel.ToString();
                if (sql.Length > 0)
                {
                    pTrans = mConn.BeginTransaction();
                    SQLite3Class.ExecuteNoneQuery(sql, mConn, null, pTrans, ref strError);
                    pTrans.Commit();
                }
                sql = sBuilder.ToString();
                if (sql.Length > 0)
                {
                    // The binary and text parameters collected above are bound only to the
                    // insert/update script.
                    pTrans = mConn.BeginTransaction();
                    SQLite3Class.ExecuteNoneQuery(sql, mConn, listParas.ToArray(), pTrans, ref strError);
                    pTrans.Commit();
                }
                // Upload and close photo thumnails
                mThumbnails.Save();
                // Closing the connection lets SQLite finish with its -wal and -shm files before
                // upload; with the default settings, the last connection to close folds the log
                // into the main file and removes it.
                Dispose();
                // Upload database
                mDevice.CopyToPhoneByAFC(mPhotosOnPC, mPhotosOnPhone);
                // A companion that no longer exists locally is deleted on the device, so the new
                // main file is not paired with an old -shm or -wal.
                if (File.Exists(mPhotosOnPC_SHM))
                {
                    mDevice.CopyToPhoneByAFC(mPhotosOnPC_SHM, mPhotosOnPhone_SHM);
                }
                else
                {
                    mDevice.DeleteFileByAFC(mPhotosOnPhone_SHM);
                }
                if (File.Exists(mPhotosOnPC_WAL))
                {
                    mDevice.CopyToPhoneByAFC(mPhotosOnPC_WAL, mPhotosOnPhone_WAL);
                }
                else
                {
                    mDevice.DeleteFileByAFC(mPhotosOnPhone_WAL);
                }
                // Reopen DB connection
                ReOpen();
                blResult = true;
            }
            catch
            {
            }
            return blResult;
        }

        /// <summary>
        /// Convert [PC-Time] to [Phone-Time]
        /// </summary>
        /// <param name="pcTime"></param>
        /// <returns></returns>
        public long ConvertToPhoneTime(DateTime pcTime)
        {
            // Counts from 2001-01-01 shifted by the device time zone offset; with offset 0,
            // 2001-01-02 00:00 gives 86400.
            return ConvertToPhoneTime(pcTime, Convert.ToDateTime("2001-01-01").AddSeconds(mDevice.TimeZoneOffsetFromUTC));
        }

        /// <summary>
        /// Convert [PC-Time] to [Phone-Time]
        /// </summary>
        /// <param name="pcTime"></param>
        /// <param name="fromTime"></param>
        /// <returns></returns>
        public long ConvertToPhoneTime(DateTime pcTime, DateTime fromTime)
        {
            // The cast truncates fractional seconds toward zero, so 1.9 seconds becomes 1.
            return (long)(pcTime - fromTime).TotalSeconds;
        }

        /// <summary>
        /// Convert [Phone-Time] to [PC-Time]
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public DateTime ConvertToPcTime(long value)
        {
            // Inverse of ConvertToPhoneTime, using the same shifted 2001-01-01 origin.
            return ConvertToPcTime(value, Convert.ToDateTime("2001-01-01").AddSeconds(mDevice.TimeZoneOffsetFromUTC));
        }

        /// <summary>
        /// Convert [Phone-Time] to [PC-Time]
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fromTime"></param>
        /// <returns></returns>
        public DateTime ConvertToPcTime(long value, DateTime fromTime)
        {
            try
            {
                // AddSeconds throws when the result would fall outside the DateTime range, and
                // such values are replaced with the current time.
                return fromTime.AddSeconds(value);
            }
            catch
            {
                return DateTime.Now;
            }
        }

        /// <summary>
        /// SQL DML for album
        /// </summary>
        /// <param name="pFolder"></param>
        /// <param name="sBuilder"></param>
        /// <param name="sBuilderDel"></param>
        /// <param name="listParas"></param>
        protected virtual void SQLAlbum(AlbumItem pFolder, StringBuilder sBuilder, StringBuilder sBuilderDel, List<SQLiteParameter> listParas)
        {
            // Counts videos among the album's assets by looking each ID up in mPhotoItems; IDs
            // with no matching item are counted nowhere.
            int vidoCount = 0;
            int photoCount = 0;
            // Get videos count
            foreach (int assetID in pFolder.Assets)
            {
                foreach (PhotoItem item in mPhotoItems)
                {
                    if (item.ID == assetID)
                    {
                        if (item.Type == pItemType.MOV || item.Type == pItemType.MP4 || item.Type == pItemType.M4V)
                        {
                            vidoCount++;
                        }
                        else
                        {
                            photoCount++;
                        }
                        break;
                    }
                }
            }
            int slotSorting = 0;
            switch (pFolder.Operation)
            {
                case pChangeType.Add:
                    {
                        // Album
                        string strPram = string.Format("ParamAlbum{0}", pFolder.ID);
                        // Z_REFENDASSETS holds the last asset ID of the album; an empty album
                        // writes NULL there instead.
                        if (pFolder.Assets.Count > 0)
                        {
                            string column =
@"
INSERT INTO 'GenericAlbum'
(Z_PK,Z_ENT,Z_OPT,ZVISIBILITYSTATE,ZCOUNTCONTAINEDASSETS,ZCOUNTCONTAINEDVIDEOASSETS,ZKIND,Z_REFENDASSETS,ZTITLE,ZUUID)
VALUES({0},{1},{2},{3},{4},{5},{6},{7},'{8}',@{9});
";
                            sBuilder.AppendLine(string.Format(column, pFolder.ID,
                                Z_ENT_ALBUM, 1, 0, pFolder.Assets.Count, vidoCount, (int)pFolder.Kind,
                                pFolder.Assets[pFolder.Assets.Count - 1],
                                SqlClass.ReplaceSqlStr(pFolder.Title), strPram));
                        }
                        else
                        {
                            string column =
@"
INSERT INTO 'GenericAlbum'
(Z_PK,Z_ENT,Z_OPT,ZVISIBILITYSTATE,ZCOUNTCONTAINEDASSETS,ZCOUNTCONTAINEDVIDEOASSETS,ZKIND,Z_REFENDASSETS,ZTITLE,ZUUID)
VALUES({0},{1},{2},{3},{4},{5},{6},NULL,'{7}',@{8});
";
                            sBuilder.AppendLine(string.Format(column, pFolder.ID,
                                Z_ENT_ALBUM, 1, 0, pFolder.Assets.Count, vidoCount, (int)pFolder.Kind,
                                SqlClass.ReplaceSqlStr(pFolder.Title), strPram));
                        }
                        // Album Sorting
                        mMaxFOK_X_Albums += 1024;
                        // The column names embed mMax_X_AlbumLists; with 3 they become Z_3ALBUM
                        // and Z_Nk3ALBUM.
                        sBuilder.AppendLine(string.Format(
@"
INSERT INTO '_X_Albums'
(Z_PK,Z_{0}ALBUM,Z_Nk{0}ALBUM)
VALUES({1},1,{2});
"
, mMax_X_AlbumLists, pFolder.ID, mMaxFOK_X_Albums));
                        // Album ZUUID
                        SQLiteParameter p1 = new SQLiteParameter();
                        p1.DbType = DbType.Binary;
                        p1.ParameterName = strPram;
                        p1.Value = pFolder.ZUUID;
                        listParas.Add(p1);

                        // Explicit fixed for albums correct
                        sBuilderDel.AppendLine(string.Format("DELETE FROM _X_Albums_X_Assets WHERE Z_1ALBUM={0};", pFolder.ID));
                        // Slots grow by 1024 per asset, so the first asset gets 2048 and the
                        // second 3072, keeping the order of pFolder.Assets.
                        slotSorting = 1024;
                        foreach (int assetID in pFolder.Assets)
                        {
                            slotSorting += 1024;
                            sBuilder.AppendLine(string.Format(
                                @"
INSERT INTO '_X_Albums_X_Assets'
(Z_1ALBUM,Z_12ASSETS,Z_FOK_ASSETS)
VALUES({0},{1},{2});
"
                                , pFolder.ID, assetID, slotSorting));
                        }
                        break;
                    }
                case pChangeType.Mod:
                    {
                        // The reference asset is the last ID, or the first for the ascending
                        // camera album, and stays 0 when the album is empty.
                        int assetID = 0;
                        if (pFolder.Assets.Count > 0)
                        {
                            if (pFolder.Kind != pAlbumKind.CameraAsc)
                            {
                                assetID = pFolder.Assets[pFolder.Assets.Count - 1];
                            }
                            else
                            {
                                assetID = pFolder.Assets[0];
                            }
                        }
                        // Z_{4}ASSETS is filled from Z_ENT_ASSET, so by default the column is
                        // Z_12ASSETS, set to the same reference asset as Z_REFENDASSETS.
                        string column =
@"
UPDATE 'GenericAlbum'
SET ZOPT={0},ZCOUNTCONTAINEDASSETS={1},ZCOUNTCONTAINEDVIDEOASSETS={2},Z_REFENDASSETS={3},Z_{4}ASSETS={3},ZTITLE='{5}'
WHERE Z_PK={6};
";
                        // The version counter is raised in memory before it is written, so
                        // repeated saves keep increasing it.
                        pFolder.OPT += 1;
                        sBuilder.AppendLine(string.Format(column, pFolder.OPT, pFolder.Assets.Count, vidoCount, assetID, Z_ENT_ASSET, SqlClass.ReplaceSqlStr(pFolder.Title), pFolder.ID));

                        // Explicit fixed for albums correct
                        sBuilderDel.AppendLine(string.Format("DELETE FROM _X_Albums_X_Assets WHERE Z_1ALBUM={0};", pFolder.ID));
                        slotSorting = 1024;
                        foreach (int photoID in pFolder.Assets)
                        {
                            slotSorting += 1024;
                            sBuilder.AppendLine(string.Format(
                                @"
INSERT INTO '_X_Albums_X_Assets'
(Z_1ALBUM,Z_12ASSETS,Z_FOK_ASSETS)
VALUES({0},{1},{2});
"
                                , pFolder.ID, photoID, slotSorting));
                        }
                        break;
                    }
                case pChangeType.Del:
                    {
                        // All three deletes go into the delete script, so they run before any
                        // insert in the same Save.
                        sBuilderDel.AppendLine(string.Format("DELETE FROM _X_Albums WHERE Z_1ALBUM={0};", pFolder.ID));
                        sBuilderDel.AppendLine(string.Format("DELETE FROM GenericAlbum WHERE Z_PK={0};", pFolder.ID));
                        sBuilderDel.AppendLine(string.Format("DELETE FROM _X_Albums_X_Assets WHERE Z_1ALBUM={0};", pFolder.ID));
                        break;
                    }
            }
        }

        /// <summary>
        /// SQL DML for photo item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="sBuilder"></param>
        /// <param name="sBuilderDel"></param>
        /// <param name="listParas"></param>
        protected virtual void SQLAsset(PhotoItem item, StringBuilder sBuilder, StringBuilder sBuilderDel, List<SQLiteParameter> listParas)
        {
            // Only Add and Del produce SQL; items in any other state add nothing to either script.
            switch (item.Operation)
            {
                case pChangeType.Add:
                    {
                        // Asset
                        string strPram = string.Format("ParamAsset{0}", item.ID);
                        string sql = string.Empty;
                        int isVideo = 0;
                        // Values line up with the column list by position: isVideo fills
                        // ZVIDEODEINTERLACESTATE, ZUNIFORMTYPEIDENTIFIER gets the literal 1, and
                        // the type string from GetItemTypeString fills ZUTICONFORMATIONIDENTIFIER.
                        if (item.Type == pItemType.MOV || item.Type == pItemType.M4V || item.Type == pItemType.MP4)
                        {
                            isVideo = 1;
                        }
                        // The place where it was taken, when the picture holds one (no place: NULL).
                        string strMIALocation = string.Format("ParamMIALocation{0}", item.ID);
                        sql =
@"
INSERT INTO 'GenericAsset'
(
Z_PK,Z_ENT,Z_OPT,ZAUDIOTYPE,ZDEPTHSTATE,ZDISCRETIONARY,ZDURATION,ZFLAGS,ZHEIGHT,ZIMPORTEDBY,ZIMPORTSESSIONID,
ZKIND,ZMEDIAGROUPUUID,ZORIENTATION,ZRATING,ZTHUMBNAILGROUP,ZTRASHEDSTATE,ZUNIFORMTYPEIDENTIFIER,ZVIDEODEINTERLACESTATE,
ZVIDEOFRAMERATE,ZVIDEOTYPE,ZVISIBILITYSTATE,ZWIDTH,ZADDITIONALATTRIBUTES,
ZADDEDDATE,ZMODIFICATIONDATE,ZLASTSHAREDDATE,
ZDIRECTORY,ZFILENAME,ZTITLE,ZORIGINALFILENAME,ZPREFERREDASSETVARIANT,
ZUTICONFORMATIONIDENTIFIER,ZMEDIALOCATIONDATA,ZUUID
)
VALUES(
{0},{1},{2},0,0,0,0,0,{3},1,0,
0,NULL,{4},-1,0,0,1,{5},
0,0,0,{6},{7},
{8},{9},{10},
'{11}','{12}',NULL,NULL,0,
'{13}',@{14},@{15}
);
";
                        // ZLASTSHAREDDATE is stamped with the current time; the directory is
                        // written with its leading slashes trimmed.
                        sBuilder.AppendLine(string.Format(sql, item.ID,
                            Z_ENT_ASSET, 1, item.Height, item.Orientation, isVideo, item.Width, item.AddtionID,
                            ConvertToPhoneTime(item.CreateDate), ConvertToPhoneTime(item.ModifyDate), ConvertToPhoneTime(DateTime.Now),
                            SqlClass.ReplaceSqlStr(mDevice.GetDirectoryName(item.FilePathOnPhone).TrimStart('/')), SqlClass.ReplaceSqlStr(mDevice.GetFileName(item.FilePathOnPhone)),
                            GetItemTypeString(item.Type), strMIALocation, strPram));

                        SQLiteParameter p2 = new SQLiteParameter();
                        p2.DbType = DbType.Binary;
                        p2.ParameterName = strMIALocation;
                        // ToLocationData supplies the bytes when either coordinate is non-zero;
                        // DBNull makes the column NULL otherwise.
                        p2.Value = ((item.Latitude != 0) || (item.Longitude != 0)) ? (object)item.ToLocationData() : DBNull.Value;
                        listParas.Add(p2);
                        SQLiteParameter p1 = new SQLiteParameter();
                        p1.DbType = DbType.Binary;
                        p1.ParameterName = strPram;
                        p1.Value = item.ZUUID;
                        listParas.Add(p1);

                        // Additional attributes
                        string ssql =
@"
INSERT INTO 'AdditionalAssetAttributes'
(Z_PK,Z_ENT,Z_OPT,ZMASTERFINGERPRINTSTYLE,ZTRASHEDSTATE,ZALTERNATESTORETOC,
ZAVALANCHEHASHONLY,ZHIGHFRAMERATESTORETYPE,ZORIGINATINGASSETSTATE,ZBASEMASTERFINGERPRINT,ZCPLDERIVATIVEOPTIONS,
ZCANCELBEHAVIOR,ZDESTROYFLAGS,ZAVALANCHEPICKTYPE,ZINTERNALPLAYBACKVARIATION,ZSTYLETYPE,
ZAVALANCHEKIND,ZINTERNALRESOURCEGENERATIONSTATE,ZSUGGESTEDASSETDELETIONTYPE,ZMASTERFINGERPRINTVERSION,
ZCURRENTDERIVATIVEOPTIONS,
ZFOLLOWUPVARIATION,ZVIDEOCPDURATIONVALUE,ZVIDEOFRAMERATEVALUE,ZCPLMASTERFINGERPRINTVERSIONKEY,ZEXIFTIMESTAMPSTRING,
ZLASTINSERTEDSTYLEUUID,ZROLLINGATTRIBUTION,ZBURSTUUID,ZCPLMASTERFINGERPRINTKEY,ZCYAN,
ZMASTERFINGERPRINTVERSION,ZFLAGS,ZHEIGHT,ZMASTERDATALENGTH,ZMASTERHEIGHT,ZMASTERWIDTH,ZORIENTATION,ZWIDTH,ZASSET,
ZEDITINGSTYLE,ZORIGINALASSETONDISKDATELENGTH,ZORIGINALDURATION,ZFILENAME,ZORIGINALDIRECTORY
)
VALUES(
{0},{1},{2},0,0,0,
0,-1,2,-1,-1,
-1,0,-1,-1,-1,
-1,-1,-1,0,
-1,
1,0,-1,NULL,NULL,
NULL,NULL,NULL,NULL,NULL,
0,131,1080,0,0,0,6,1920,{3},
-1,0,0.0,@{4},@{5}
);
";
                        // The attribute row is keyed by AddtionID and points back to the asset
                        // through ZASSET; file name and directory are bound as parameters instead
                        // of being formatted into the text.
                        string strFileName = string.Format("ParamFileName{0}", item.ID), strDirectory = string.Format("ParamDirectory{0}", item.ID);
                        sBuilder.AppendLine(string.Format(ssql, item.AddtionID,
                            Z_ENT_ADDITIONALASSETATTRIBUTES, 1, item.ID, strFileName, strDirectory));
                        listParas.Add(new SQLiteParameter(strFileName, mDevice.GetFileName(item.FilePathOnPhone)));
                        listParas.Add(new SQLiteParameter(strDirectory, mDevice.GetDirectoryName(item.FilePathOnPhone).TrimStart('/')));
                        break;
                    }
                case pChangeType.Del:
                    {
                        // Both rows of the item are removed; its album links are handled by
                        // RemovePhoto, which marks the affected albums Mod.
                        sBuilderDel.AppendLine(string.Format("DELETE FROM 'GenericAsset' WHERE Z_PK={0};", item.ID));
                        sBuilderDel.AppendLine(string.Format("DELETE FROM 'AdditionalAssetAttributes' WHERE Z_PK={0};", item.AddtionID));
                        break;
                    }
            }
        }

        /// <summary>
        /// SQL DML for primary key
        /// </summary>
        /// <param name="sBuilder"></param>
        protected void SQLPrimaryKey(StringBuilder sBuilder)
        {
            // Writes the in-memory maximum keys into Z_PRIMARYKEY by entity name, so the enum
            // names must match the stored ZNAME values.
            string sql =
@"
UPDATE 'Z_PRIMARYKEY' SET Z_MAX={0}, ZNAME='{1}' WHERE ZNAME='{1}';
";
            sBuilder.AppendLine(string.Format(sql, mMaxAddtionID, pNameENT.AdditionalAssetAttributes.ToString()));
            sBuilder.AppendLine(string.Format(sql, mMaxGenericAlbumID, pNameENT.GenericAlbum.ToString()));
            sBuilder.AppendLine(string.Format(sql, mMaxGenericAssetID, pNameENT.GenericAsset.ToString()));
        }

        /// <summary>
        /// Check for library UUID
        /// </summary>
        protected void LoadLibraryUUID()
        {
            // Reads libraryUUID from a plist on the device; when the file or the key is missing,
            // it creates a new UUID and writes a fresh plist back.
            try
            {
                string strPathOnPhone = @"/PhotoData/CoreDataUbiquitySupportMetadata.plist";
                string localTemp = Folder.GetTempFilePath();
                if (mDevice.ExistsByAFC(strPathOnPhone))
                {
                    mDevice.DownFromPhoneByAFC(strPathOnPhone, localTemp);
                    object plist = quameVik.Device.CoreFoundation.ManagedPropertyListFromXMLData(localTemp);
                    // If the parsed plist is not this dictionary type, the cast throws, the error
                    // is logged, and mLibraryUUID keeps its previous value.
                    Dictionary<object, object> dict = (Dictionary<object, object>)plist;
                    if (dict != null && dict.ContainsKey("libraryUUID"))
                    {
                        mLibraryUUID = dict["libraryUUID"].ToString();
                        return;
                    }
                }
                // Create UUID
                mLibraryUUID = CreateLibraryUUID();
                // Create plist
                Dictionary<object, object> newDict = new Dictionary<object, object>();
                newDict.Add("libraryUUID", mLibraryUUID);
                if (quameVik.Device.CoreFoundation.WritePlist(newDict, localTemp))
                {
                    mDevice.CheckFolderByAFC(@"/PhotoData/Metadata");
                    mDevice.CopyToPhoneByAFC(localTemp, strPathOnPhone);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "LoadLibraryUUID");
            }
        }

        /// <summary>
        /// Create an item in operation
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected object Create_Item(PhotoItem item)
        {
            // DateModified is in device seconds and doubles as PhotoID, so two items with the same
            // modification second get the same PhotoID.
            Dictionary<object, object> dictRoot = new Dictionary<object, object>();
            long dateModified = Common.ConvertToPhoneTime(item.ModifyDate, Convert.ToDateTime("2001-01-01").AddSeconds(mDevice.TimeZoneOffsetFromUTC));
            dictRoot.Add("AlbumComment", string.Empty);
            dictRoot.Add("DateModified", dateModified);
            dictRoot.Add("IsVideo", (item.Type == pItemType.M4V || item.Type == pItemType.MP4 || item.Type == pItemType.MOV));
            dictRoot.Add("Keywords", "Keyword");
            dictRoot.Add("Latitude", float.PositiveInfinity);
            dictRoot.Add("Longitude", float.PositiveInfinity);
            dictRoot.Add("PhotoID", dateModified);
            dictRoot.Add("Thumbnail GUID", item.UUIDString);
            // VersionName falls back to the local file name and then to the device file name, for
            // example "IMG_0021.JPG".
            string fileName = item.OriginalFileName;
            if (string.IsNullOrEmpty(fileName))
            {
                if (string.IsNullOrEmpty(item.FilePathOnPC))
                {
                    fileName = Path.GetFileName(item.FilePathOnPhone);
                }
                else
                {
                    fileName = Path.GetFileName(item.FilePathOnPC);
                }
            }
            dictRoot.Add("VersionName", fileName);
            return dictRoot;
        }

        /// <summary>
        /// Create an operation for folder
        /// </summary>
        /// <param name="folder"></param>
        /// <returns></returns>
        protected object Create_Folder(AlbumItem folder)
        {
            // The master album lists every PhotoData item; other albums follow their asset order.
            // Deleted items and items with a zero UUID are left out of both.
            List<object> list = new List<object>();
            if (folder.Kind == pAlbumKind.AlbumLib)
            {
                foreach (PhotoItem item in mPhotoItems)
                {
                    if (item.AssetType == pAssetType.PhotoData && item.Operation != pChangeType.Del && item.UUID > 0)
                    {
                        list.Add(item.UUIDString);
                    }
                }
            }
            else
            {
                foreach (int assetID in folder.Assets)
                {
                    foreach (PhotoItem item in mPhotoItems)
                    {
                        if (item.ID == assetID && item.Operation != pChangeType.Del && item.UUID > 0)
                        {
                            list.Add(item.UUIDString);
                            break;
                        }
                    }
                }
            }
            Dictionary<object, object> dictRoot = new Dictionary<object, object>();
            // The master is sent under a fixed name and a different GUIDOrder value than regular
            // albums.
            dictRoot.Add("AlbumName", (folder.IsMaster) ? "PhotoLibrary" : folder.Title);
            dictRoot.Add("PhotoKeys", list);
            dictRoot.Add("Keywords", "None");
            dictRoot.Add("GUIDOrder", (folder.IsMaster) ? 5 : 1);
            dictRoot.Add("Thumbnail GUID", folder.UUIDString);
            return dictRoot;
        }

        /// <summary>
        /// Create a operation array
        /// </summary>
        /// <returns></returns>
        protected object Create_Operations()
        {
            // Items come first, then albums; only AlbumPC and AlbumLib albums are included, and
            // anything marked Del is left out.
            List<object> list = new List<object>();
            foreach (PhotoItem item in mPhotoItems)
            {
                if (item.AssetType == pAssetType.PhotoData && item.Operation != pChangeType.Del)
                {
                    // Items without a UUID are skipped, because the plist refers to items only by
                    // their UUID string.
                    if (item.UUID == 0)
                    {
                        continue;
                    }
                    list.Add(Create_Item(item));
                }
            }
            foreach (AlbumItem folder in mAlbumList)
            {
                switch (folder.Kind)
                {
                    case pAlbumKind.AlbumPC:
                    case pAlbumKind.AlbumLib:
                        {
                            if (folder.Operation != pChangeType.Del)
                            {
                                list.Add(Create_Folder(folder));
                            }
                            break;
                        }
                }
            }
            return list;
        }

        /// <summary>
        /// Create a album UUID
        /// </summary>
        /// <returns></returns>
        protected byte[] CreateUUID()
        {
            // Incrementing first keeps each generated UUID above every one seen during loading or
            // created earlier in this session.
            mMaxUUID++;
            return CreateUUID(mMaxUUID);
        }

        /// <summary>
        /// Create ItemUUID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        protected byte[] CreateUUID(int id)
        {
            // The first 12 bytes stay zero and the last 4 hold the id big-endian; for example 103
            // is "00000067" and gives bytes 00 00 00 67 at positions 12 to 15.
            byte[] buff = new byte[16];
            string s1 = Convert.ToString(id, 16).PadLeft(8, '0');
            for (int i = 0; i < 4; ++i)
            {
                buff[12 + i] = Convert.ToByte(s1.Substring(i * 2, 2), 16);
            }
            return buff;
        }

        /// <summary>
        /// Create a UUID
        /// </summary>
        /// <returns></returns>
        protected byte[] CreateUUIDFromGuid()
        {
            // Random 16-byte value; AddPhoto uses it for camera-roll items instead of the
            // counter-based UUID.
            return Guid.NewGuid().ToByteArray();
        }

        /// <summary>
        /// Create LibraryUUID
        /// </summary>
        /// <returns></returns>
        protected string CreateLibraryUUID()
        {
            // Hyphenated, uppercase GUID text of 36 characters.
            return Guid.NewGuid().ToString("D").ToUpper();
        }

        /// <summary>
        /// 同步回调事件
        /// DataTransferEventArgs : EventArgs
        /// LocalPath, Speed, PercentComplete, AlreadySentSize, TotalLength, LastTransSize
        /// </summary>
        /// <param name="e"></param>
        protected void SyncCallBack(DataTransferEventArgs e)
        {
            // Ignored until Sync has created mSyncArgs; after that, each transfer chunk adds its
            // size to the running total before progress is reported.
            if (mSyncArgs == null)
            {
                return;
            }
            mSyncArgs.TransSize += e.LastTransSize;
            if (SyncProgress != null)
            {
                SyncProgress(this, mSyncArgs);
            }
        }

        /// <summary>
        /// Add a new album
        /// </summary>
        public AlbumItem AddFolder(string strTitle)
        {
            // The album gets the next GenericAlbum key and a counter-based UUID, but nothing is
            // written until Save or Sync.
            AlbumItem album = new AlbumItem(strTitle);
            album.Operation = pChangeType.Add;
            mMaxGenericAlbumID++;
            album.ID = mMaxGenericAlbumID;
            // The device version decides which album kind is used for new albums.
            if (mDevice.VersionNumber >= 600)
            {
                album.Kind = pAlbumKind.AlbumPC;
            }
            else
            {
                album.Kind = pAlbumKind.AlbumPhone;
            }
            album.ZUUID = CreateUUID();
            mAlbumList.Add(album);
            return album;
        }

        /// <summary>
        /// Add a new photo item
        /// </summary>
        /// <param name="imgFile"></param>
        /// <param name="pFolder"></param>
        /// <param name="thumbnailSize"></param>
        public PhotoItem AddPhoto(string imgFile, AlbumItem pFolder, Size thumbnailSize)
        {
            // The asset key and the attribute key advance together, one each per photo; on an
            // exception, the item built so far is still returned but is not added to mPhotoItems.
            PhotoItem item = null;
            try
            {
                item = new PhotoItem();
                item.Operation = pChangeType.Add;
                mMaxGenericAssetID++;
                mMaxAddtionID++;
                item.ID = mMaxGenericAssetID;
                item.AddtionID = mMaxAddtionID;
                item.FilePathOnPC = imgFile;
                FileInfo fileImage = new FileInfo(imgFile);
                // FileInfo.Length throws for a missing file, which ends the method through the
                // catch below.
                item.FileSize = fileImage.Length;
                item.CreateDate = DateTime.Now;
                item.ModifyDate = DateTime.Now;
                item.Type = GetItemTypeByExt(fileImage.Extension.ToLower());
                Image thumbnail = null;
                switch (item.Type)
                {
                    case pItemType.MOV:
                    case pItemType.M4V:
                    case pItemType.MP4:
                        {
                            // Videos get their thumbnail from a cover image extracted to a temp
                            // file; without one, a blank bitmap of the video size, or 75 by 75
                            // when the size is unknown, is used.
                            MediaMasterTask mm = new MediaMasterTask(mDevice.Identifier);
                            mm.InputFile = imgFile;
                            mm.OutputImage = Folder.GetTempFilePath();
                            item.ThumbPathOnPC = mm.OutputImage;
                            if (mm.CreateCover() && File.Exists(mm.OutputImage))
                            {
                                thumbnail = Common.ImageFromFile(mm.OutputImage);
                            }
                            else
                            {
                                if (mm.Info.Width == 0 || mm.Info.Height == 0)
                                {
                                    thumbnail = new Bitmap(75, 75);
                                }
                                else
                                {
                                    thumbnail = new Bitmap(mm.Info.Width, mm.Info.Height);
                                }
                            }
                            item.Duration = mm.Info.Duration;
                            item.Width = mm.Info.Width;
                            item.Height = mm.Info.Height;
                            break;
                        }
                    default:
                        {
                            // Still images are loaded whole to read their size, EXIF data and GPS
                            // coordinates.
                            thumbnail = Common.ImageFromFile(imgFile);
                            item.Width = thumbnail.Width;
                            item.Height = thumbnail.Height;
                            double[] gps = Common.GetImageGPS(thumbnail);
                            item.Latitude = gps[0];
                            item.Longitude = gps[1];
                            break;
                        }
                }
                // A target album files the photo under the album counters; with no album it
                // becomes a camera-roll item.
                if (pFolder != null)
                {
                    pFolder.Assets.Add(item.ID);
                    if (pFolder.Operation != pChangeType.Add)
                    {
                        pFolder.Operation = pChangeType.Mod;
                    }
                    // On devices below the version threshold, a photo in a regular album is also
                    // added to the master album, which is then marked Mod.
                    if (!pFolder.IsMaster && mDevice.VersionNumber < 830)
                    {
                        AlbumItem master = GetAlbum(pAlbumKind.AlbumLib);
                        master.Assets.Add(item.ID);
                        master.Operation = pChangeType.Mod;
                    }
                    mLastFileNumberPhoto++;
                    // Does create a new directory?
                    if (mLastFileNumberPhoto > (mLastDirectoryNumberPhoto % 100 + 1) * 1000)
                    {
                        mLastDirectoryNumberPhoto++;
                        mDevice.CheckFolder(string.Format(@"/DCIM/{0}APPLE", mLastDirectoryNumberPhoto), mDevice.MobileAfcHandle);
                    }
                    item.AssetType = pAssetType.PhotoData;
                    item.ZUUID = CreateUUID();
                    if (item.Type == pItemType.JPG || item.Type == pItemType.PNG || item.Type == pItemType.GIF)
                    {
                        // Still images of any type get a .JPG device name and a .jpg thumbnail
                        // name keyed by the item's UUID.
                        item.FilePathOnPhone = string.Format(@"/DCIM/{0}APPLE/IMG_{1}.{2}", mLastDirectoryNumberPhoto, mLastFileNumberPhoto.ToString().PadLeft(4, '0'), @"JPG");
                        item.FilePathOnThumbs = string.Format(@"/PhotoData/Thumbs/{0}.jpg", item.UUIDString);
                    }
                    else
                    {
                        // Videos use the enum name as extension, for example MOV.
                        item.FilePathOnPhone = string.Format(@"/DCIM/{0}APPLE/IMG_{1}.{2}", mLastDirectoryNumberPhoto, mLastFileNumberPhoto.ToString().PadLeft(4, '0'), item.Type.ToString());
                        item.FilePathOnThumbs = string.Format(@"/PhotoData/Thumbs/{0}.{1}", item.UUIDString, item.Type.ToString());
                    }
                    item.FilePathOnAirlock = mDevice.iPath.AirlockPhoto + @"/" + item.UUIDString;
                }
                else
                {
                    item.ZUUID = CreateUUIDFromGuid();
                    mLastFileNumberCamera++;
                    // Does create a new directory?
                    if (mLastFileNumberCamera > (mLastDirectoryNumberCamera % 100 + 1) * 1000)
                    {
                        mLastDirectoryNumberCamera++;
                        mDevice.CheckFolder(string.Format(@"/DCIM/{0}APPLE", mLastDirectoryNumberCamera), mDevice.MobileAfcHandle);
                    }
                    item.AssetType = pAssetType.DCIM;
                    item.FilePathOnPhone = string.Format(@"/DCIM/{0}APPLE/IMG_{1}.{2}", mLastDirectoryNumberCamera, mLastFileNumberCamera.ToString().PadLeft(4, '0'), item.Type.ToString());
                    // A camera-roll item joins both camera albums, which are marked Mod so their
                    // links are rewritten.
                    if (mCameraDesc != null)
                    {
                        mCameraDesc.Operation = pChangeType.Mod;
                        mCameraDesc.Assets.Add(item.ID);
                    }
                    if (mCameraAsc != null)
                    {
                        mCameraAsc.Operation = pChangeType.Mod;
                        mCameraAsc.Assets.Add(item.ID);
                    }
                }
                // Drops any old thumbnail mapping for the same device path, since that entry
                // belongs to a previous file.
                if (mDictThumbInfo.ContainsKey(item.FilePathOnPhone))
                {
                    mDictThumbInfo.Remove(item.FilePathOnPhone);
                }
                PropertyItem pItem = null;
                // EXIF orientation
                foreach (PropertyItem pi in thumbnail.PropertyItems)
                {
                    // EXIF tag 274 is Orientation; its first two bytes are read as the value.
                    if (pi.Id == 274)
                    {
                        pItem = pi;
                        break;
                    }
                }
                if (pItem != null)
                {
                    item.Orientation = BitConverter.ToInt16(pItem.Value, 0);
                }
                else
                {
                    // Without the tag, 1 is used.
                    item.Orientation = 1;
                }
                mPhotoItems.Add(item);
            }
            catch (Exception e)
            {
                Console.WriteLine("AddPhoto : " + e.Message);
            }
            return item;
        }

        /// <summary>
        /// Clear the operation cache
        /// </summary>
        public void Clear()
        {
            // Deleted objects are collected first and removed after the loops, because a List
            // cannot be changed while foreach enumerates it.
            try
            {
                List<AlbumItem> folders = new List<AlbumItem>();
                List<PhotoItem> items = new List<PhotoItem>();
                foreach (AlbumItem folder in mAlbumList)
                {
                    if (folder.Operation == pChangeType.Del)
                    {
                        folders.Add(folder);
                    }
                    // Every flag returns to None, so the next Save or Sync only sees changes made
                    // after this call.
                    folder.Operation = pChangeType.None;
                }
                foreach (PhotoItem item in mPhotoItems)
                {
                    if (item.Operation == pChangeType.Del)
                    {
                        items.Add(item);
                    }
                    item.Operation = pChangeType.None;
                }
                foreach (AlbumItem folder in folders)
                {
                    mAlbumList.Remove(folder);
                }
                foreach (PhotoItem item in items)
                {
                    mPhotoItems.Remove(item);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Save operation
        /// </summary>
        public string SavePlist()
        {
            // The path is returned even if CreatePlist fails; Sync checks that the file exists
            // before using it.
            Dictionary<object, object> dictRoot = new Dictionary<object, object>();
            dictRoot.Add("InternalDataServerVersion", "4.1");
            dictRoot.Add("libraryUUID", mLibraryUUID);
            dictRoot.Add("Operations", Create_Operations());
            // SyncDate is written as the fixed placeholder string, not as a date value.
            dictRoot.Add("SyncDate", @"^LastNotificationReceived");
            string localPath = Folder.GetTempFilePath();
            if (quameVik.Device.CoreFoundation.CreatePlist(dictRoot, localPath))
            {
            }
            return localPath;
        }

        /// <summary>
        /// Sync all data
        /// </summary>
        public bool Sync()
        {
            bool blResult = false;
            try
            {
                // Fired SyncStart event.
                if (SyncStart != null)
                {
                    SyncStart(this, EventArgs.Empty);
                }
                // Set when any item is added or deleted or any album carries a flag; otherwise
                // nothing is uploaded, the events still fire and false is returned.
                bool blSave = false;
                // Find All ADD items
                List<PhotoItem> addItems = new List<PhotoItem>();
                foreach (PhotoItem item in mPhotoItems)
                {
                    switch (item.Operation)
                    {
                        case pChangeType.Add:
                            {
                                addItems.Add(item);
                                blSave = true;
                                break;
                            }
                        case pChangeType.Del:
                            {
                                blSave = true;
                                break;
                            }
                    }
                }
                // Check Modified Albums
                foreach (AlbumItem folder in mAlbumList)
                {
                    if (folder.Operation != pChangeType.None)
                    {
                        blSave = true;
                        break;
                    }
                }
                // Update photosdb.plist
                if (blSave)
                {
                    string localPlist = SavePlist();
                    // A missing plist ends the sync at once, without SyncEnd being raised.
                    if (!File.Exists(localPlist))
                    {
                        mDevice.ATHostCheckFinish();
                        return blResult;
                    }
                    // Send Request
                    bool hasRetry = false;
                    bool blRequest = false;
                    // The sync request is tried at most twice before giving up.
                    while (true)
                    {
                        if (mDevice.ATHostSendSyncRequest(ATHostSyncType.Photo))
                        {
                            blRequest = true;
                            break;
                        }
                        if (hasRetry)
                        {
                            break;
                        }
                        hasRetry = true;
                    }
                    // Without an accepted request nothing is uploaded, the flags are kept and
                    // false is returned.
                    if (blRequest)
                    {
                        mDevice.CheckFolderByAFC(mDevice.iPath.PhotosSyncFolder);
                        mDevice.CheckFolderByAFC(mDevice.iPath.AirlockPhoto);
                        mDevice.CheckFolderByAFC(mDevice.iPath.PhotosThumbsFolder);
                        // metadata
                        IDeviceInfo devInfo = IPod.Instance(mDevice, false).DeviceInfo;
                        // Init Sync Args
                        mSyncArgs = new SyncPhotoEventArgs();
                        mSyncArgs.TotalSize = 0;
                        // jpgSize
                        int jpgSize = 0;
                        // movSize
                        int movSize = 0;
                        // Calculate image blockData
                        List<SupportedArtworkFormat> formats = devInfo.PhotoFormats;
                        foreach (SupportedArtworkFormat format in formats)
                        {
                            if (format.RealWidth > 0)
                            {
                                jpgSize += format.IThmbBlockSize;
                            }
                        }
                        jpgSize += formats.Count * 12 + 52;
                        // Calculate video blockData
                        if (devInfo.VideoFormats.Count > 0)
                        {
                            // When the device lists no video formats, the photo formats are used
                            // for videos too.
                            formats = devInfo.VideoFormats;
                        }
                        foreach (SupportedArtworkFormat format in formats)
                        {
                            if (format.RealWidth > 0)
                            {
                                movSize += format.IThmbBlockSize;
                            }
                        }
                        movSize += formats.Count * 12 + 52;
                        // Get The Total Size
                        foreach (PhotoItem item in addItems)
                        {
                            if (item.Type == pItemType.PNG || item.Type == pItemType.JPG || item.Type == pItemType.GIF)
                            {
                                mSyncArgs.TotalSize += new FileInfo(item.FilePathOnPC).Length + jpgSize;
                            }
                            else
                            {
                                mSyncArgs.TotalSize += new FileInfo(item.FilePathOnPC).Length + movSize;
                            }
                        }
                        // Get The Total Size
                        mSyncArgs.Total = addItems.Count;

                        // Upload Operations Data
                        if (mDevice.CopyToPhoneByAFC(localPlist, mDevice.iPath.PhotosSyncFolder + @"/photosdb.plist"))
                        {
                            // Send Finished
                            mDevice.ATHostSendSyncFinished((addItems.Count > 0), ATHostSyncType.Photo);
                            Utility.WaitSeconds(0.5);
                        }
                        if (addItems.Count > 0)
                        {
                            // Only assets the device asked for as PhotoData are processed, matched
                            // to added items by UUID string; requests with no matching item are
                            // skipped.
                            List<string> list = new List<string>();
                            // From Current iTunes Assets Request
                            foreach (KeyValuePair<string, string> kp in mDevice.ATHostMessage.DictAssetID)
                            {
                                if (kp.Value == @"PhotoData")
                                {
                                    list.Add(kp.Key);
                                }
                            }
                            foreach (string strUUID in list)
                            {
                                PhotoItem item = null;
                                foreach (PhotoItem tmp in addItems)
                                {
                                    if (tmp.UUIDString == strUUID)
                                    {
                                        item = tmp;
                                        break;
                                    }
                                }
                                if (item == null)
                                {
                                    continue;
                                }
                                mSyncArgs.Current = item;
                                mSyncArgs.Index += 1;
                                if (SyncProgress != null)
                                {
                                    SyncProgress(this, mSyncArgs);
                                }
                                {
                                    List<SupportedArtworkFormat> itemFormats = devInfo.PhotoFormats;
                                    bool blMov = (item.Type == pItemType.M4V || item.Type == pItemType.MOV || item.Type == pItemType.MP4);
                                    if (blMov && devInfo.VideoFormats.Count > 0)
                                    {
                                        itemFormats = devInfo.VideoFormats;
                                    }
                                    bool blConverted = false;
                                    // Thumbnails are built in the formats for the item's kind,
                                    // with progress reported through SyncCallBack; completion is
                                    // sent only when that succeeds.
                                    if (ArtworkHelper.CreateImageMthmb(item, itemFormats, mDevice, new DataTransferEventHandler(SyncCallBack)))
                                    {
                                        blConverted = true;
                                    }
                                    // Send One Completion
                                    if (blConverted)
                                    {
                                        mDevice.ATHostSendAssetCompleted(item.UUIDString, AssetType.Photo, item.FilePathOnThumbs);
                                    }
                                }
                            }
                        }
                        // Reset
                        Clear();
                        // Task Completed
                        blResult = true;
                    }
                }
                // Fired SyncEnd event.
                if (SyncEnd != null)
                {
                    SyncEnd(this, EventArgs.Empty);
                }
            }
            catch
            {
            }
            // Runs after every path that reaches the end of the method, including after an
            // exception.
            mDevice.ATHostCheckFinish();
            return blResult;
        }
        #endregion
    }
}
