using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Data.SqlClient;
using System.Data;

using MonoMac.AppKit;
using quameVik;
using quameVik.Device;
using quameVik.CoreFoundation;


using Mono.Data.Sqlite;

namespace SharePodLib.Parsers.Artwork {
    /// <summary>
    /// Photo database on an iOS device.
    /// </summary>
    public class SqlitePhotoDB_4X : IDisposable, ISqlitePhotoDB
    {
        #region Private Fields

        private EventHandler _syncStart;
        private EventHandler _syncEnd;
        private EventHandler<SyncPhotoEventArgs> _syncProgress;

        private SqliteConnection conn = null;

        private string _backupFolder = null;

        iPhoneDevice _device = null;
        Dictionary<string, int> _specialMap = new Dictionary<string, int>();

        FileStream fsImageFile = null;
        SupportedArtworkFormat _thumbSupported = null;

        /// <summary>
        /// store sqlite file of the photo database
        /// </summary>
        string _sqliteFile=string.Empty;
        string _backupsqlitelFile = string.Empty;
        string _imageFile = string.Empty;  
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public SqlitePhotoDB_4X(iPhoneDevice device)
        {
            _specialMap = new Dictionary<string, int>();
            _sqliteFile = _imageFile = string.Empty;
            

            _device = device;

            int formatId = 0;

            // The format id and the journal file are chosen together; changing one without the
            // other makes the thumbnail format disagree with the image file that is read.
            if (isLowMemoryDevice ()) {
                formatId = 3111;
                _imageFile = Constants.FILE_SQLITE_IMAGE_JOURNAL;
            }else {
                formatId = 3011;
                _imageFile = Constants.FILE_SQLITE_IMAGE_JOURNAL_LF;
            }

            // The backup folder is per device identifier, so two connected devices never overwrite
            // each other's copies.
            _backupFolder = quameVik.CoreFoundation.Folder.TempFolder + _device.Identifier + @"\Database";
            _sqliteFile = Constants.FILE_SQLITE_IMAGE;
            // Both device paths get the leading "/" together. Path.GetFileName later drops the
            // directory part, so the local backup file names are the same either way.
            if (_device.Jailbreaked) {
                _sqliteFile = "/" + _sqliteFile;
                _imageFile = "/" + _imageFile;
            }

            // 支持图片的转换格式
            // 这个格式是写死的
            _thumbSupported = new SupportedArtworkFormat ((UInt32)formatId);

            // 检查目录是否存在
            // 创建备份目录
            quameVik.CoreFoundation.Folder.CheckFolder(_backupFolder);
        }

        #endregion

        #region Public APIs

        /// <summary>
        /// Synchronization start event handler.
        /// </summary>
        public event EventHandler SyncStart
        {
            // Lock-free add: if another thread changed _syncStart between the read and the
            // CompareExchange, the loop retries with the newer list, so no handler is lost without
            // taking a lock.
            add { EventHandler eventHandler = _syncStart; EventHandler tmp; do { tmp = eventHandler; eventHandler = System.Threading.Interlocked.CompareExchange(ref _syncStart, Delegate.Combine(tmp, value) as EventHandler, eventHandler); } while (eventHandler != tmp); }
            // Same retry loop as add, but with Delegate.Remove; removing a handler that is not in
            // the list leaves the field unchanged.
            remove { EventHandler eventHandler = _syncStart; EventHandler tmp; do { tmp = eventHandler; eventHandler = System.Threading.Interlocked.CompareExchange(ref _syncStart, Delegate.Remove(tmp, value) as EventHandler, eventHandler); } while (eventHandler != tmp); }
        }

        /// <summary>
        /// Synchronization end event handler.
        /// </summary>
        public event EventHandler SyncEnd
        {
            add { EventHandler eventHandler = _syncEnd; EventHandler tmp; do { tmp = eventHandler; eventHandler = System.Threading.Interlocked.CompareExchange(ref _syncEnd, Delegate.Combine(tmp, value) as EventHandler, eventHandler); } while (eventHandler != tmp); }
            remove { EventHandler eventHandler = _syncEnd; EventHandler tmp; do { tmp = eventHandler; eventHandler = System.Threading.Interlocked.CompareExchange(ref _syncEnd, Delegate.Remove(tmp, value) as EventHandler, eventHandler); } while (eventHandler != tmp); }
        }

