/*
 * Stores a local music library in one SQLite file behind a single shared instance. On first use,
 * that instance makes sure the documents folder exists, builds the schema if the file is missing,
 * and upgrades an older schema. Reads go through a long-lived connection held by the instance.
 * Writes (track inserts, deletes and DBInfo updates) each open their own connection to the same
 * file and close it afterward. The schema version is kept as a DBInfo row and compared with the
 * target version on every load. Tracks are written in batches inside one transaction and read back
 * through a chain of GetAll_MusicInfo overloads that add defaults and end in one query builder.
 * Most failures are swallowed and reported as false, an empty string or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Instance() is the only way to reach the object, because the constructor is private; this
    /// keeps a second main connection to the file from being made. Dispose closes the shared
    /// connection but leaves the instance in place.
    /// </summary>
    public class MusicDB : IDisposable
    {
        /// <summary>
        /// Long-lived connection used by Get_DBInfo and by GetAll_MusicInfo (unless a fresh
        /// connection is asked for). Reload replaces it and Dispose closes it. Write methods never
        /// use it.
        /// </summary>
        private SqliteConnection mainConn = null;     
        /// <summary>
        /// Schema version this code expects. UpdateDB upgrades any stored version that compares
        /// lower, and CreateDB stamps it into new files in major.minor form.
        /// </summary>
        private Version dbVersion = new Version(DBKey.Version);

        /// <summary>
        /// Static, so the instance's connection and every per-call connection all point at the same
        /// file in the documents folder.
        /// </summary>
        private static string dbFile = Path.Combine(Folder.DocumentFolder, DBKey.Name);
        /// <summary>
        /// Set once by Instance() under lockHelper and never cleared afterward.
        /// </summary>
        private static MusicDB instance = null;
        /// <summary>
        /// Lock object that guards the first creation of instance.
        /// </summary>
        private static object lockHelper = new object();

        #region 构造函数

        /// <summary> 单例模式
        ///初始化数据库参数
        /// </summary>
        private MusicDB()
        {
            // The folder has to exist before Reload checks for the database file inside it or
            // creates it.
            Folder.CheckFolder(Folder.DocumentFolder);
            // Reload's result is ignored here. If it fails, the instance is still built and
            // returned, and mainConn can stay null.
            Reload();
        }

        /// <summary>
        /// 返回SQLiteHelper的实例
        /// </summary>
        /// <returns>返回单实例处理过的对象数据库对象</returns>
        public static MusicDB Instance()
        {
            // Double-checked locking. The outer test skips the lock once the instance exists. The
            // inner test, under the lock, stops two threads that both saw null from each building
            // an instance.
            if (instance == null)
            {
                lock (lockHelper)
                {
                    if (instance == null)
                    {
                        instance = new MusicDB();
                    }
                }
            }

            return instance;
        }
        #endregion

        #region 基础函数

        /// <summary>
        /// 重新加载数据库
        /// </summary>
        public bool Reload()
        {
            // Returns true only when the file check, the connection and the schema upgrade all
            // finish without throwing; any exception leaves it false.
            bool result = false;
            try
            {
                // A missing file is built with the full schema and a version stamp first, so
                // UpdateDB below reads back the version stamped there. CreateDB's own result is
                // not checked here.
                if (!File.Exists(dbFile))
                {
                    CreateDB(dbFile);
                }

                // An open connection from an earlier load is closed before it is replaced, so
                // calling Reload again does not leave the old connection open.
                if (mainConn != null && mainConn.State == ConnectionState.Open)
                {
                    mainConn.Close();
                }

                //创建数据库连接
                mainConn = SqlClass.CreateConnectionFromFile(dbFile);
                
                // Runs its reads on mainConn, so the connection must be assigned just above before
                // the upgrade check.
                UpdateDB();                

                result = true;
            }
            catch
            {              
            }

            return result;
        }

        /// <summary>
        /// 更新数据库中的信息
        /// </summary>
        private void UpdateDB()
        {
            // A file with no stored version reads as Version_110 (see GetDBVersion), so older
            // files that lack the DBInfo entry still go through the upgrade.
            Version version = GetDBVersion();
            // Only a lower stored version leads to any change. An equal or newer version leaves
            // both the schema and the version entry as they are.
            if (version.CompareTo(dbVersion) < 0)
            {
                // Files at or below Version_110 get the play_count and lrc_path columns. Versions
                // above that but below the target skip the ALTER, yet still have their stamp
                // raised below.
                if (version <= new Version(DBKey.Version_110))
                {
                    CreateTable_v130(mainConn);
                }
               
                // The new version is written through SetDBVersion on a separate connection,
                // whatever CreateTable_v130 returned.
                SetDBVersion(dbVersion);
            }
        }

        /// <summary>
        /// 创建MusicInfo数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_MusicInfo(SqliteConnection conn)
        {
            // file_path is the primary key. INSERT OR REPLACE in Insert_MusicInfo therefore swaps
            // out the whole row for a path, and columns that insert doesn't list (file_exist,
            // play_count, lrc_path, music_wave and others) go back to their defaults.
            // Under SQLite affinity rules a declared type of String gets NUMERIC affinity, so text
            // that looks like a number is stored as a number. The columns read in GetAll_MusicInfo
            // must exist here.
            string sql = @"CREATE TABLE IF NOT EXISTS [MusicInfo_Audio]( [file_path] String NOT NULL CONSTRAINT[MusicInfo_Audio_0] PRIMARY KEY, 
                [file_hash] String NOT NULL, 
                [file_size] INTEGER DEFAULT 0 NOT NULL, 
                [modify_date] DateTime DEFAULT 0 NOT NULL, 
                [insert_time] DateTime DEFAULT 0 NOT NULL, 
                [mp3dna] String DEFAULT '' NOT NULL,
                [music_category] String DEFAULT '' NOT NULL, 
                [music_folder] String DEFAULT '' NOT NULL, 
                [music_state] Integer DEFAULT 0 NOT NULL, 
                [file_exist] Boolean DEFAULT 0 NOT NULL, 
                [file_exist_in_playlist] Boolean DEFAULT 0 NOT NULL,
                [title] String DEFAULT '' NOT NULL, 
                [artist] String DEFAULT '' NOT NULL, 
                [album] String DEFAULT '' NOT NULL, 
                [album_artist] String DEFAULT '' NOT NULL, 
                [composer] String DEFAULT '' NOT NULL, 
                [genre] String DEFAULT '' NOT NULL, 
                [comment] String DEFAULT '' NOT NULL, 
                [year] String DEFAULT '' NOT NULL,
                [track_number] String DEFAULT '' NOT NULL, 
                [track_count] String DEFAULT '' NOT NULL, 
                [disk_number] String DEFAULT '' NOT NULL, 
                [disk_count] String DEFAULT '' NOT NULL, 
                [bpm] String DEFAULT '' NOT NULL, 
                [lyrics] String DEFAULT '' NOT NULL, 
                [has_pictures] Boolean DEFAULT 0 NOT NULL, 
                [mpeg_version] String DEFAULT '' NOT NULL, 
                [layer_version] String DEFAULT '' NOT NULL, 
                [lame_tag] String DEFAULT '' NOT NULL, 
                [sound_track] String DEFAULT '' NOT NULL, 
                [bit_rate] Integer DEFAULT 0 NOT NULL, 
                [sampling] Integer DEFAULT 0 NOT NULL, 
                [duration] Double DEFAULT 0 NOT NULL, 
                [video_width] Integer DEFAULT 0 NOT NULL, 
                [video_height] Integer DEFAULT 0 NOT NULL,
                [is_wave_analysi] Boolean DEFAULT 0 NOT NULL,
                [music_wave] BLOB,
                [lrc_path] String DEFAULT '' NOT NULL,
                [play_count] Integer DEFAULT 0 NOT NULL,
                [media_kind] Integer DEFAULT 0 NOT NULL);";
            try
            {
                // ExecuteNoneQuery reports failures through error, and exceptions are caught as
                // well; in both cases the caller gets false. IF NOT EXISTS makes the statement do
                // nothing on a file that already has the table.
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建AlbumImage数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_AlbumImage(SqliteConnection conn)
        {
            // The primary key is the pair of file_path and title. One file can hold several images
            // under different titles, but a second row with the same pair breaks the key.
            string sql = @"CREATE TABLE IF NOT EXISTS [AlbumImage]([file_path] String NOT NULL,
                [title] String DEFAULT '' NOT NULL,
                [image_raw] BLOB, CONSTRAINT[AlbumImage_0] PRIMARY KEY ([file_path],[title]))";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建AppInfo_Index数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_AppInfo_Index(SqliteConnection conn)
        {
            // There is no primary key, so the schema allows duplicate rows for the same device,
            // category and position.
            string sql = @"CREATE TABLE IF NOT EXISTS [AppInfo_Index]([device] NVarChar NOT NULL,
                [category] String NOT NULL,
                [position] Integer NOT NULL,
                [file_path] NVarChar NOT NULL,
                [file_hash] String NOT NULL,
                [file_size] Integer NOT NULL)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建AppInfo_Sms数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_AppInfo_Sms(SqliteConnection conn)
        {
            // No column is NOT NULL and there is no key, so any column may hold null and whole
            // rows may repeat.
            string sql = @"CREATE TABLE IF NOT EXISTS [AppInfo_Sms](
              [path] VARCHAR,
              [date] INTEGER,
              [address] VARCHAR,
              [body] VARCHAR,
              [imagepath] VARCHAR)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建AppInfo_SendLog数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_AppInfo_SendLog(SqliteConnection conn)
        {
            // AUTOINCREMENT makes SQLite give out ids that are never reused, even after rows are
            // deleted.
            string sql = @"create table if not exists AppInfo_SendLog( id INTEGER PRIMARY KEY AUTOINCREMENT, start_time DateTime, end_time DateTime, isSuccess INTEGER)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error); 
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建DBInfo数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            // key holds the integer value of a DBInfoKey. Because it is the primary key, insert or
            // replace in SetDBInfo overwrites the single row for each key.
            string sql = @"CREATE TABLE IF NOT EXISTS [DBInfo]( [key] Integer NOT NULL CONSTRAINT[DBInfo_0] PRIMARY KEY, 
                [value] String DEFAULT '' NOT NULL)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建版本3.0数据表
        /// </summary>
        /// <param name="conn">数据库对象</param>
        private bool CreateTable_v130(SqliteConnection conn)
        {
            // Two ALTER statements are sent as one command string. SQLite's ADD COLUMN needs a
            // default for a NOT NULL column, which is why both statements give one.
            string sql = @"ALTER TABLE MusicInfo_Audio add column play_count Integer DEFAULT 0 NOT NULL;
                            ALTER TABLE MusicInfo_Audio add column lrc_path String DEFAULT '' NOT NULL;";

            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                return string.IsNullOrEmpty(error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 创建数据表
        /// </summary>
        /// <param name="dbFile">数据库文件路径</param>
        private bool CreateDB(string dbFile)
        {
            // Starts true and is chained with &&, so once one table fails, the later Create calls
            // are skipped rather than run.
            bool result = true;

            //建立数据库连接
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbFile);
            // All tables are created on this one local connection, and the version stamp is
            // written on it after them, whether or not the table steps succeeded. The finally
            // block closes the connection even if a step throws.
            try
            {
                //创建MusicInfo数据表
                result = result && CreateTable_MusicInfo(conn);

                //创建AlbumImage数据表
                result = result && CreateTable_AlbumImage(conn);

                //创建AppInfo_Sms数据表
                result = result && CreateTable_AppInfo_Sms(conn);

                //创建AppInfo_Index数据表
                result = result && CreateTable_AppInfo_Index(conn);

                //创建AppInfo_SendLog数据表
                result = result && CreateTable_AppInfo_SendLog(conn);

                //创建DBInfo数据表
                result = result && CreateTable_DBInfo(conn);

                //创建版本3.0数据表
                result = result && CreateTable_v130(conn);

                //设置数据库版本号
                SetDBInfo(DBInfoKey.key_Version, dbVersion.ToString(2), conn);
            }
            catch
            {                
                // An exception from any step also reports false.
                result = false;
            }
            finally
            {
                // Closed here because this connection belongs to this method; Reload opens
                // mainConn separately afterward.
                conn.Close();
            }

            return result;
        }

        /// <summary>
        /// 获取数据库版本
        /// </summary>
        /// <returns>数据库版本号</returns>
        private Version GetDBVersion()
        {
            // Default for a file with no version entry or a failed read, because Get_DBInfo
            // returns an empty string in both cases.
            Version version = new Version(DBKey.Version_110);

            string ver = Get_DBInfo(DBInfoKey.key_Version);
            if (ver.Length > 0)
            {
                // new Version throws on text that is not a version string; that exception goes up
                // to Reload's catch.
                version = new Version(ver);
            }

            return version;
        }

        /// <summary>
        /// 设置数据库版本
        /// </summary>
        /// <returns>是否执行成功</returns>
        private bool SetDBVersion(Version ver)
        {
            // Calls the two-argument SetDBInfo overload. C# prefers it over the overload whose
            // connection parameter is optional, so this write opens and closes its own connection
            // instead of using mainConn.
            return SetDBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        #endregion

        #region DBInfo 方法

        /// <summary>
        /// 获取DBInfo中的指定key的信息
        /// </summary>
        /// <param name="key">DBInfo中的指定key</param>
        /// <returns>DBInfo中的指定key的信息</returns>
        public string Get_DBInfo(DBInfoKey key)
        {
            // An empty string stands for a missing key and for any failure alike, because the
            // catch below swallows errors.
            string result = string.Empty;
            try
            {
                // The enum is written as its integer, which matches the Integer key column that
                // SetDBInfo fills the same way.
                string sql = string.Format("select value from DBInfo where key={0}", Convert.ToInt32(key));

                DataTable dt = SqlClass.ExecuteSQL(sql, mainConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    // Only the first row is read; the primary key allows at most one row per key.
                    result = dt.Rows[0][0].ToString();
                }
            }
            catch
            {
            }

            return result;
        }

        #endregion

        #region MusicInfo数据表 方法
        /// <summary>
        /// 设置数据库版本
        /// </summary>
        /// <returns>是否执行成功</returns>
        private bool SetDBInfo(Version ver,SqliteConnection conn)
        {
            // Writes the same version stamp as SetDBVersion, but on a connection the caller
            // supplies.
            return SetDBInfo(DBInfoKey.key_Version, ver.ToString(2),conn);
        }
        /// <summary>
        /// 设置DBInfo中的指定key的信息
        /// </summary>
        /// <param name="key">DBInfo中的指定key</param>
        /// <param name="value">指定key的信息</param>
        /// <returns>是否执行成功</returns>
        private bool SetDBInfo(DBInfoKey key, string value, SqliteConnection conn = null)
        {
            bool result = false;
            // isNewConn records whether this call opened the connection itself, so the finally
            // block closes only a connection this call owns. CreateDB passes in its own connection
            // and closes it itself.
            bool isNewConn = false;
            if (conn == null)
            {
                //建立数据库连接
                conn = SqlClass.CreateConnectionFromFile(dbFile);
                isNewConn = true;
            }
            try
            {
                string error = string.Empty;
                // insert or replace on the primary key overwrites an existing value for the key
                // instead of adding a second row.
                string strSQL = @"insert or replace into DBInfo(key,value) values({0},{1})";
                // The key goes in as the enum's integer. The value passes through
                // SqlClass.ReplaceSqlStr and is placed with no surrounding quotes added here.
                string sql = string.Format(strSQL, Convert.ToInt32(key), SqlClass.ReplaceSqlStr(value));
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                // Success means ExecuteNoneQuery left error empty; an exception keeps result
                // false.
                result = string.IsNullOrEmpty(error);

            }
            catch
            {
            }
            finally
            {
                if ((isNewConn)
                  && conn != null
                  && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            return result;
        }

        /// <summary>
        /// 设置DBInfo中的指定key的信息
        /// </summary>
        /// <param name="key">DBInfo中的指定key</param>
        /// <param name="value">指定key的信息</param>
        /// <returns>是否执行成功</returns>
        private bool SetDBInfo(DBInfoKey key, string value)
        {
            bool result = false;

            //建立数据库连接
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbFile);
            try
            {
                string error = string.Empty;
                // Same statement as the three-argument overload, but the placeholders are swapped
                // ({1} takes the key, {0} the value), so the text comes out the same. This
                // overload always opens its own connection and closes it.
                string strSQL = @"insert or replace into DBInfo(key,value) values({1},{0})";
                string sql = string.Format(strSQL, SqlClass.ReplaceSqlStr(value), Convert.ToInt32(key));
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);

                result = string.IsNullOrEmpty(error);
            }
            catch
            {
            }
            finally
            {
                // The connection is created outside the try, so if creating it throws, the
                // exception leaves this method. Only a connection left open is closed and disposed
                // here.
                if (conn != null && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            return result;
        }
        /// <summary>
        /// 将指定MusicInfo参数数组写入数据表
        /// </summary>
        /// <param name="listMusicInfo">指定MusicInfo参数集合</param>
        /// <returns>是否执行成功</returns>
        public bool Insert_MusicInfo(List<MusicInfo> listMusicInfo)
        {
            // Uses its own connection and one transaction for the whole list, so all batches below
            // are committed together by the Commit after the loop.
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbFile);
            SqliteTransaction tran = null;

            // Number of statements in strExSql that have not run yet; it goes back to zero after
            // each batch of 10.
            int count = 0;
            // {0} gets the column list and {1} the matching values; both builders list the columns
            // in the same order.
            string strSQL = @"INSERT OR REPLACE INTO [MusicInfo_Audio]({0}) VALUES({1});";

            // strFeild and strInsert are rebuilt for each item, while strExSql collects whole
            // statements until a batch is run.
            StringBuilder strFeild = new StringBuilder(1024);
            StringBuilder strInsert = new StringBuilder(1024);
            string error = string.Empty;
            StringBuilder strExSql = new StringBuilder(1024);
            try
            {
                //创建事务对象
                tran = conn.BeginTransaction();
                // Each item becomes one INSERT OR REPLACE keyed on file_path, so if the list holds
                // the same path twice, the later item's row is the one kept.
                foreach (MusicInfo item in listMusicInfo)
                {
                    count++;

                    // Setting Length to zero reuses the builders' buffers for the next item.
                    strFeild.Length = 0;
                    strInsert.Length = 0;

                    // Each column and each value starts with a comma. TrimStart(',') below removes
                    // the leading one, so ',[file_path],[file_hash]' becomes
                    // '[file_path],[file_hash]'.
                    strFeild.Append(",[file_path]");
                    // Text values pass through SqlClass.ReplaceSqlStr and are wrapped in single
                    // quotes here.
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.FilePath) + "'");

                    strFeild.Append(",[file_hash]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.FileHash) + "'");

                    strFeild.Append(",[file_size]");
                    // Numbers are quoted too. A column with INTEGER affinity turns numeric text
                    // such as '123' back into a number when it is stored.
                    strInsert.Append(",'" + item.FileSize + "'");

                    strFeild.Append(",[modify_date]");
                    // This fixed format sorts as text in time order, which the modify_date >=
                    // filter in GetAll_MusicInfo relies on.
                    strInsert.Append(",'" + item.ModifyDate.ToString("yyyy-MM-dd HH:mm:ss") + "'");

                    strFeild.Append(",[insert_time]");
                    strInsert.Append(",'" + item.InsertTime.ToString("yyyy-MM-dd HH:mm:ss") + "'");

                    strFeild.Append(",[mp3dna]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Mp3DNA) + "'");

                    strFeild.Append(",[music_category]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.MusicCategory) + "'");

                    strFeild.Append(",[music_folder]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.MusicFolder) + "'");

                    strFeild.Append(",[music_state]");
                    // The enum is stored by its integer value without quotes, which is what the
                    // music_state filter in GetAll_MusicInfo compares against.
                    strInsert.Append("," + (int)item.MusicState);

                    strFeild.Append(",[title]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Title) + "'");

                    strFeild.Append(",[artist]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Artist) + "'");

                    strFeild.Append(",[album]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Album) +"'");

                    strFeild.Append(",[album_artist]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.AlbumArtist) + "'");

                    strFeild.Append(",[composer]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Composer) + "'");

                    strFeild.Append(",[genre]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Genre) + "'");

                    strFeild.Append(",[comment]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Comment) + "'");

                    strFeild.Append(",[year]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Year) + "'");


                    strFeild.Append(",[track_number]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.TrackNumber) + "'");

                    strFeild.Append(",[track_count]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.TrackCount) + "'");

                    strFeild.Append(",[disk_number]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.DiskNumber) + "'");

                    strFeild.Append(",[disk_count]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.DiskCount) + "'");

                    strFeild.Append(",[bpm]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.BPM) + "'");

                    strFeild.Append(",[lyrics]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.Lyrics) + "'");

                    strFeild.Append(",[has_pictures]");
                    // Only a 1/0 flag is stored here; this method does not write the images
                    // themselves.
                    strInsert.Append("," + (item.AlbumImage.Count > 0 ? 1 : 0));

                    strFeild.Append(",[mpeg_version]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.MpegVersion) + "'");


                    strFeild.Append(",[layer_version]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.LayerVersion) + "'");

                    strFeild.Append(",[lame_tag]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.LameTag) + "'");


                    strFeild.Append(",[sound_track]");
                    strInsert.Append(",'" + SqlClass.ReplaceSqlStr(item.SoundTrack) + "'");

                    strFeild.Append(",[bit_rate]");
                    strInsert.Append(",'" + item.BitRate + "'");

                    strFeild.Append(",[sampling]");
                    strInsert.Append(",'" + item.Sampling + "'");

                    strFeild.Append(",[duration]");
                    strInsert.Append(",'" + item.Duration + "'");

                    strFeild.Append(",[video_width]");
                    strInsert.Append("," + item.VideoWidth);

                    strFeild.Append(",[video_height]");
                    strInsert.Append("," + item.VideoHeight);

                    strFeild.Append(",[media_kind]");
                    // media_kind is the column the kind filter in GetAll_MusicInfo matches on.
                    strInsert.Append("," + (int)item.MediaKind);

                    // Statements are appended one after another, each ending in ';', so one
                    // ExecuteNoneQuery call runs up to 10 of them.
                    strExSql.Append(string.Format(strSQL, strFeild.ToString().TrimStart(','), strInsert.ToString().TrimStart(',')));

                    // Example: 25 items run as two batches of 10 inside the loop and a last batch
                    // of 5 after it.
                    if (count == 10)
                    {
                        // Every batch runs inside tran, so nothing is committed until the Commit
                        // after the loop.
                        SqlClass.ExecuteNoneQuery(strExSql.ToString(), conn, null, tran, ref error);

                        count = 0;
                        strExSql.Length = 0;
                    }
                }

                // Runs the last partial batch. When the item count is an exact multiple of 10,
                // count is 0 here and nothing more runs.
                if (count > 0)
                {
                    SqlClass.ExecuteNoneQuery(strExSql.ToString(), conn, null, tran, ref error);
                }

                //提交事务
                tran.Commit();
            }
            catch
            {
            }

            //释放事务对象
            if (tran != null)
            {
               // This cleanup sits after the catch, so the transaction and the connection are
               // released whether or not an exception happened.
               tran.Dispose();
            }
            //关闭数据库连接
            if (conn != null
                && conn.State == ConnectionState.Open)
            {
                conn.Close();
                conn.Dispose();
                conn = null;
            }
            strFeild = null;
            strExSql = null;
            strInsert = null;
            // The result reflects only what the ExecuteNoneQuery calls wrote into error.
            return string.IsNullOrEmpty(error);
        }

        /// <summary>
        /// 删除符合指定FullName的数据
        /// </summary>
        /// <param name="info">指定音乐信息</param>
        /// <returns>是否执行成功</returns>
        public bool Delete_MusicInfo(Mp3Info info)
        {
            // A null info returns false without opening a connection.
            if (info == null) return false;
            return Delete_MusicInfo(info.FilePath);
        }
        /// <summary>
        /// 删除符合指定FullName的数据
        /// </summary>
        /// <param name="file_path">指定FullName</param>
        /// <returns>是否执行成功</returns>
        public bool Delete_MusicInfo(string file_path)
        {
            bool result = false;

            // A null or empty path returns false before any connection is opened.
            if (string.IsNullOrEmpty(file_path))
            {
                return false;
            }

            //建立数据库连接
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbFile);
            try
            {
                string error = string.Empty;
                string strSQL = @"delete from [MusicInfo_Audio] where file_path='{0}'";
                // Single quotes are doubled here, which is how SQL escapes a quote inside a quoted
                // text; for example a'b.mp3 becomes a''b.mp3.
                string path = file_path.Replace(@"'", @"''");

                SqlClass.ExecuteNoneQuery(string.Format(strSQL, path), conn, null, null, ref error);

                result = string.IsNullOrEmpty(error);
            }
            catch
            {
            }
            finally
            {
                // Closed and disposed in finally, so the per-call connection is released even when
                // the delete throws.
                if (conn != null
                    && conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            return result;
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, string folder)
        {
            // The overload chain fills in defaults step by step: no path filter and no limit
            // (empty string and 0), every playlist state, no insert-time filter, no title or
            // artist, the audio kinds, and the shared connection.
            return GetAll_MusicInfo(state, file_state, category, folder, string.Empty, 0);
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, string folder, string filePath, int count)
        {
            return GetAll_MusicInfo(state, file_state, category, folder, filePath, count, PlaylistState.All);
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, string folder, string filePath, int count, PlaylistState file_playlist)
        {
            return GetAll_MusicInfo(state, file_state, category, folder, filePath, count, file_playlist, DateTime.MinValue);
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, string folder, string filePath, int count, PlaylistState file_playlist, DateTime lastInsert)
        {
            List<string> folderList = new List<string>();
            if(!string.IsNullOrEmpty(folder))
            {
                // A null or empty folder gives an empty list, which means no folder filter at all
                // rather than a filter on an empty folder name.
                folderList.Add(folder);
            }
            return GetAll_MusicInfo(state, file_state, category, folderList, filePath, count, file_playlist, lastInsert);
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, List<string> listFolder, string filePath, int count, PlaylistState file_playlist, DateTime lastInsert)
        {
            return GetAll_MusicInfo(state, file_state, category, listFolder, filePath, count, file_playlist, lastInsert, string.Empty, string.Empty);
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, List<string> listFolder, string filePath, int count, PlaylistState file_playlist, DateTime lastInsert,string title,string artist)
        {
            // Audio here stands for the group of four audio kinds matched in the query, not one
            // stored kind.
            return GetAll_MusicInfo(state, file_state, category, listFolder, filePath, count, file_playlist, lastInsert, title, artist, Media_Kind.Audio);
        }

        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, List<string> listFolder, string filePath, int count, PlaylistState file_playlist, DateTime lastInsert, string title, string artist,Media_Kind kind)
        {
            // false keeps the query on mainConn.
            return GetAll_MusicInfo(state, file_state, category, listFolder, filePath, count, file_playlist, lastInsert, title, artist, kind, false);
        }
        /// <summary>
        /// 获取符合指定条件的MusicInfo参数集合数据
        /// </summary>
        /// <param name="state">指定生成MusicInfo::MusicState的标记</param>
        /// <param name="file_state">指定文件加载状态标记</param>
        /// <param name="category">所属类别</param>
        /// <param name="listFolder">文件所在文件夹</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="count">指定返回数据条数</param>
        /// <returns>符合指定条件的MusicInfo参数集合</returns>
        public List<MusicInfo> GetAll_MusicInfo(MusicState state, FileState file_state, string category, List<string> listFolder, string filePath, int count, PlaylistState file_playlist, DateTime lastInsert, string title, string artist, Media_Kind kind, bool isNewConn)
        {
            // Stays empty both when the query fails and when nothing matches; the caller cannot
            // tell the two apart.
            List<MusicInfo> result = new List<MusicInfo>();

            try
            {
                // Columns read for every state. fileSelect adds the tag and stream columns,
                // infoSelect adds the play count, and waveSelect adds the stored wave blob.
                string baseSelect = @"select file_path,file_hash,file_size,modify_date,music_category,music_folder,music_state,file_exist,file_exist_in_playlist,media_kind";
                string fileSelect = @",insert_time,mp3dna,title,artist,album,album_artist,composer,genre,comment,year,track_number,track_count,disk_number,disk_count,bpm,lyrics,has_pictures,mpeg_version,layer_version,lame_tag,sound_track,bit_rate,sampling,duration,video_width,video_height,is_wave_analysi,lrc_path";
                string infoSelect = @",play_count";
                string waveSelect = @",music_wave";

                // {0} is the select list, {1} the extra column held in extraColumn, and {2} the WHERE
                // clause with an optional limit.
                string strSQL = @"{0}{1} from MusicInfo_Audio{2}";

                StringBuilder strField = new StringBuilder(1024);

                // Placed right after the select list; it is set only for Info_Show.
                string extraColumn = string.Empty;

                // 生成WHERE条件语句
                StringBuilder strWhereB = new StringBuilder(@" where ");

                // Every condition ends in ' and ', and the final '1=1 ' closes the chain, so any
                // set of filters, including none, gives valid SQL; with nothing set the clause is
                // ' where 1=1 '.
                if (state != 0)
                {
                    // Info_Show filters on the Info_ID3 value, so the two states read the same
                    // rows. Any other nonzero state filters on its own integer value.
                    strWhereB.Append(string.Format(@"music_state={0} and ", state == MusicState.Info_Show ? Convert.ToInt32(MusicState.Info_ID3) : Convert.ToInt32(state)));
                }
                // FileState.All turns the filter off; any other value is compared by its integer
                // against file_exist.
                if (file_state != FileState.All)
                {
                    strWhereB.Append(string.Format(@"file_exist={0} and ", Convert.ToInt32(file_state)));
                }

                // PlaylistState.All turns the filter off; any other value is compared by its
                // integer against file_exist_in_playlist.
                if (file_playlist != PlaylistState.All)
                {
                    strWhereB.Append(string.Format(@"file_exist_in_playlist={0} and ", Convert.ToInt32(file_playlist)));
                }

                // A prefix match: 'abc%' finds every path that starts with the given text. A null
                // filePath, title or artist throws on Length, and the outer catch turns that into
                // an empty result.
                if (filePath.Length > 0)
                {
                    //处理下filter的路径特殊符号问题
                    strWhereB.Append(string.Format(@"file_path like '{0}%' and ", SqlClass.ReplaceSqlStr(filePath)));
                }
                // 用于搜索新增加音乐  可以根据时间来进行搜索
                if (lastInsert != DateTime.MinValue)
                {
                    // Keeps rows whose modify_date is at or after lastInsert, compared as text in
                    // the same format Insert_MusicInfo writes.
                    strWhereB.Append(string.Format(@"modify_date >= '{0}' and ", lastInsert.ToString("yyyy-MM-dd HH:mm:ss")));
                }
                if (title.Length > 0 || artist.Length > 0)
                {
                    // Substring match on the title or the artist; a match on either one is enough.
                    strWhereB.Append(string.Format(@"(title like '%{0}%' or artist like '%{1}%') and ", SqlClass.ReplaceSqlStr(title), SqlClass.ReplaceSqlStr(artist)));
                }
                // 判断传入kind得类型  就查找相应得媒体类型
                if (kind == Media_Kind.Audio)
                {
                    // Audio covers AAC, M4A, M4R and MP3. A kind not handled in this chain adds no
                    // media filter, so every media kind is returned.
                    strWhereB.Append(string.Format("media_kind in ({0},{1},{2},{3}) and ", Convert.ToInt32(Media_Kind.AAC), Convert.ToInt32(Media_Kind.M4A), Convert.ToInt32(Media_Kind.M4R), Convert.ToInt32(Media_Kind.MP3)));
                }
                else if (kind == Media_Kind.MP4)
                {
                    strWhereB.Append(string.Format(@"media_kind={0} and ", Convert.ToInt32(Media_Kind.MP4)));
                }
                else if (kind == Media_Kind.Ringtone)
                {
                    strWhereB.Append(string.Format(@"media_kind={0} and ", Convert.ToInt32(Media_Kind.Ringtone)));
                }

                // The select list depends on state: Info_File reads only the base columns,
                // Info_ID3 and 0 add the tag and stream columns, Info_Show also adds play_count,
                // Info_Wave adds music_wave instead, and any other state selects every column.
                if (state == MusicState.Info_File)                //信息文件数据
                {
                    strField.Append(baseSelect);
                }
                else if (state == MusicState.Info_ID3)           //信息ID3数据
                {
                    strField.Append(baseSelect);
                    strField.Append(fileSelect);
                }
                else if (state == MusicState.Info_Show)           //信息文件、ID3、专辑图片
                {
                    strField.Append(baseSelect);
                    strField.Append(fileSelect);
                    strField.Append(infoSelect);
                }
                else if (state == MusicState.Info_Wave)          //信息文件、ID3、专辑图片、波谱
                {
                    strField.Append(baseSelect);
                    strField.Append(fileSelect);
                    strField.Append(waveSelect);
                }
                else if (state == 0)
                {
                    strField.Append(baseSelect);
                    strField.Append(fileSelect);
                }
                else
                {
                    strField.Append(@"select *");
                }

                // 如果加载文件信息,播放次数信息标志位true
                if (state == MusicState.Info_Show)
                {
                    extraColumn = @",play_count";
                }

                if (!string.IsNullOrEmpty(category))
                {
                    // The category is compared exactly, not by prefix.
                    strWhereB.Append(string.Format(@"music_category='{0}' and ", SqlClass.ReplaceSqlStr(category)));
                }

                //处理是否是选定的文件
                if (listFolder.Count > 0)
                {
                    // Builds "music_folder='a' or music_folder='b' or " and then cuts the last
                    // three characters ('or '), leaving "(music_folder='a' or music_folder='b' )".
                    string feilds = string.Empty;
                    foreach (var item in listFolder)
                    {
                        feilds += string.Format(@"music_folder='{0}' or ", SqlClass.ReplaceSqlStr(item));
                    }
                    feilds = feilds.Substring(0, feilds.Length - 3);
                    strWhereB.Append(string.Format(@"({0}) and ", feilds));
                }

                strWhereB.Append(@"1=1 ");

                // A count of 0 or less means no limit; 'limit 0,N' reads N rows starting at offset
                // 0.
                if(count > 0)
                {
                    strWhereB.Append(string.Format(@"limit 0,{0}", count));
                }

                string exeSQL = string.Format(strSQL, strField.ToString(), extraColumn, strWhereB.ToString());

                DataTable dt = null; 
                // With isNewConn the query runs on a connection of its own, which is disposed
                // afterward, and mainConn is not touched for this call.
                if (isNewConn)
                {
                    SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbFile);
                    dt = SqlClass.ExecuteSQL(exeSQL, conn);
                    conn.Dispose();
                    conn = null;
                }
                else 
                {
                    dt = SqlClass.ExecuteSQL(exeSQL, mainConn);
                }
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        // Each row is parsed inside its own try, so a row that fails conversion is
                        // skipped and the other rows are still returned.
                        try
                        {
                            MusicInfo info = new MusicInfo();

                            //文件信息
                            info.FilePath = Common.GetValue(row["file_path"], string.Empty);                              //文件路径
                            info.FileHash = Common.GetValue(row["file_hash"], string.Empty);                              //文件路径hash
                            info.FileSize = Common.GetValue(row["file_size"], Convert.ToInt64(0));                        //文件大小
                            info.ModifyDate = Common.GetValue(row["modify_date"], DateTime.MinValue);                     //文件最近修改时间

                            info.MusicCategory = Common.GetValue(row["music_category"], string.Empty);                    //文件分类
                            info.MusicFolder = Common.GetValue(row["music_folder"], string.Empty);                        //文件所在文件夹
                            // Enum fields are read as integers and cast back, the reverse of the
                            // (int) casts in Insert_MusicInfo.
                            info.MusicState = (MusicState)Common.GetValue(row["music_state"], Convert.ToInt32(1));        //MusicInfo.MusicState标记
                            info.FileExist = Common.GetValue(row["file_exist"], false);                                    //文件是否已加载标记
                            info.FileExistInPlayList = Common.GetValue(row["file_exist_in_playlist"], true);               //文件是否已经写入播放器标记
                            info.MediaKind = (Media_Kind)Common.GetValue(row["media_kind"], Convert.ToInt32(1));           //媒体文件的类型标记

                            //信息readID3=false数据
                            if (state == MusicState.Info_ID3 || state == MusicState.Info_Show)
                            {
                                // These columns are read only for Info_ID3 and Info_Show. State 0
                                // and Info_Wave also select them but leave these properties unset,
                                // and Info_File does not select them at all.
                                info.InsertTime = Common.GetValue(row["insert_time"], DateTime.MinValue);                    //文件加入列表时间
                                info.Mp3DNA = Common.GetValue(row["mp3dna"], string.Empty);                                  //mp3的mp3dna

                                info.Title = Common.GetValue(row["title"], string.Empty);                                    //歌曲名
                                info.Artist = Common.GetValue(row["artist"], string.Empty);                                  //歌手
                                info.Album = Common.GetValue(row["album"], string.Empty);                                    //专辑

                                info.AlbumArtist = Common.GetValue(row["album_artist"], string.Empty);                       //专辑歌手
                                info.Composer = Common.GetValue(row["composer"], string.Empty);                              //作者
                                info.Genre = Common.GetValue(row["genre"], string.Empty);                                    //类型
                                info.Comment = Common.GetValue(row["comment"], string.Empty);                                //备忘

                                info.Year = Common.GetValue(row["year"], string.Empty);                                      //年
                                info.TrackNumber = Common.GetValue(row["track_number"], string.Empty);                       //音乐轨道号
                                info.TrackCount = Common.GetValue(row["track_count"], string.Empty);                         //轨道总数
                                info.DiskNumber = Common.GetValue(row["disk_number"], string.Empty);                         //音乐轨道号
                                info.DiskCount = Common.GetValue(row["disk_count"], string.Empty);                           //轨道总数

                                info.BPM = Common.GetValue(row["bpm"], string.Empty);                                        //音频频率
                                info.Lyrics = Common.GetValue(row["lyrics"], string.Empty);                                  //歌词
                                // has_pictures is read as an integer and turned into a bool,
                                // matching the 1/0 that Insert_MusicInfo writes.
                                info.HasPictures = Convert.ToBoolean(Common.GetValue(row["has_pictures"], 0));               //图片标记

                                info.MpegVersion = Common.GetValue(row["mpeg_version"], string.Empty);                       //MPEG信息
                                info.LayerVersion = Common.GetValue(row["layer_version"], string.Empty);                     //层信息
                                info.LameTag = Common.GetValue(row["lame_tag"], string.Empty);                               //编码自
                                info.SoundTrack = Common.GetValue(row["sound_track"], string.Empty);                         //声音频道

                                info.BitRate = Common.GetValue(row["bit_rate"], -1);                                         //比特率
                                info.Sampling = Common.GetValue(row["sampling"], -1);                                        //采样率
                                info.Duration = Common.GetValue(row["duration"], -1d);                                       //歌曲时间长度

                                info.VideoWidth = Common.GetValue(row["video_width"], 0);                                    //视频宽度
                                info.VideoHeight = Common.GetValue(row["video_height"], 0);                                  //视频高度
                                
                                // True only when the stored value is exactly 1.
                                info.WaveAnalysis = Common.GetValue(row["is_wave_analysi"], 0) == 1;                         //是否分析声波
                                info.LrcPath = Common.GetValue(row["lrc_path"], string.Empty);                               //播放lrc中的歌词路径
                            }

                            //信息readID3=false数据
                            if (state == MusicState.Info_Show)
                            {
                                // Read only for Info_Show, the one state that reads the play
                                // count.
                                info.PlayCount = Common.GetValue(row["play_count"], 0);                                      //歌曲播放次数
                            }

                            //信息readID3=false数据
                            if (state == MusicState.Info_Wave)
                            {
                                // Only Info_Wave selects music_wave, so the blob is read only for
                                // that state.
                                info.Wave = Common.GetValue<byte[]>(row["music_wave"], null);                                //声音配置文件
                            }

                            result.Add(info);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }
        #endregion
        #region IDisposable 成员

        public void Dispose()
        {
            // Closes only the shared connection. The instance and its static field remain, so a
            // later Instance() call gets this same object back with mainConn closed until Reload
            // opens a new one.
            try
            {
                //关闭数据库连接
                if (mainConn != null && mainConn.State == ConnectionState.Open)
                {
                    mainConn.Close();
                }
            }
            catch
            {
            }
        }

        #endregion
    }
}
