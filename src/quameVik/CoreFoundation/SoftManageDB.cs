/*
 * Keeps a local SQLite catalogue of app packages, genre names and stock-keeping-unit lookups in a
 * file under the documents folder, reached through one lazily built instance. Construction runs
 * Reload, which creates the file on first use, opens the long-lived shared connection and runs
 * UpdateDB to add missing tables and run version-guarded migrations. Reads of Soft_info, SKU_ITEM,
 * the genre tables and quameVik_info go through the shared connection under connLock. Writes of
 * package rows, status flags and lookup rows each open their own connection and commit in
 * transactions of up to 100 statements. Migrating from below 2.8.1 starts a background thread that
 * rechecks packages stored as cracked, raises UpdatedCrack for each changed one and stamps the
 * schema version only when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Data;
using System.Threading;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// One instance per process, from GetInstance; it owns the shared connection and the crack
    /// check thread started by a migration.
    /// </summary>
    public class SoftManageDB
    {
        #region Static

        /// <summary>
        /// Text written when a value is absent: UrlSchemes gets it as its column default, and reads
        /// use it when ExecutableName, UrlSchemes or StoreId is null.
        /// </summary>
        public static string NOVALUE = "NOVALUE";

        #endregion

        #region Private Var

        /// <summary>
        /// Full path of the database file, fixed in the constructor; every batch writer opens its
        /// own connection to this file.
        /// </summary>
        private readonly string strDataBasePath;

        /// <summary>
        /// Long-lived connection, replaced on each Reload, used by UpdateDB, the readers and the
        /// UPDATE form of Set_DBInfo.
        /// </summary>
        private SqliteConnection conn;

        // The crack check thread queries and stamps the version through conn while other callers
        // query it, so those reads and the version update hold this lock.
        private readonly object connLock = new object();

        /// <summary>
        /// Target schema version. UpdateDB compares the stored version against it, and each
        /// migration threshold below must not be above it, or that step would run on every start.
        /// </summary>
        private Version DBVersion = new Version("2.8.1");

        /// <summary>
        /// Backing delegate for UpdatedCrack; CrackCheckProc invokes it on its background thread,
        /// so handlers run there and not on the caller's thread.
        /// </summary>
        private EventHandler<PackageUpdatedArgs> m_UpdatedCrackHandler;

        #endregion

        /// <summary>
        /// A stored package whose crack state the background re-check changed.
        /// </summary>
        public event EventHandler<PackageUpdatedArgs> UpdatedCrack
        {
            // Subscribe and unsubscribe simply combine and remove delegates on the backing field.
            add { m_UpdatedCrackHandler += value; }
            remove { m_UpdatedCrackHandler -= value; }
        }

        #region CTOR

        /// <summary>
        /// Created once by GetInstance; objectLock guards that creation.
        /// </summary>
        private static SoftManageDB instance = null;
        private static readonly object objectLock = new object();

        /// <summary>
        /// Private so that GetInstance is the only way to build the object.
        /// </summary>
        private SoftManageDB()
        {
            strDataBasePath = Path.Combine(Folder.DocumentFolder, "quameVik_soft_info.db");
            // The folder must exist before Reload, because Create_db makes the file inside it.
            Folder.CheckFolder(Folder.DocumentFolder);
            Reload();
        }

        /// <summary>
        /// Returns the single instance, building it on first call with double-checked locking, so
        /// only the first caller pays for opening and migrating the database.
        /// </summary>
        public static SoftManageDB GetInstance()
        {
            if (instance == null)
            {
                lock (objectLock)
                {
                    // Checked again inside the lock, because a second thread may have built the
                    // instance while this one waited.
                    if (instance == null)
                    {
                        instance = new SoftManageDB();
                    }
                }
            }
            return instance;
        }

        #endregion

        #region Init DB

        /// <summary>
        /// Reopens the shared connection and runs the schema upgrade. Returns false if any step
        /// throws, including a malformed stored version string, and true otherwise; failures are
        /// swallowed.
        /// </summary>
        public bool Reload()
        {
            bool success = false;
            try
            {
                // A new file gets all base tables and the current version row from Create_db, so
                // UpdateDB later finds nothing to migrate.
                if (!File.Exists(strDataBasePath))
                    Create_db(strDataBasePath);

                // The previous shared connection, if open, is closed before it is replaced, so a
                // reload does not leave it open.
                if (conn != null && conn.State == ConnectionState.Open)
                    conn.Close();

                conn = SqlClass.CreateConnectionFromFile(strDataBasePath);
                // Runs after the connection is assigned, because every check and migration in
                // UpdateDB uses conn.
                UpdateDB();

                success = true;
            }
            catch { }
            return success;
        }

        /// <summary>
        /// Brings an opened database up to DBVersion. SKU_ITEM is created first if missing, because
        /// an older file may lack it. After that, each step is guarded by the version stored in
        /// quameVik_info, so a file already at DBVersion runs no migration.
        /// </summary>
        private void UpdateDB()
        {
            //skuitemsql
            if (!IsExistSKU_ITEMTable())
            {
                Create_SKU_ITEM_table(conn);
            }
            string strErr = string.Empty;
            // The three genre tables are created together, so c_TypeName_NL missing is taken to
            // mean the genre data still needs filling.
            if (!SqlClass.CheckExistData("select * from sqlite_master where type = 'table' and name = 'c_TypeName_NL';", conn, ref strErr))
            {
                Create_TypeName_Tables(conn);
            }

            // An absent version row gives 0.0, which is below every threshold, so such a file runs
            // all migration steps.
            Version version = Get_DBVersion();

            //DB数据升级
            if (version < DBVersion)
            {
                // Files older than 1.4.7 get their SKU_ITEM data moved to c_SKU_ITEM; the rename's
                // result is not checked.
                if (version < new Version("1.4.7"))
                {
                    Update_C_SKU_ITEM_Table(conn);
                }
                bool success = true;
                // For this step the version is not stamped here: the crack check thread sets it
                // when it ends, so a check that throws before that is retried on the next Reload.
                if (version < new Version("2.8.1"))
                {
                    success = false;
                    CreateCrackThreadQueue();
                }
                // Reached true only when no pending step left the stamping to the background
                // thread.
                if (success)
                {
                    Set_DBVersion(DBVersion);
                }
            }
        }

        /// <summary>
        /// Builds the base tables in a new file through a short-lived connection, which is closed
        /// in every case. The &amp;&amp; chain stops at the first table that fails. The version row
        /// is written without affecting the returned result.
        /// </summary>
        private bool Create_db(string strPath)
        {
            bool success = true;
            SqliteConnection newConn = SqlClass.CreateConnectionFromFile(strPath);
            try
            {
                success = success && Create_SKU_ITEM_table(newConn);
                success = success && Create_Config_Table(newConn);
                success = success && Create_SoftInfo_Table(newConn);
                success = success && Create_quameVikInfo_Table(newConn);
                success = success && Create_C_SKU_ITEM_Table(newConn);
                // INSERT of the current version, so a fresh file starts at DBVersion and skips
                // every migration.
                Set_DBVersion(DBVersion, newConn);
            }
            catch
            {
                success = false;
            }
            finally
            {
                newConn.Close();
            }
            return success;
        }

        /// <summary>
        /// Each create helper returns true only when SqlClass reports no error text, and false on
        /// an exception.
        /// </summary>
        private bool Create_Config_Table(SqliteConnection newConn)
        {
            string sql = "CREATE  TABLE IF NOT EXISTS Config (ID INTEGER PRIMARY KEY  NOT NULL ,  Value TEXT NOT NULL)";//保持配置信息
            try
            {
                string strErr = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, newConn, null, null, ref strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same four columns as c_SKU_ITEM, with no key or unique constraint, so repeated inserts
        /// of one sku add extra rows.
        /// </summary>
        private bool Create_SKU_ITEM_table(SqliteConnection newConn)
        {
            string sql = "Create Table  IF NOT EXISTS SKU_ITEM (Sku Text NOT NULL,ITEM_ID Text NOT NULL,GenreId Text NOT NULL,Genre Text NOT NULL)";
            try
            {
                string strErr = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, newConn, null, null, ref strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// PackagePath is the primary key, so INSERT OR REPLACE in the writers swaps the whole row
        /// for a path already stored.
        /// </summary>
        private bool Create_SoftInfo_Table(SqliteConnection newConn)
        {
            string sql = @"CREATE TABLE IF NOT EXISTS Soft_info (PackagePath TEXT PRIMARY KEY  NOT NULL , FileSize LONG, LastModifyDate TEXT NOT NULL, Name TEXT,
                                                            Version TEXT, Identifier TEXT, Description TEXT, AppIconUrl TEXT, AppleId TEXT, ArtistName TEXT, 
                                                            ArtistId TEXT, Genre TEXT, GenreId TEXT, ItemId TEXT, Price TEXT, MinimumOSVersion TEXT,UIDeviceFamily INTEGER,
                                                            PackageType INTEGER, PurchaseDate TEXT, PinyinSort TEXT, CrackedInfo INTEGER, ExecutableName TEXT,UrlSchemes Text DEFAULT '{0}',SoftWatchState INTEGER NOT NULL,
                                                            VersionNumber LONG, StoreId TEXT, VersionId INTEGER)";

            try
            {
                // Puts NOVALUE into the DEFAULT '{0}' slot, so UrlSchemes defaults to that text;
                // the statement has no other braces for Format to touch.
                sql = string.Format(sql, NOVALUE);
                string strErr = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, newConn, null, null, ref strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        private bool Create_quameVikInfo_Table(SqliteConnection newConn)
        {
            // quameVik_info holds one Value per DBInfoKey numeric value.
            string sql = @"CREATE  TABLE IF NOT EXISTS quameVik_info (key INTEGER PRIMARY KEY  NOT NULL  DEFAULT -1,Value TEXT NOT NULL)";
            try
            {
                string strErr = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, newConn, null, null, ref strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Created for new files so that the 1.4.7 rename step, which targets this name, is not
        /// needed there.
        /// </summary>
        private bool Create_C_SKU_ITEM_Table(SqliteConnection newConn)
        {
            string sql = "Create Table  IF NOT EXISTS c_SKU_ITEM (Sku Text NOT NULL,ITEM_ID Text NOT NULL,GenreId Text NOT NULL,Genre Text NOT NULL)";
            try
            {
                string strErr = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, newConn, null, null, ref strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The App Store's genre ids and names read by Get_GenreText_by_GenreId: simplified Chinese
        /// (c_TypeName), traditional Chinese (c_TypeName_TW) and Dutch (c_TypeName_NL).
        /// </summary>
        private static readonly string[][] Genres = {
            new[] { "6000", "商务", "商業", "Zakelijk" }, new[] { "6001", "天气", "天氣", "Weer" },
            new[] { "6002", "工具", "工具程式", "Hulpprogramma's" }, new[] { "6003", "旅游", "旅遊", "Reizen" },
            new[] { "6004", "体育", "運動", "Sport" }, new[] { "6005", "社交", "社交", "Sociale netwerken" },
            new[] { "6006", "参考", "參考", "Naslag" }, new[] { "6007", "效率", "生產力工具", "Productiviteit" },
            new[] { "6008", "摄影与录像", "攝影與視訊", "Foto en video" }, new[] { "6009", "新闻", "新聞", "Nieuws" },
            new[] { "6010", "导航", "導航", "Navigatie" }, new[] { "6011", "音乐", "音樂", "Muziek" },
            new[] { "6012", "生活", "生活風格", "Lifestyle" }, new[] { "6013", "健康健美", "健康與健身", "Gezondheid en fitness" },
            new[] { "6014", "游戏", "遊戲", "Games" }, new[] { "6015", "财务", "財經", "Financiën" },
            new[] { "6016", "娱乐", "娛樂", "Amusement" }, new[] { "6017", "教育", "教育", "Onderwijs" },
            new[] { "6018", "图书", "書籍", "Boeken" }, new[] { "6020", "医疗", "醫療", "Medisch" },
            new[] { "6021", "报刊杂志", "報紙與雜誌", "Kranten en tijdschriften" }, new[] { "6022", "商品指南", "型錄", "Catalogi" },
            new[] { "6023", "美食佳饮", "飲食", "Eten en drinken" }, new[] { "6024", "购物", "購物", "Winkelen" },
            new[] { "6025", "贴纸", "貼圖", "Stickers" }, new[] { "6026", "开发者工具", "開發者工具", "Ontwikkelaarstools" },
            new[] { "6027", "图形和设计", "圖形與設計", "Grafisch en ontwerp" },
        };

        /// <summary>
        /// Creates the three genre tables and fills each from Genres in one transaction. INSERT OR
        /// IGNORE on the c_TypeId key lets a rerun skip rows already present instead of failing on
        /// them.
        /// </summary>
        private void Create_TypeName_Tables(SqliteConnection newConn)
        {
            string strErr = string.Empty;
            string[] tables = { "c_TypeName", "c_TypeName_TW", "c_TypeName_NL" };
            using (SqliteTransaction transaction = newConn.BeginTransaction())
            {
                for (int i = 0; i < tables.Length; i++)
                {
                    SqlClass.ExecuteNoneQuery(string.Format("CREATE TABLE IF NOT EXISTS {0} (c_TypeId INTEGER PRIMARY KEY NOT NULL, c_TypeName TEXT NOT NULL)", tables[i]), newConn, null, transaction, ref strErr);
                    foreach (string[] genre in Genres)
                    {
                        // Table index i reads column i + 1 of each Genres row; for example
                        // c_TypeName_NL, at index 2, stores genre[3], so id 6001 gets Weer.
                        SqlClass.ExecuteNoneQuery(string.Format("INSERT OR IGNORE INTO {0} (c_TypeId, c_TypeName) VALUES (@id, @name)", tables[i]), newConn,
                            new SqliteParameter[] { new SqliteParameter("@id", genre[0]), new SqliteParameter("@name", genre[i + 1]) }, transaction, ref strErr);
                    }
                }
                // One commit for all three tables, so the inserts are written together and not row
                // by row.
                transaction.Commit();
            }
        }

        private bool Update_C_SKU_ITEM_Table(SqliteConnection newConn)
        {
            // SQLite table names ignore case, so Sku_ITEM names the SKU_ITEM table.
            String sql = @"ALTER TABLE Sku_ITEM RENAME TO c_SKU_ITEM";
            try
            {
                string strErr = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, newConn, null, null, ref strErr);
                return string.IsNullOrEmpty(strErr);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A read of the shared connection, under connLock.
        /// </summary>
        private DataTable ExecuteSharedSQL(string sql)
        {
            lock (connLock)
            {
                return SqlClass.ExecuteSQL(sql, conn);
            }
        }

        /// <summary>
        /// True when sqlite_master lists a table named SKU_ITEM in the file behind the shared
        /// connection.
        /// </summary>
        private bool IsExistSKU_ITEMTable()
        {
            string strErr = string.Empty;

            string strsql = "select * from sqlite_master where type = 'table' and name = 'SKU_ITEM';";//判断表是否存在

            return SqlClass.CheckExistData(strsql, conn, ref strErr);
        }

        /// <summary>
        /// Reads the stored version string; empty means no row and yields 0.0, while a malformed
        /// string throws out of here into Reload's catch.
        /// </summary>
        private Version Get_DBVersion()
        {
            Version version = new Version("0.0");
            string strValue = Get_DBInfo(DBInfoKey.key_Version);
            if (strValue.Length > 0)
            {
                version = new Version(strValue);
            }
            return version;
        }

        #endregion

        #region Get info from DB

        /// <summary>
        /// Looks up a quameVik_info row by the enum's numeric value, which is also the table key.
        /// Returns the empty string when there is no row or any step throws.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string strValue = string.Empty;
            try
            {
                // ToString("d") gives the enum's decimal value, which is turned into the integer
                // key used in the query.
                string sql = string.Format("SELECT Value FROM quameVik_info WHERE key = {0}", Convert.ToInt32(key.ToString("d")));
                DataTable dataTable = ExecuteSharedSQL(sql);
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    strValue = dataTable.Rows[0][0].ToString();
                }
            }
            catch { }
            return strValue;
        }

        /// <summary>
        /// This form issues an INSERT and is meant for a freshly created file with no key_Version
        /// row. The full version is written, so it compares equal to DBVersion on the next start.
        /// </summary>
        private bool Set_DBVersion(Version version, SqliteConnection newConn)
        {
            return Set_DBInfo(DBInfoKey.key_Version, version.ToString(), newConn);
        }

        private bool Set_DBInfo(DBInfoKey key, string strValue, SqliteConnection newConn)
        {
            bool success = false;
            // With no connection given, the shared conn is used without taking connLock.
            if (newConn == null)
                newConn = conn;
            try
            {
                string strErr = string.Empty;
                // A plain INSERT, so it fails if a row for the key already exists; the UPDATE
                // overload below is meant for existing rows.
                string strcmd = @"INSERT INTO quameVik_info (key, Value) VALUES ({0}, '{1}')";
                string strsql = string.Format(strcmd, Convert.ToInt32(key.ToString("d")), strValue);
                SqlClass.ExecuteNoneQuery(strsql, newConn, null, null, ref strErr);
                success = strErr.Length == 0;
            }
            catch { }
            return success;
        }

        /// <summary>
        /// Stamps the version through the UPDATE form, on the shared connection.
        /// </summary>
        private bool Set_DBVersion(Version version)
        {
            return Set_DBInfo(DBInfoKey.key_Version, version.ToString());
        }


        /// <summary>
        /// Updates an existing row under connLock. With no row for the key nothing is written, yet
        /// the result is still true, because only the error text is checked.
        /// </summary>
        private bool Set_DBInfo(DBInfoKey key, string strValue)
        {
            bool success = false;

            try
            {
                string strErr = string.Empty;
                string strcmd = @"UPDATE quameVik_info SET Value = '{0}' WHERE key = {1}";
                string strsql = string.Format(strcmd, strValue, Convert.ToInt32(key.ToString("d")));
                // Held so the crack thread's version stamp does not run on conn at the same time
                // as a read.
                lock (connLock)
                {
                    SqlClass.ExecuteNoneQuery(strsql, conn, null, null, ref strErr);
                }

                success = strErr.Length == 0;
            }
            catch { }
            return success;
        }

        /// <summary>
        /// Maps lang, lower-cased, to a genre table and returns the name for genreid, or the empty
        /// string when no row matches. A null lang throws from ToLower, outside any catch.
        /// </summary>
        public string Get_GenreText_by_GenreId(string genreid, string lang)
        {
            string strGenre = string.Empty;

            string table;
            switch (lang.ToLower())
            {
                case "zh_cn":
                    table = "c_TypeName";
                    break;
                // en and any unlisted code read c_TypeName, the same table as zh_cn.
                case "en":
                    table = "c_TypeName";
                    break;
                case "zh_tw":
                    table = "c_TypeName_TW";
                    break;
                case "nl":
                    table = "c_TypeName_NL";
                    break;
                default:
                    table = "c_TypeName";
                    break;
            }

            // The id is escaped by ReplaceSqlStr but left unquoted, so it is compared as a number;
            // for example 6014 with zh_tw reads 遊戲 from c_TypeName_TW.
            string strsql = string.Format("SELECT c_TypeName FROM {0} WHERE c_TypeId = {1}", table, SqlClass.ReplaceSqlStr(genreid));
            DataTable dtInfo = ExecuteSharedSQL(strsql);
            if (dtInfo != null && dtInfo.Rows.Count > 0)
            {
                strGenre = Common.GetValue(dtInfo.Rows[0][0], string.Empty);
            }

            return strGenre;
        }

        /// <summary>
        /// Turns Soft_info rows into PackageInfo objects keyed by the lower-cased PackagePath. A
        /// row that throws while being converted is skipped. Null columns fall back to the defaults
        /// given to Common.GetValue.
        /// </summary>
        private Dictionary<string, PackageInfo> GetPackageInfoData(DataTable dtInfo)
        {
            Dictionary<string, PackageInfo> packagelist = new Dictionary<string, PackageInfo>();
            if (dtInfo != null && dtInfo.Rows.Count > 0)
            {
                foreach (DataRow row in dtInfo.Rows)
                {
                    try
                    {
                        // UIDeviceFamily defaults to -1, which the mapper turns into Unknow;
                        // CrackedInfo defaults to -1 and SoftWatchState to 1, cast straight to
                        // their enums.
                        PackageInfo package = new PackageInfo();
                        package.PackagePath = Common.GetValue(row["PackagePath"], string.Empty);
                        package.FileSize = Common.GetValue(row["FileSize"], 0L);
                        package.LastModifyDate = Common.GetValue(row["LastModifyDate"], DateTime.MinValue);
                        package.PackageType = (PackageType)Common.GetValue(row["PackageType"], 0);
                        package.PinyinSort = Common.GetValue(row["PinyinSort"], string.Empty);

                        package.Name = Common.GetValue(row["Name"], string.Empty);
                        package.Version = Common.GetValue(row["Version"], string.Empty);
                        package.Identifier = Common.GetValue(row["Identifier"], string.Empty);

                        package.Description = Common.GetValue(row["Description"], string.Empty);
                        package.AppIconUrl = Common.GetValue(row["AppIconUrl"], string.Empty);
                        package.AppleId = Common.GetValue(row["AppleId"], string.Empty);
                        package.ArtistName = Common.GetValue(row["ArtistName"], string.Empty);
                        package.ArtistId = Common.GetValue(row["ArtistId"], string.Empty);
                        package.Genre = Common.GetValue(row["Genre"], string.Empty);
                        package.GenreId = Common.GetValue(row["GenreId"], string.Empty);
                        package.ItemId = Common.GetValue(row["ItemId"], string.Empty);
                        package.Price = Common.GetValue(row["Price"], string.Empty);
                        package.MinimumOSVersion = Common.GetValue(row["MinimumOSVersion"], string.Empty);
                        package.UIDeviceFamily = GetUIDeviceFamilyfrom_C_UIDeviceFamily(Common.GetValue(row["UIDeviceFamily"], -1));
                        package.PurchaseDate = Common.GetValue(row["PurchaseDate"], DateTime.MinValue);
                        package.CrackedInfo = (CrakedInfo)Common.GetValue(row["CrackedInfo"], -1);

                        package.ExecutableName = Common.GetValue(row["ExecutableName"], NOVALUE);
                        package.UrlSchemes = Common.GetValue(row["UrlSchemes"], NOVALUE);

                        package.SoftWatchState = (SoftWatchState)Common.GetValue(row["SoftWatchState"], 1);

                        package.VersionNumber = Common.GetValue(row["VersionNumber"], 0L);
                        package.StoreId = Common.GetValue(row["StoreId"], NOVALUE);
                        package.VersionId = Common.GetValue(row["VersionId"], -1);

                        // An unnamed package takes its file name without extension, so
                        // D:/ipa/Sample.ipa is shown as Sample.
                        if (package.Name.Length == 0)
                        {
                            package.Name = Path.GetFileNameWithoutExtension(package.PackagePath);
                        }

                        // Paths that differ only in case share a key; the first row read is kept
                        // and later ones are dropped.
                        if (!packagelist.ContainsKey(package.PackagePath.ToLower()))
                        {
                            packagelist.Add(package.PackagePath.ToLower(), package);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            return packagelist;
        }

        /// <summary>
        /// Returns stored packages filtered on device family and watch state, built by
        /// GetPackageInfoData.
        /// </summary>
        public Dictionary<string, PackageInfo> Get_AllSoft_info(SoftWatchState state, bool isApk)
        {
            Dictionary<string, PackageInfo> packagelist = new Dictionary<string, PackageInfo>();
            string strsql = "SELECT * FROM Soft_info WHERE {0}";
            // Stored family 3 is what GetUIDeviceFamilyIntfromC_UIDeviceFamily writes for enum
            // value 0; isApk picks rows with that value, and false picks every other row.
            if (isApk)
            {
                strsql = string.Format(strsql, string.Format("UIDeviceFamily IN ({0})", 3));
            }
            else
            {
                strsql = string.Format(strsql, string.Format("UIDeviceFamily NOT IN ({0})", 3));
            }
            strsql += @" AND SoftWatchState IN (";
            // Only these four flags are turned into values; each one set in state adds its integer
            // and a comma. For example, FolderWatch | UserAdd with isApk false gives WHERE
            // UIDeviceFamily NOT IN (3) AND SoftWatchState IN (FolderWatch value, UserAdd value).
            if ((state & SoftWatchState.FileNotExist) == SoftWatchState.FileNotExist)
            {
                strsql += string.Format(@"{0},", Convert.ToInt32(SoftWatchState.FileNotExist));
            }
            if ((state & SoftWatchState.FolderWatch) == SoftWatchState.FolderWatch)
            {
                strsql += string.Format(@"{0},", Convert.ToInt32(SoftWatchState.FolderWatch));
            }
            if ((state & SoftWatchState.UserAdd) == SoftWatchState.UserAdd)
            {
                strsql += string.Format(@"{0},", Convert.ToInt32(SoftWatchState.UserAdd));
            }
            if ((state & SoftWatchState.UserRemove) == SoftWatchState.UserRemove)
            {
                strsql += string.Format(@"{0},", Convert.ToInt32(SoftWatchState.UserRemove));
            }
            // Drops the trailing comma left by the last flag before closing the list.
            strsql = strsql.TrimEnd(",".ToCharArray()) + ")";
            DataTable dtInfo = ExecuteSharedSQL(strsql);
            packagelist = GetPackageInfoData(dtInfo);

            return packagelist;
        }

        /// <summary>
        /// Stored value for a device family: iPhone 1, iPad 2, an enum value of 0 gives 3, and any
        /// other value gives 0.
        /// </summary>
        private int GetUIDeviceFamilyIntfromC_UIDeviceFamily(UIDeviceFamily type)
        {
            int ivalue = 0;
            switch (type)
            {
                case UIDeviceFamily.iPhone:
                    ivalue = 1;
                    break;
                case UIDeviceFamily.iPad:
                    ivalue = 2;
                    break;
                default:
                    // Reached for every value other than iPhone and iPad; only the one equal to
                    // zero gets 3.
                    if (type == 0)
                    {
                        ivalue = 3;
                    }
                    break;
            }
            return ivalue;
        }

        /// <summary>
        /// Reverse of the mapping above for 1, 2 and 3; any other stored number, including 0 and
        /// the -1 read default, gives Unknow.
        /// </summary>
        private UIDeviceFamily GetUIDeviceFamilyfrom_C_UIDeviceFamily(int uiDeviceFamily)
        {
            UIDeviceFamily uiFamily = UIDeviceFamily.Unknow;
            switch (uiDeviceFamily)
            {
                case 1:
                    uiFamily = UIDeviceFamily.iPhone;
                    break;
                case 2:
                    uiFamily = UIDeviceFamily.iPad;
                    break;
                case 3:
                    uiFamily = UIDeviceFamily.iPhoneAndiPad;
                    break;
            }
            return uiFamily;
        }

        #endregion

        #region Insert or Update soft info

        /// <summary>
        /// Wraps one package in a list so the batch path below handles it.
        /// </summary>
        public bool Insert_soft_info(PackageInfo info)
        {
            List<PackageInfo> packagelist = new List<PackageInfo>();
            packagelist.Add(info);
            return Insert_soft_info(packagelist);
        }

        /// <summary>
        /// Writes packages with INSERT OR REPLACE through a private connection and then adds their
        /// sku rows. Returns false if any batch reported an error or an exception was thrown. A
        /// failed batch does not stop later batches.
        /// </summary>
        public bool Insert_soft_info(List<PackageInfo> listPackageInfo)
        {
            bool success = true;
            SqliteTransaction trans = null;
            // A separate connection per call, so these writes do not take connLock or touch the
            // shared conn.
            SqliteConnection conncmd = SqlClass.CreateConnectionFromFile(strDataBasePath);
            try
            {
                int cmdcnt = 0;
                string strErr = string.Empty;
                StringBuilder sb = new StringBuilder(1024);
                string strtempcmd = @"INSERT OR REPLACE INTO Soft_info (PackagePath, FileSize, LastModifyDate, Name,
                                        Version, Identifier, Description, AppIconUrl, AppleId, ArtistName, 
                                        ArtistId, Genre, GenreId, ItemId, Price, MinimumOSVersion,UIDeviceFamily,
                                        PackageType, PurchaseDate, PinyinSort, CrackedInfo,ExecutableName,UrlSchemes,SoftWatchState,VersionNumber,StoreId,VersionId)
                                        VALUES ('{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}','{9}', '{10}', '{11}','{12}','{13}','{14}','{15}',{16},{17},'{18}','{19}',{20},'{21}','{22}',{23},{24},'{25}','{26}');";
                foreach (PackageInfo package in listPackageInfo)
                {
                    // A missing VersionNumber is worked out from the Version text and saved back
                    // on the caller's object, which keeps it after the call.
                    if (package.VersionNumber == 0L)
                    {
                        package.VersionNumber = VersionFormation.FormatVersion(package.Version);
                    }
                    cmdcnt++;
                    sb.Append(string.Format(strtempcmd,
                        SqlClass.ReplaceSqlStr(package.PackagePath), package.FileSize, SqlClass.ReplaceSqlStr(package.LastModifyDate.ToString("yyyy-MM-dd HH:mm:ss")),
                        SqlClass.ReplaceSqlStr(package.Name),
                        SqlClass.ReplaceSqlStr(package.Version),
                        SqlClass.ReplaceSqlStr(package.Identifier),
                        SqlClass.ReplaceSqlStr(package.Description),
                        SqlClass.ReplaceSqlStr(package.AppIconUrl),
                        SqlClass.ReplaceSqlStr(package.AppleId),
                        SqlClass.ReplaceSqlStr(package.ArtistName),
                        SqlClass.ReplaceSqlStr(package.ArtistId),
                        SqlClass.ReplaceSqlStr(package.Genre),
                        SqlClass.ReplaceSqlStr(package.GenreId),
                        SqlClass.ReplaceSqlStr(package.ItemId),
                        SqlClass.ReplaceSqlStr(package.Price),
                        SqlClass.ReplaceSqlStr(package.MinimumOSVersion),
                        GetUIDeviceFamilyIntfromC_UIDeviceFamily(package.UIDeviceFamily),
                        Convert.ToInt32(package.PackageType),
                        SqlClass.ReplaceSqlStr(package.PurchaseDate.ToString("yyyy-MM-dd HH:mm:ss")),
                        SqlClass.ReplaceSqlStr(package.PinyinSort),
                        Convert.ToInt32(package.CrackedInfo),
                        SqlClass.ReplaceSqlStr(package.ExecutableName),
                        SqlClass.ReplaceSqlStr(package.UrlSchemes),
                        Convert.ToInt32(package.SoftWatchState),
                        package.VersionNumber,
                        SqlClass.ReplaceSqlStr(package.StoreId),
                        SqlClass.ReplaceSqlStr(package.VersionId.ToString())
                        ));

                    // Each 100 statements run as one multi-statement command in a transaction; for
                    // example 250 packages are written as batches of 100, 100 and 50.
                    if (cmdcnt == 100)
                    {
                        trans = conncmd.BeginTransaction();
                        SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                        // A failed batch is rolled back alone and logged with its SQL; clearing
                        // strErr keeps that error from being counted against the next batch, while
                        // success stays false.
                        if (strErr.Length > 0)
                        {
                            trans.Rollback();
                            Common.LogException("sqlerror:" + strErr + "\r\n" + sb.ToString());
                            success = false;
                            strErr = string.Empty;
                        }
                        else
                        {
                            trans.Commit();
                        }
                        cmdcnt = 0;
                        sb.Length = 0;
                    }
                }
                // Writes whatever is left after the last full batch of 100.
                if (cmdcnt > 0)
                {
                    trans = conncmd.BeginTransaction();
                    SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                    if (strErr.Length > 0)
                    {
                        trans.Rollback();
                        Common.LogException("sqlerror:" + strErr + "\r\n" + sb.ToString());
                        success = false;
                        strErr = string.Empty;
                    }
                    else
                    {
                        trans.Commit();
                    }
                }

                success = success && strErr.Length == 0;
            }
            catch
            {
                success = false;
            }
            // Only the most recent transaction object is still held here; earlier ones were
            // committed or rolled back.
            if (trans != null)
            {
                trans.Dispose();
            }
            // The private connection is closed only if it is still open, whether or not the writes
            // succeeded.
            if (conncmd != null && conncmd.State == ConnectionState.Open)
            {
                conncmd.Close();
                conncmd.Dispose();
                conncmd = null;
            }

            // Runs even if the Soft_info writes failed, and its result does not change the return
            // value.
            Insert_SKU_ITEM(listPackageInfo, true);

            return success;
        }

        /// <summary>
        /// Same statement, batching and sku follow-up as Insert_soft_info. CrackCheckProc uses it
        /// to save the rechecked crack states.
        /// </summary>
        public bool Update_soft_info(List<PackageInfo> listPackageInfo)
        {
            bool success = true;
            SqliteTransaction trans = null;
            SqliteConnection conncmd = SqlClass.CreateConnectionFromFile(strDataBasePath);
            try
            {
                int cmdcnt = 0;
                string strErr = string.Empty;
                StringBuilder sb = new StringBuilder(1024);
                string strtempcmd = @"INSERT OR REPLACE INTO Soft_info (PackagePath, FileSize, LastModifyDate, Name,
                                        Version, Identifier, Description, AppIconUrl, AppleId, ArtistName, 
                                        ArtistId, Genre, GenreId, ItemId, Price, MinimumOSVersion,UIDeviceFamily,
                                        PackageType, PurchaseDate, PinyinSort, CrackedInfo,ExecutableName,UrlSchemes,SoftWatchState,VersionNumber,StoreId,VersionId)
                                        VALUES ('{0}', {1}, '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}','{9}', '{10}', '{11}','{12}','{13}','{14}','{15}',{16},{17},'{18}','{19}',{20},'{21}','{22}',{23},{24},'{25}','{26}');";
                foreach (PackageInfo package in listPackageInfo)
                {
                    if (package.VersionNumber == 0L)
                    {
                        package.VersionNumber = VersionFormation.FormatVersion(package.Version);
                    }
                    cmdcnt++;
                    sb.Append(string.Format(strtempcmd,
                        SqlClass.ReplaceSqlStr(package.PackagePath), package.FileSize, SqlClass.ReplaceSqlStr(package.LastModifyDate.ToString("yyyy-MM-dd HH:mm:ss")),
                        SqlClass.ReplaceSqlStr(package.Name),
                        SqlClass.ReplaceSqlStr(package.Version),
                        SqlClass.ReplaceSqlStr(package.Identifier),
                        SqlClass.ReplaceSqlStr(package.Description),
                        SqlClass.ReplaceSqlStr(package.AppIconUrl),
                        SqlClass.ReplaceSqlStr(package.AppleId),
                        SqlClass.ReplaceSqlStr(package.ArtistName),
                        SqlClass.ReplaceSqlStr(package.ArtistId),
                        SqlClass.ReplaceSqlStr(package.Genre),
                        SqlClass.ReplaceSqlStr(package.GenreId),
                        SqlClass.ReplaceSqlStr(package.ItemId),
                        SqlClass.ReplaceSqlStr(package.Price),
                        SqlClass.ReplaceSqlStr(package.MinimumOSVersion),
                        GetUIDeviceFamilyIntfromC_UIDeviceFamily(package.UIDeviceFamily),
                        Convert.ToInt32(package.PackageType),
                        SqlClass.ReplaceSqlStr(package.PurchaseDate.ToString("yyyy-MM-dd HH:mm:ss")),
                        SqlClass.ReplaceSqlStr(package.PinyinSort),
                        Convert.ToInt32(package.CrackedInfo),
                        SqlClass.ReplaceSqlStr(package.ExecutableName),
                        SqlClass.ReplaceSqlStr(package.UrlSchemes),
                        Convert.ToInt32(package.SoftWatchState),
                        package.VersionNumber,
                        SqlClass.ReplaceSqlStr(package.StoreId),
                        SqlClass.ReplaceSqlStr(package.VersionId.ToString())
                        ));

                    // A failed full batch is rolled back, logged and cleared, with success set to
                    // false, and the loop goes on.
                    if (cmdcnt == 100)
                    {
                        trans = conncmd.BeginTransaction();
                        SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                        if (strErr.Length > 0)
                        {
                            trans.Rollback();
                            Common.LogException("sqlerror:" + strErr + "\r\n" + sb.ToString());
                            success = false;
                            strErr = string.Empty;
                        }
                        else
                        {
                            trans.Commit();
                        }
                        cmdcnt = 0;
                        sb.Length = 0;
                    }
                }
                if (cmdcnt > 0)
                {
                    trans = conncmd.BeginTransaction();
                    SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                    // On failure the error text is left set here, which the check below turns into
                    // a false result.
                    if (strErr.Length > 0)
                    {
                        trans.Rollback();
                        Common.LogException("sqlerror:" + strErr + "\r\n" + sb.ToString());
                    }
                    else
                    {
                        trans.Commit();
                    }
                }

                success = success && strErr.Length == 0;
            }
            catch
            {
                success = false;
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conncmd != null && conncmd.State == ConnectionState.Open)
            {
                conncmd.Close();
                conncmd.Dispose();
                conncmd = null;
            }

            Insert_SKU_ITEM(listPackageInfo, true);

            return success;
        }

        /// <summary>
        /// Forwards to the list overload; the flag is not read.
        /// </summary>
        private bool Insert_SKU_ITEM(List<PackageInfo> listPackageInfo, bool bInsert)
        {
            return Insert_SKU_ITEM(listPackageInfo);
        }

        /// <summary>
        /// Wraps one path in a list for the batch overload.
        /// </summary>
        public bool Update_SoftInfo_Status(SoftWatchState state, string filePath)
        {
            List<string> paths = new List<string>();
            paths.Add(filePath);
            return Update_SoftInfo_Status(state, paths);
        }

        /// <summary>
        /// 更新文件状态
        /// </summary>
        public bool Update_SoftInfo_Status(SoftWatchState state, List<string> lstPaths)
        {
            // Sets one watch state on every listed path with per-path UPDATEs in batches of 100. A
            // path with no row changes nothing and is not an error.
            bool success = true;
            SqliteTransaction trans = null;
            SqliteConnection conncmd = SqlClass.CreateConnectionFromFile(strDataBasePath);
            try
            {
                string strErr = string.Empty;
                string strcmd = @"UPDATE Soft_info SET SoftWatchState = {0} WHERE PackagePath='{1}';";
                StringBuilder sb = new StringBuilder();
                int cmdcnt = 0;
                foreach (string path in lstPaths)
                {
                    cmdcnt++;
                    sb.Append(string.Format(strcmd, Convert.ToInt32(state), SqlClass.ReplaceSqlStr(path)));

                    // Same batch handling as the package writers: a failed full batch is rolled
                    // back, logged and cleared, and the loop continues.
                    if (cmdcnt == 100)
                    {
                        trans = conncmd.BeginTransaction();
                        SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                        if (strErr.Length > 0)
                        {
                            trans.Rollback();
                            Common.LogException("sqlerror:" + strErr + "\r\n" + sb.ToString());
                            success = false;
                            strErr = string.Empty;
                        }
                        else
                        {
                            trans.Commit();
                        }
                        cmdcnt = 0;
                        sb.Length = 0;
                    }
                }
                if (cmdcnt > 0)
                {
                    trans = conncmd.BeginTransaction();
                    SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                    if (strErr.Length > 0)
                    {
                        trans.Rollback();
                        Common.LogException("sqlerror:" + strErr + "\r\n" + sb.ToString());
                    }
                    else
                    {
                        trans.Commit();
                    }
                }
                success = success && strErr.Length == 0;
            }
            catch (Exception e)
            {
                // An exception is logged together with every path in the request.
                Common.LogException(e.ToString() + "\r\n" + string.Join("\r\n", lstPaths.ToArray()), "Update_SoftInfo_Status");
                success = false;
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conncmd != null && conncmd.State == ConnectionState.Open)
            {
                conncmd.Close();
                conncmd.Dispose();
                conncmd = null;
            }

            return success;
        }

        #endregion

        #region Optimization Scheme For Ipa

        /// <summary>
        /// 根据SKU搜索商品信息
        /// </summary>
        public PackageInfo Get_SKU_ITEM(string strIdentify)
        {
            // Finds the stored lookup for a sku in SKU_ITEM. Returns null when there is no row or
            // an exception occurs.
            PackageInfo package = null;
            try
            {
                // The sku is escaped and quoted; SKU_ITEM has no unique key, so several rows may
                // match.
                string strsql = string.Format("Select * from SKU_ITEM WHERE sku='{0}'", SqlClass.ReplaceSqlStr(strIdentify));
                DataTable dtInfo = ExecuteSharedSQL(strsql);
                if (dtInfo != null && dtInfo.Rows.Count > 0)
                {
                    package = new PackageInfo();
                    // Each row overwrites the same object, and the loop stops at the first row
                    // whose four fields are all non-empty; if none is complete, the last row's
                    // values remain.
                    foreach (DataRow row in dtInfo.Rows)
                    {
                        package.Identifier = Common.GetValue(row["Sku"], string.Empty);
                        package.ItemId = Common.GetValue(row["ITEM_ID"], string.Empty);
                        package.GenreId = Common.GetValue(row["GenreId"], string.Empty);
                        package.Genre = Common.GetValue(row["Genre"], string.Empty);
                        if (!string.IsNullOrEmpty(package.Identifier)
                            && !string.IsNullOrEmpty(package.ItemId)
                            && !string.IsNullOrEmpty(package.GenreId)
                            && !string.IsNullOrEmpty(package.Genre))
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Get_SKU_ITEM:" + e.Message);
            }
            return package;
        }

        /// <summary>
        /// 插入skuid itemid曲库
        /// </summary>
        public bool Insert_SKU_ITEM(string sku, string itemID, string strGenreId, string strGenre)
        {
            // Packs the four values into a PackageInfo so the batch writer can store them.
            List<PackageInfo> items = new List<PackageInfo>();
            PackageInfo info = new PackageInfo();
            info.Identifier = sku;
            info.ItemId = itemID;
            info.GenreId = strGenreId;
            info.Genre = strGenre;
            items.Add(info);
            return Insert_SKU_ITEM(items);
        }

        /// <summary>
        /// 批更新IPA sku信息至数据库
        /// </summary>
        public bool Insert_SKU_ITEM(List<PackageInfo> lstInfo)
        {
            // Appends lookup rows to SKU_ITEM through a private connection in transactions of 100
            // statements. Since the table has no unique constraint, INSERT OR REPLACE acts as a
            // plain insert here.
            bool success = true;
            SqliteTransaction trans = null;
            SqliteConnection conncmd = SqlClass.CreateConnectionFromFile(strDataBasePath);
            try
            {
                int cmdcnt = 0;
                string strErr = string.Empty;
                StringBuilder sb = new StringBuilder(1024);
                string strtempcmd = @"INSERT OR REPLACE INTO SKU_ITEM(sku,ITEM_ID,GenreId,Genre) VALUES ('{0}','{1}','{2}','{3}');";
                foreach (PackageInfo info in lstInfo)
                {
                    // Entries that are null or have no Identifier are skipped and do not count
                    // toward a batch.
                    if (info == null || string.IsNullOrEmpty(info.Identifier))
                        continue;

                    cmdcnt++;
                    sb.Append(string.Format(strtempcmd, SqlClass.ReplaceSqlStr(info.Identifier), SqlClass.ReplaceSqlStr(info.ItemId), SqlClass.ReplaceSqlStr(info.GenreId), SqlClass.ReplaceSqlStr(info.Genre)));

                    if (cmdcnt == 100)
                    {
                        trans = conncmd.BeginTransaction();
                        SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                        // Each batch is committed whatever error text came back; only strErr as it
                        // stands after the final call decides the result.
                        trans.Commit();
                        cmdcnt = 0;
                        sb.Length = 0;
                    }
                }
                if (cmdcnt > 0)
                {
                    trans = conncmd.BeginTransaction();
                    SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                    trans.Commit();
                }
                success = strErr.Length == 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Insert_SKU_ITEM:" + e.Message);
                success = false;
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conncmd != null && conncmd.State == ConnectionState.Open)
            {
                conncmd.Close();
                conncmd.Dispose();
                conncmd = null;
            }
            return success;

        }

        #endregion

        #region Delete Soft Info

        /// <summary>
        /// Deletes Soft_info rows by exact PackagePath in batches of 100, each batch committed in
        /// its own transaction. A path with no row deletes nothing. The result follows strErr after
        /// the last call, or false on an exception.
        /// </summary>
        public bool Delete_soft_info(List<string> packagepaths)
        {
            bool success = true;
            SqliteTransaction trans = null;
            SqliteConnection conncmd = SqlClass.CreateConnectionFromFile(strDataBasePath);

            try
            {
                int cmdcnt = 0;
                string strErr = string.Empty;
                StringBuilder sb = new StringBuilder(1024);
                string strtempcmd = @"DELETE FROM Soft_info WHERE PackagePath = '{0}'; ";
                foreach (string path in packagepaths)
                {
                    cmdcnt++;
                    sb.Append(string.Format(strtempcmd, SqlClass.ReplaceSqlStr(path)));

                    if (cmdcnt == 100)
                    {
                        trans = conncmd.BeginTransaction();
                        SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                        trans.Commit();
                        cmdcnt = 0;
                        sb.Length = 0;
                    }
                }
                if (cmdcnt > 0)
                {
                    trans = conncmd.BeginTransaction();
                    SqlClass.ExecuteNoneQuery(sb.ToString(), conncmd, null, trans, ref strErr);
                    trans.Commit();
                }
                success = strErr.Length == 0;
            }
            catch
            {
                success = false;
            }
            if (trans != null)
            {
                trans.Dispose();
            }
            if (conncmd != null && conncmd.State == ConnectionState.Open)
            {
                conncmd.Close();
                conncmd.Dispose();
                conncmd = null;
            }
            return success;
        }

        #endregion

        #region CrackCheck

        /// <summary>
        /// Background thread started by the 2.8.1 migration; kept so a second start while it runs
        /// is refused.
        /// </summary>
        private Thread m_CrackCheckThread;

        /// <summary>
        /// Starts the recheck unless a previous thread exists and has not stopped, so a later
        /// Reload during a run does not start a second one.
        /// </summary>
        private void CreateCrackThreadQueue()
        {
            if (m_CrackCheckThread != null && m_CrackCheckThread.ThreadState != ThreadState.Stopped)
            {
                return;
            }
            m_CrackCheckThread = new Thread(CrackCheckProc);
            // Background, so a recheck still running does not keep the process alive at exit.
            m_CrackCheckThread.IsBackground = true;
            m_CrackCheckThread.Start();
        }
        /// <summary>
        /// Rechecks packages stored as cracked, saves those whose state changed, raises
        /// UpdatedCrack for each, then stamps DBVersion. An exception is logged and skips the
        /// stamp, so the migration runs again on the next Reload.
        /// </summary>
        private void CrackCheckProc()
        {
            try
            {
                // Non-apk packages in the OriginalExsit or FolderWatch state, built from the flags
                // Get_AllSoft_info translates.
                Dictionary<string, PackageInfo> packagelist = Get_AllSoft_info(SoftWatchState.OriginalExsit | SoftWatchState.FolderWatch, false);
                if (packagelist != null && packagelist.Count > 0)
                {
                    List<PackageInfo> lstInfo = new List<PackageInfo>();
                    foreach (PackageInfo package in packagelist.Values)
                    {
                        // Only packages currently marked Craked are rechecked; the rest are
                        // skipped.
                        if (package.CrackedInfo != CrakedInfo.Craked)
                            continue;

                        // A package whose new result is still Craked is left out, so only changed
                        // states are written and announced.
                        CrakedInfo cracked = Utility.CheckIPAFileIsCracked(package, true);
                        if (cracked != CrakedInfo.Craked)
                        {
                            package.CrackedInfo = cracked;
                            lstInfo.Add(package);
                            // Raised on this thread before the batch below is saved, so a handler
                            // that reads the database may still see the old value.
                            if (m_UpdatedCrackHandler != null)
                            {
                                m_UpdatedCrackHandler(this, new PackageUpdatedArgs(package));
                            }
                        }
                    }

                    if (lstInfo.Count > 0)
                    {
                        // Writes all changes in one call through Update_soft_info, which also adds
                        // the sku rows.
                        Update_soft_info(lstInfo);
                        lstInfo.Clear();
                    }
                }
                // Reached even when no package was checked or changed; this UPDATE finishes the
                // 2.8.1 migration.
                Set_DBVersion(DBVersion);
            }
            catch (Exception ex)
            {
                // Failures are logged with the method name.
                Common.LogException(ex.ToString(), "CrackCheckProc");
            }
        }
        #endregion
    }
}