        /// <summary>
        /// Syncing progress handler.
        /// </summary>
        public event EventHandler<SyncPhotoEventArgs> SyncProgress
        {
            add { EventHandler<SyncPhotoEventArgs> eventHandler = _syncProgress; EventHandler<SyncPhotoEventArgs> tmp; do { tmp = eventHandler; eventHandler = System.Threading.Interlocked.CompareExchange(ref _syncProgress, Delegate.Combine(tmp, value) as EventHandler<SyncPhotoEventArgs>, eventHandler); } while (eventHandler != tmp); }
            remove { EventHandler<SyncPhotoEventArgs> eventHandler = _syncProgress; EventHandler<SyncPhotoEventArgs> tmp; do { tmp = eventHandler; eventHandler = System.Threading.Interlocked.CompareExchange(ref _syncProgress, Delegate.Remove(tmp, value) as EventHandler<SyncPhotoEventArgs>, eventHandler); } while (eventHandler != tmp); }
        }

        /// <summary>
        /// Create a new album on device.
        /// </summary>
        /// <param name="strTitle">the new album's name.</param>
        /// <returns>a new album object.</returns>
        public AlbumItem AddFolder(string strTitle)
        {
            return null;
        }

        public NSImage GetThumbnailOfNSImage (string strPathOnPhone) {
            return null;
        }

        /// <summary>
        /// Add new photo to iPhone device.
        /// </summary>
        /// <param name="imgFile">which image file to be added.</param>
        /// <param name="pFolder">which album to hold the photo.</param>
        /// <param name="thumbnailSize">the thumbnail's size.</param>
        /// <returns>an PhotoItem object.</returns>
        public PhotoItem AddPhoto(string imgFile, AlbumItem pFolder, Size thumbnailSize)
        {
            return null;
        }


        /// <summary>
        /// 检查是低内存设备
        /// </summary>
        /// <returns></returns>
        private bool isLowMemoryDevice () {
            bool bRes = false;

            string sProductType = _device.ProductType.ToLower ();
            // The prefixes keep their trailing comma, so "iPhone10,3" (lowered to "iphone10,3")
            // does not match "iphone1,". ToLower makes the check ignore the case of ProductType.
            if (sProductType.StartsWith ("iphone1,") ||
                sProductType.StartsWith ("iphone2,") ||
                sProductType.StartsWith ("ipod1,") ||
                sProductType.StartsWith ("ipod2,")
                ) {

                bRes = true;
            }

            return bRes;
        }

        /// <summary>
        /// Clean up objects.
        /// </summary>
        public void Dispose()
		{
			try
			{                
				// The connection is closed only while Open; the stream is closed whenever it is
				// set. Fields are not nulled, so Dispose can run again, as Reload does on every
				// call.
				if (conn!=null && conn.State==ConnectionState.Open) {
                    conn.Close();
                    System.Windows.Forms.Application.DoEvents();
				}
                if (fsImageFile != null) {
                    fsImageFile.Close();
                    System.Windows.Forms.Application.DoEvents();
                }
            }catch{
			}
			return;
		}

        /// <summary>
        /// Get all photo items in an album.
        /// </summary>
        /// <param name="album">which album to be retrieved.</param>
        /// <returns>all photo items inside an album.</returns>
        public List<PhotoItem> GetItems(AlbumItem album)
        {
            return null;
        }


        /// <summary>
        /// Builds _specialMap from the copied database; conn must already be open. Returns false if
        /// the query yields no table or any row throws.
        /// </summary>
        bool LoadItemsMap()
        {
            bool bRes = false;

            try {
                string sqlCmd = "SELECT al.media_type,al.location,al.location_kind_id,il.relative_path FROM album al LEFT JOIN item i ON al.album_pid=i.album_pid LEFT JOIN image_library il ON i.image_library_key=il.key";
                DataTable dt = SqlClass.ExecuteSQL(sqlCmd, conn);
                if (dt == null) {
                    return false;
                }

                // The map is cleared only after the query succeeds, so a failed query leaves the
                // previous map in place.
                _specialMap.Clear();
                if (dt.Rows.Count > 0) {
                    foreach (DataRow dr in dt.Rows) {
                        string mediaType = Common.GetValue<string>(dr["media_type"], string.Empty);
                        string locationKindId = Common.GetValue<string>(dr["location_kind_id"], string.Empty);
                        int locationKind = Common.GetValue<int>(dr["location"], 0);
                        // Key is "media_type,location_kind_id" mapped to location. For example
                        // media_type 1, location_kind_id 3 and location 5 store "1,3" -> 5. Null
                        // columns become empty strings, giving ",". Because of the LEFT JOINs an
                        // album yields one row per item, and a repeated key keeps the last
                        // location read.
                        _specialMap[string.Format("{0},{1}", mediaType, locationKindId)] = locationKind;
                    }
                }

                bRes = true;
            }catch{
            }

            return bRes;
        }



        /// <summary>
        /// 重新从iPhone上把备份文件down下来
        /// </summary>
        /// <returns></returns>
        public bool Reload()
        {
            bool succ = true;

            try
            {
                // Releases the previous connection and stream first so the downloads can overwrite
                // local copies the last load still held open.
                Dispose();

                // Down the SQLite DB file from device, and open it
                string downFile = _backupFolder + Path.GetFileName(_sqliteFile);
                if (_device.Exists(_sqliteFile))
                {
                    if (!_device.DownFromPhone(_sqliteFile, downFile))
                    {
                        return false;
                    }
                    else {
                        // The database is opened and mapped before the image file is fetched. If
                        // the image step then fails, Reload returns false while conn stays open
                        // and _specialMap stays filled.
                        conn = SqlClass.CreateConnectionFromFile ( downFile );
                        if (conn == null) {
                            return false;
                        }

                        // load items, save into a dictionary
                        if (!LoadItemsMap()) {
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }

                // Down the ImageFile from device
                string imgFile = _backupFolder + Path.GetFileName(_imageFile);
                if (_device.Exists(_imageFile))
                {
                    if (!_device.DownFromPhone(_imageFile, imgFile))
                    {
                        return false;
                    }
                    else
                    {
                        fsImageFile = new FileStream(imgFile, FileMode.OpenOrCreate, FileAccess.Read);
                        if (fsImageFile == null) {
                            return false;
                        }

                        return succ;
                    }
                }
                else
                {
                    return false;
                }
            }catch(Exception){
                // Any exception during download or open turns into false instead of propagating.
                succ = false;
            }
            return succ;
        }


        /// <summary>
        /// Delete an album from device.
        /// </summary>
        /// <param name="folder">the album to be deleted.</param>
        public void RemoveFolder(AlbumItem folder)
        {
        }

        /// <summary>
        /// Remove an photo from album.
        /// </summary>
        /// <param name="item">the photo to be removed.</param>
        public void RemovePhoto(PhotoItem item)
        {
        }


        /// <summary>
        /// Save changes to iPhone device.
        /// if false was returned, operations should be aborted.
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            return true;
        }


        /// <summary>
        /// Synchronize changes to iPhone.
        /// </summary>
        /// <returns></returns>
        public bool Sync () {

            return true;
        }

        /// <summary>
        /// Get album collection.
        /// </summary>
        public List<AlbumItem> Albums
        {
            get { return null; }
        }

        /// <summary>
        /// Get special albums.
        /// </summary>
        public Dictionary<pItemTypeSub, AlbumItem> SpecialAlbums
        {
            get { return null; }
        }

        /// <summary>
        /// Get iPhone device.
        /// </summary>
        public iPhoneDevice Device {
            get {
                return _device;
            }
        }

        #endregion
    }

}
