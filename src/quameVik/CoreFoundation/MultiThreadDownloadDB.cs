/*
 * Stores resumable download tasks in one SQLite file in the documents folder, and turns its rows
 * into MultiThreadDownloadItemInfo objects and back. GetInstance builds the single instance, which
 * makes sure the folder exists and opens the shared connection. If the BreakPointItems table is
 * missing, the tables are rebuilt, and older schemas are upgraded using the version row kept in
 * DBInfo. Every later query, insert, update and delete builds SQL text and runs it through
 * SqlClass on that shared connection. Batch updates and deletes are sent in groups of
 * BreakPointOffsetIndex statements, and dates are stored as whole seconds counted from
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web;
using System.Data;
using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
    public class MultiThreadDownloadDB : IDisposable
    {


        /// <summary>
        /// Batch size for Delete_Task and Update_Task: their statements run whenever this many have
        /// piled up, so 65 tasks run as 30, 30, then 5.
        /// </summary>
        private readonly int BreakPointOffsetIndex = 30;
        /// <summary>
        /// Built by plain concatenation onto Folder.DocumentFolder; CreateConnection and Create_db
        /// both open this same file.
        /// </summary>
        private readonly string DBFilePath = Folder.DocumentFolder + "//MultiDownloadDB.db"; /////断点基址数据库路径
        /// <summary>
        /// The one connection every query and write in this class goes through; CreateConnection
        /// replaces it and Dispose closes it.
        /// </summary>
        private SqliteConnection _DbConnection = null;/////sql sqlce 连接对象
        /// <summary>
        /// Schema version this code expects. New files get it written by Create_db, and
        /// CheckDataMaintance upgrades any file whose stored version is lower. It is stored as
        /// major.minor text, e.g. "2.2".
        /// </summary>
        private Version _dbVerion = new Version("2.2");///////数据库表版本

        #region 单例
        /// <summary>
        /// Private, so the only way to get an instance is GetInstance.
        /// </summary>
        private MultiThreadDownloadDB()
        {
            // The folder has to exist before CreateConnection, because the database file may be
            // created inside it.
            Folder.CheckFolder(Folder.DocumentFolder);

            this.CreateConnection();
        }

        private static MultiThreadDownloadDB _instance = null;
        private static readonly object _instanceLock = new object();

        /// <summary>
        /// 断点数据库
        /// </summary>
        /// <returns></returns>
        public static MultiThreadDownloadDB GetInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each opening a connection.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    if (_instance == null)
                        _instance = new MultiThreadDownloadDB();
                }
            }
            return _instance;
        }
        #endregion

        /// <summary>
        /// Closes the shared connection only when it is open.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this._DbConnection != null && this._DbConnection.State == ConnectionState.Open)
                {
                    _DbConnection.Close();
                }
            }
            catch (Exception ex)
            {
                // A failure while closing is logged and not rethrown, so Dispose never throws from
                // Close.
                Common.Log(ex.Message, "Dispose");
            }
        }


        #region helper

        /// <summary>
        /// 检查数据维护
        /// </summary>
        private void CheckDataMaintance()
        {
            // A file that has BreakPointItems but no DBInfo gets DBInfo created here first, so the
            // version lookup below has a table to read.
            if (!this.check_DBInfoTableExists())
            {
                /// table  dbinfo not exists:
                this.add_DBInfoTable(_DbConnection);
            }

            // With no version row, this comes back as 1.0. That is below 2.2, but
            // add_or_alter_Table_by_version has no case for 1.0, so such a file stays unchanged
            // and its version is not rewritten.
            Version ver = get_DBInfo_Version();
            // Example: a stored "2.1" compared with 2.2 is negative, so the upgrade runs; a stored
            // "2.2" compares as 0 and nothing happens.
            if (ver.CompareTo(_dbVerion) < 0)
            {
                if (this.add_or_alter_Table_by_version(ver))
                {
                    // The version is written only after the ALTER step reports success, so a
                    // failed upgrade is tried again on the next start.
                    this.update_DBINFO_version(_dbVerion);
                }
            }
        }

        /// <summary>
        /// 数据库表是否存在
        /// </summary>
        /// <param name="a_tableName">数据表名称</param>
        /// <returns></returns>
        private bool check_database_table_exists(string a_tableName)
        {
            string outPut = string.Empty;
            // sqlite_master lists the schema's objects, so a row named after the table means the
            // table exists; the name is placed straight into the query text.
            string strSql = string.Format("select name from sqlite_master where type='table' and name='{0}'", a_tableName);
            return SqlClass.CheckExistData(strSql, _DbConnection, ref outPut);
        }

        /// <summary>
        /// 创建数据库连接
        /// </summary>
        private bool CreateConnection()
        {
            // Steps run in this order: create the file if absent, close any earlier connection,
            // open a new one, rebuild tables if BreakPointItems is gone, then upgrade. Returns
            // false only when one of these throws, and the exception is logged.
            bool isSuccess = false;

            try
            {
                if (!File.Exists(DBFilePath))
                {
                    // Create_db uses its own short-lived connection and closes it, so the file,
                    // both tables and the version row exist before the shared connection opens.
                    this.Create_db(DBFilePath);
                }

                if (_DbConnection != null && _DbConnection.State == ConnectionState.Open)
                {
                    _DbConnection.Close();
                }

                _DbConnection = SqlClass.CreateConnectionFromFile(DBFilePath);

                // If DBInfo already exists in this file, its CREATE TABLE step inside Create_db
                // just reports false. Create_db still goes on to create BreakPointItems.
                if (_DbConnection != null && (!check_database_table_exists("BreakPointItems")))
                {
                    ////未找到，系统可能被破坏，需重新创建数据库，以便保障程序正常运行
                    this.Create_db(DBFilePath);
                }

                // Runs on every start, including right after Create_db; a fresh file already holds
                // version 2.2, so no ALTER is issued.
                this.CheckDataMaintance();

                isSuccess = true;
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "CreateConnection");
            }
            return isSuccess;
        }

        /// <summary>
        /// Success means SqlClass left outPut empty. Any exception is written to the console and
        /// counts as failure.
        /// </summary>
        private bool execute_Nounquery(string strsql, SqliteConnection conn)
        {
            try
            {
                string outPut = string.Empty;
                SqlClass.ExecuteNoneQuery(strsql, conn, null, null, ref outPut);
                return string.IsNullOrEmpty(outPut);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// 创建断点下载表
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private bool add_MultiThreadDownloadTable(SqliteConnection conn)
        {
            // Tag and Ver are already in this column list, so a newly created file matches schema
            // 2.2. The mpi and identifier columns hold Packageinfo and Identifier.
            string strSql = @"CREATE TABLE BreakPointItems(TaskId integer ,TotalBytes integer ,ReceivingBytes integer, Class integer ,Type integer ,Status integer ,CreatedTime integer ,CompletedTime integer ,Sort integer ,AppName varchar(256),FileName varchar(256) ,SavePath varchar(512),FileUrl varchar(1500) ,SourceUrl varchar(1500),Tag varchar(512),Ver varchar(512), mpi varchar(512) , identifier varchar(512) );";
            return this.execute_Nounquery(strSql, conn);
        }

        private bool add_DBInfoTable(SqliteConnection conn)
        {
            // Key/value pairs; Key holds the integer value of a DBInfoKey member.
            string strSql = @"CREATE TABLE DBInfo(Key integer , Value varchar(256));";
            return this.execute_Nounquery(strSql, conn);
        }

        /// <summary>
        /// 创建数据库文件及表
        /// </summary>
        /// <param name="dbFile"></param>
        /// <returns></returns>
        private bool Create_db(string dbFile)
        {
            // isSuccess is set to true once the connection closes, so the result only says whether
            // an exception was thrown, not how each CREATE step went.
            bool isSuccess = false;

            try
            {
                SqliteConnection conn = SqlClass.CreateConnectionFromFile(dbFile);
                isSuccess = this.add_DBInfoTable(conn);
                isSuccess = this.add_MultiThreadDownloadTable(conn) && isSuccess;
                // The version row goes in through the temporary connection, before that connection
                // is closed.
                this.add_DBINFO_version(_dbVerion, conn);
                conn.Close();
                conn.Dispose();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "Create_db");
            }
            return isSuccess;
        }
        #endregion



        #region DataMainTance

        /// <summary>
        /// 检查是否存在dbinfo
        /// </summary>
        /// <returns> true 存在， false 不存在</returns>
        private bool check_DBInfoTableExists()
        {
            string outPut = string.Empty;
            string strSql = "select name from sqlite_master where type='table' and name='DBInfo'";
            return SqlClass.CheckExistData(strSql, _DbConnection, ref outPut);
        }

        /// <summary>
        /// 当前数据库版本
        /// </summary>
        /// <returns>数据库版本号</returns>
        private Version get_DBInfo_Version()
        {
            // 1.0 is the fallback when there is no version row or Get_DBInfo failed and returned
            // an empty string. Malformed text makes new Version throw, and the catch in
            // CreateConnection logs it.
            Version version = new Version("1.0");
            string storedValue = this.Get_DBInfo(DBInfoKey.key_Version);
            if (storedValue.Length > 0)
            {
                version = new Version(storedValue);
            }
            return version;
        }

        /// <summary>
        /// 获取对应dbinfo值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Get_DBInfo(DBInfoKey key)
        {
            string strValue = string.Empty;

            try
            {
                // ToString("D") writes the enum's integer value as decimal text, so a member whose
                // value is 3 produces "where key = 3".
                string strSql = string.Format("select Value from DBInfo where key = {0} limit 1", Convert.ToInt32(key.ToString("D")));
                DataTable dt = SqlClass.ExecuteSQL(strSql, this._DbConnection);

                if (dt != null && dt.Rows.Count > 0)
                {
                    // The first column of the first row is converted to text. No row or an error
                    // leaves the empty string.
                    strValue = dt.Rows[0][0].ToString();
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "Get_DBInfo");
            }
            return strValue;
        }

        /// <summary>
        /// 添加dbinfo中的数据库版本到数据库中
        /// </summary>
        private bool add_DBINFO_version(Version version, SqliteConnection conn)
        {
            // ToString(2) keeps only major.minor, e.g. 2.2 becomes "2.2", the same form the switch
            // in add_or_alter_Table_by_version tests.
            return this.set_DBInfo(DBInfoKey.key_Version, version.ToString(2), conn);
        }

        /// <summary>
        /// 新增，更新dbinfo表信息 方法一 集成新小库
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private bool set_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            // A null connection falls back to the shared one; Create_db passes its temporary
            // connection instead.
            if (conn == null)
            {
                conn = this._DbConnection;
            }
            // REPLACE INTO inserts the row, or replaces an existing row that clashes on a unique
            // constraint.
            string strSql = string.Format(@"replace into DBInfo(key, value) values ({0}, '{1}')", Convert.ToInt32(key.ToString("D")), value);
            return this.execute_Nounquery(strSql, conn);
        }

        /// <summary>
        /// 根据版本更新,创建表
        /// </summary>
        /// <param name="a_ver"></param>
        /// <returns>是否更新成功</returns>
        private bool add_or_alter_Table_by_version(Version a_ver)
        {
            bool isSuccess = false;
            string strSql = string.Empty;

            // A version parsed from "2.1" prints as "2.1". A stored value with more parts, such as
            // "2.1.0", matches no case.
            string ver = a_ver.ToString();
            switch (ver)
            {
                case "2.0":
                    {
                        // A 2.0 file lacks both columns, and the version is raised past 2.1 below.
                        strSql = "ALTER TABLE BreakPointItems ADD Tag varchar(512) ; ALTER TABLE BreakPointItems ADD Ver varchar(512) ;";
                        break;
                    }
                case "2.1":
                    { 
                        // A 2.1 file already has Tag and only lacks Ver.
                        strSql ="ALTER TABLE BreakPointItems ADD Ver varchar(512) ;";
                        break;
                    }
                // Any other version leaves strSql empty, so the method returns false and the
                // stored version stays as it is.
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(strSql))
            {
                // Both 2.0 statements go through one call, and success depends on SqlClass leaving
                // its output message empty.
                isSuccess = this.execute_Nounquery(strSql, this._DbConnection);
            }

            return isSuccess;
        }

        /// <summary>
        /// 更新dbinfo中的数据库版本
        /// </summary>
        private bool update_DBINFO_version(Version version)
        {
            // Goes through UPDATE, so it changes something only when a row with this key already
            // exists.
            return this.update_DBInfo(DBInfoKey.key_Version, version.ToString(2));
        }

        /// <summary>
        /// 更新dbinfo表信息
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool update_DBInfo(DBInfoKey key, string value)
        {
            // Matches on the key's integer value, the same way Get_DBInfo and set_DBInfo do.
            string strSql = string.Format("update DBInfo set Value = '{0}' where key = {1}", value, Convert.ToInt32(key.ToString("D")));
            return this.execute_Nounquery(strSql, this._DbConnection);
        }

        #endregion


        #region 获取对象

        /// <summary>
        /// 转化为内存对象
        /// </summary>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        private MultiThreadDownloadItemInfo DataRow2TaskContent(DataRow dataRow)
        {
            // SQLite hands integer columns back as 64-bit values, so they are read as long and
            // cast down through int to each enum. If a column is missing from the row, the indexer
            // throws; the exception is logged and the partly filled object is still returned.
            MultiThreadDownloadItemInfo itemInfo = new MultiThreadDownloadItemInfo();
            try
            {
                itemInfo.TaskId = Common.GetValue<long>(dataRow["TaskId"], 0);
                itemInfo.TotalBytes = Common.GetValue<long>(dataRow["TotalBytes"], 0);
                itemInfo.ReceivingBytes = Common.GetValue<long>(dataRow["ReceivingBytes"], 0);
                itemInfo.Class = (ResourceClass)(int)Common.GetValue<long>(dataRow["Class"], 0);
                itemInfo.Type = (ResourceType)(int)Common.GetValue<long>(dataRow["Type"], 0);
                itemInfo.Status = (NSTaskState)(int)Common.GetValue<long>(dataRow["Status"], 0);
                // Stored seconds are counted from DateTime.MinValue, so 0 reads back as
                // DateTime.MinValue.
                itemInfo.CreatedTime = SecondsToDate(Common.GetValue<long>(dataRow["CreatedTime"], 0));
                itemInfo.CompletedTime = SecondsToDate(Common.GetValue<long>(dataRow["CompletedTime"], 0));
                itemInfo.Sort = Common.GetValue<long>(dataRow["Sort"], 0);
                itemInfo.AppName = Common.GetValue<string>(dataRow["AppName"], string.Empty);
                itemInfo.FileName = Common.GetValue<string>(dataRow["FileName"], string.Empty);
                itemInfo.SavePath = Common.GetValue<string>(dataRow["SavePath"], string.Empty);
                itemInfo.FileUrl = Common.GetValue<string>(dataRow["FileUrl"], string.Empty);
                itemInfo.SourceUrl = Common.GetValue<string>(dataRow["SourceUrl"], string.Empty);
                itemInfo.Tag = Common.GetValue<string>(dataRow["Tag"], string.Empty);
                itemInfo.version = Common.GetValue<string>(dataRow["Ver"], string.Empty);
                itemInfo.Identifier = Common.GetValue<string>(dataRow["identifier"], string.Empty);
                itemInfo.Packageinfo = Common.GetValue<string>(dataRow["mpi"], string.Empty);
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "DataRow2TaskContent");
            }

            return itemInfo;
        }


        /// <summary>
        /// Only SourceUrl is set on the probe object. The overloads below pass an empty saveFile
        /// and TaskSource.All down to the full version.
        /// </summary>
        public MultiThreadDownloadItemInfo Get_Task(string sourceUrl)
        {
            MultiThreadDownloadItemInfo info = new MultiThreadDownloadItemInfo();

            info.SourceUrl = sourceUrl;
            return this.Get_Task(info, string.Empty);
        }

        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo itemInfo)
        {
            return this.Get_Task(itemInfo, string.Empty);
        }

        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo itemInfo, string saveFile)
        {
            return this.Get_Task(itemInfo, saveFile, TaskSource.All);
        }

        /// <summary>
        ///根据SaveFile以及SourceUrl标志唯一性获取task
        /// </summary>
        /// <param name="itemInfo"></param>
        /// <param name="saveFile"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo itemInfo, string saveFile, TaskSource source)
        {
            return this.Get_Task(itemInfo, saveFile, source, false);
        }

        /// <summary>
        /// 根据SaveFile以及SourceUrl标志唯一性获取task
        /// </summary>
        /// <param name="itemInfo">itemInfo 需要存储的信息 目前只有SourceUrl</param>
        /// <param name="saveFile">保存文件 如果为null 则只绝对source</param>
        /// <param name="source">标记账号去向地方</param>
        /// <param name="isCheckAccount">是否根据不同的账号找到对应产品仓库地址</param>
        /// <returns></returns>
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo itemInfo, string saveFile, TaskSource source, bool isCheckAccount)
        {

            // Stays null when no row matches or the query throws; otherwise it is the first
            // matching row, mapped to an object.
            MultiThreadDownloadItemInfo content = null;
            try
            {
                StringBuilder sbSql = new StringBuilder();
                // Each text value goes through SqlClass.FormateSqlString before it is placed
                // between quotes.
                sbSql.AppendFormat(@"select * from BreakPointItems where SourceUrl = '{0}' ", SqlClass.FormateSqlString(itemInfo.SourceUrl));

                /////由于直接都要SaveFile 以及file Name 或者 保存路径
                if (!string.IsNullOrEmpty(saveFile))
                {
                    // SavePath is matched with and without a trailing slash. For "/a/b/c.zip" this
                    // tests FileName 'c.zip' and SavePath '/a/b' or '/a/b/'.
                    sbSql.AppendFormat("and FileName = '{0}' and ( SavePath = '{1}' or SavePath  = '{2}' ) ", SqlClass.FormateSqlString(System.IO.Path.GetFileName(saveFile)), SqlClass.FormateSqlString(System.IO.Path.GetDirectoryName(saveFile)), SqlClass.FormateSqlString(System.IO.Path.GetDirectoryName(saveFile).TrimEnd('/') + "/"));
                }

                DataTable dt = SqlClass.ExecuteSQL(sbSql.ToString(), this._DbConnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    content = DataRow2TaskContent(dt.Rows[0]);
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "Get_Task");
            }
            return content;
        }

        /// <summary>
        /// Each filter argument equal to All adds no condition. Rows come back by Sort descending;
        /// Insert_Task sets Sort to TaskId*1000, so newer inserts come first unless Sort is changed
        /// later.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task(ResourceClass resClass, ResourceType resType, List<NSTaskState> listStatus, string category, string description, TaskSource source)
        {
            List<MultiThreadDownloadItemInfo> listTask = new List<MultiThreadDownloadItemInfo>();
            StringBuilder sbSql = new StringBuilder(@"select * from BreakPointItems where 1=1  ");

            if (resClass != ResourceClass.All)
            {
                sbSql.AppendFormat(" and Class ={0} ", Convert.ToInt32(resClass).ToString());
            }

            if (resType != ResourceType.All)
            {
                sbSql.AppendFormat(" and Type ={0} ", Convert.ToInt32(resType).ToString());
            }

            // With two states valued 1 and 2, the loop builds " 1,  2, ", and dropping the last
            // two characters gives " 1,  2" for the IN list. An empty list adds no status
            // condition.
            if (listStatus.Count > 1)
            {
                string strStatus = string.Empty;
                foreach (NSTaskState state in listStatus)
                {
                    strStatus += string.Format(" {0}, ", Convert.ToInt32(state).ToString());
                }
                /////统一去掉 ",  "
                strStatus = strStatus.Substring(0, strStatus.Length - 2);

                sbSql.AppendFormat(" and Status in ({0}) ", strStatus);
            }
            else if (listStatus.Count == 1)
            {
                NSTaskState state = listStatus[0];
                // A single All entry means no status filter.
                if (state != NSTaskState.All)
                {
                    sbSql.AppendFormat(" and Status ={0} ", Convert.ToInt32(state).ToString());
                }
            }

            /////按时间来排序
            sbSql.Append(" order by Sort desc ");

            string strSql = sbSql.ToString();

            DataTable dt = SqlClass.ExecuteSQL(strSql, this._DbConnection);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    listTask.Add(DataRow2TaskContent(dr));
                }
            }

            return listTask;
        }

        /// <summary>
        /// The new ID is the highest TaskId plus one, or 1 when the table is empty; a highest value
        /// of 41 gives 42.
        /// </summary>
        public long Get_Task_NewID()
        {
            long ID = 1;
            string strSql = "select TaskId from BreakPointItems order by TaskId desc limit 1";
            DataTable dt = SqlClass.ExecuteSQL(strSql, this._DbConnection);
            if (dt != null && dt.Rows.Count > 0)
            {
                // If the stored TaskId is null, GetValue's default 1 makes the result 2.
                ID = Common.GetValue<long>(dt.Rows[0][0], 1) + 1;
            }
            return ID;
        }

        #endregion


        /// <summary>
        /// 删除某个task
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool Delete_Task(MultiThreadDownloadItemInfo task)
        {
            List<MultiThreadDownloadItemInfo> listTask = new List<MultiThreadDownloadItemInfo>();
            listTask.Add(task);

            return this.Delete_Task(listTask);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="listTask"></param>
        /// <returns></returns>
        public bool Delete_Task(List<MultiThreadDownloadItemInfo> listTask)
        {
            // One DELETE per task by TaskId, sent in batches. An empty list sends nothing and
            // returns true, and an exception makes the result false.
            bool IsSuccess = false;

            try
            {
                string errMsg = string.Empty;
                string delSql = @"delete from BreakPointItems where taskid = {0}; ";
                StringBuilder sbSql = new StringBuilder();
                int offsetIndex = 0; ///暂定一条依据
                foreach (MultiThreadDownloadItemInfo task in listTask)
                {
                    sbSql.AppendFormat(delSql, task.TaskId);
                    offsetIndex++;
                    if (offsetIndex == BreakPointOffsetIndex)
                    {
                        SqlClass.ExecuteNoneQuery(sbSql.ToString(), this._DbConnection, null, null, ref errMsg);
                        offsetIndex = 0;
                        // Clearing the builder starts the next batch, and the counter reset lets
                        // the check after the loop see what is left over.
                        sbSql.Length = 0;
                    }
                }

                /////出剩下下层的
                if (offsetIndex > 0)
                {
                    SqlClass.ExecuteNoneQuery(sbSql.ToString(), this._DbConnection, null, null, ref errMsg);
                }

                return string.IsNullOrEmpty(errMsg);
            }
            catch
            {

            }
            return IsSuccess;
        }

        public bool Update_Task(MultiThreadDownloadItemInfo task)
        {
            List<MultiThreadDownloadItemInfo> listTask = new List<MultiThreadDownloadItemInfo>();
            listTask.Add(task);

            return this.Update_Task(listTask);
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="listTask"></param>
        /// <returns></returns>
        public bool Update_Task(List<MultiThreadDownloadItemInfo> listTask)
        {
            // Every column except TaskId and SourceUrl is overwritten from the object, and rows
            // are matched by TaskId. Batching follows the same 30-statement rule as Delete_Task.
            StringBuilder sbSql = new StringBuilder();
            string errMsg = string.Empty;
            string updateSql = "update BreakPointItems Set {0} where TaskId = {1}; ";
            int offsetIndex = 0;
            foreach (MultiThreadDownloadItemInfo task in listTask)
            {
                ////暂时定义小于三十条数据
                offsetIndex++;

                StringBuilder keyValuePairs = new StringBuilder();
                keyValuePairs.AppendFormat(" , TotalBytes ={0} ", task.TotalBytes)
                    .AppendFormat(" , ReceivingBytes ={0} ", task.ReceivingBytes)
                    .AppendFormat(" , Class ={0} ", Convert.ToInt32(task.Class))
                    .AppendFormat(" , Type ={0} ", Convert.ToInt32(task.Type))
                    .AppendFormat(" , Status ={0} ", Convert.ToInt32(task.Status))
                    .AppendFormat(" , CreatedTime ={0} ", DateToSeconds(task.CreatedTime))
                    .AppendFormat(" , CompletedTime ={0} ", DateToSeconds(task.CompletedTime))
                    .AppendFormat(" , Sort = {0} ", task.Sort)
                    .AppendFormat(" , FileName ='{0}' ", SqlClass.FormateSqlString(task.FileName))
                    .AppendFormat(" , AppName ='{0}' ", SqlClass.FormateSqlString(task.AppName))
                    .AppendFormat(" , SavePath ='{0}' ", SqlClass.FormateSqlString(task.SavePath))
                    .AppendFormat(" , FileUrl ='{0}' ", SqlClass.FormateSqlString(task.FileUrl))
                    .AppendFormat(" , Tag ='{0}' ", SqlClass.FormateSqlString(task.Tag))
                    .AppendFormat(" , mpi ='{0}' ", SqlClass.FormateSqlString(task.Packageinfo))
                    .AppendFormat(" , identifier ='{0}' ", SqlClass.FormateSqlString(task.Identifier))
                    .AppendFormat(" , Ver ='{0}' ", SqlClass.FormateSqlString(task.version));
                // Each pair starts with " , ". TrimStart removes the leading spaces and commas, so
                // the SET list begins "TotalBytes =".
                sbSql.AppendFormat(updateSql, keyValuePairs.ToString().TrimStart(' ', ','), task.TaskId);

                // When the counter reaches the batch size, the statements gathered so far run and
                // the builder and counter are reset.
                if (offsetIndex == BreakPointOffsetIndex)
                {
                    SqlClass.ExecuteNoneQuery(sbSql.ToString(), this._DbConnection, null, null, ref errMsg);
                    offsetIndex = 0;
                    sbSql.Length = 0;
                }
            }

            /////执行剩余部分
            if (offsetIndex > 0)
            {
                // Sends the last batch that did not fill up; true is returned only if errMsg is
                // still empty afterwards.
                SqlClass.ExecuteNoneQuery(sbSql.ToString(), this._DbConnection, null, null, ref errMsg);
            }

            return string.IsNullOrEmpty(errMsg);
        }

        /// <summary>
        /// 插入一个task
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool Insert_Task(MultiThreadDownloadItemInfo task)
        {
            string errMsg = string.Empty;
            string insertSql = @"insert into BreakPointItems ({0}) values ({1})";
            StringBuilder sbInsertSql = new StringBuilder();
            StringBuilder sbSql_parameter = new StringBuilder();
            string strSql = string.Empty;

            try
            {
                // Any TaskId the caller set is replaced with the next free ID, and Sort becomes
                // TaskId*1000 (TaskId 7 gives 7000). Both values are written back onto the
                // caller's object.
                task.TaskId = Get_Task_NewID();
                task.Sort = task.TaskId * 1000;

                sbInsertSql.Append(",TaskId ");
                sbSql_parameter.AppendFormat(", {0} ", task.TaskId);

                sbInsertSql.Append(" ,TotalBytes ");
                sbSql_parameter.AppendFormat(", {0} ", task.TotalBytes);

                sbInsertSql.Append(" ,ReceivingBytes ");
                sbSql_parameter.AppendFormat(", {0} ", task.ReceivingBytes);

                sbInsertSql.Append(" ,Class ");
                sbSql_parameter.AppendFormat(", {0} ", Convert.ToInt32(task.Class));

                sbInsertSql.Append(" ,Type ");
                sbSql_parameter.AppendFormat(", {0} ", Convert.ToInt32(task.Type));

                sbInsertSql.Append(" ,Status ");
                // All is a filter value rather than a task state, so it is stored as Waiting.
                sbSql_parameter.AppendFormat(", {0} ", Convert.ToInt32((task.Status != NSTaskState.All) ? task.Status : NSTaskState.Waiting));

                sbInsertSql.Append(" ,CreatedTime ");
                sbSql_parameter.AppendFormat(", {0} ", DateToSeconds(task.CreatedTime));

                sbInsertSql.Append(" ,CompletedTime ");
                sbSql_parameter.AppendFormat(", {0} ", DateToSeconds(task.CompletedTime));

                sbInsertSql.Append(" ,Sort ");
                sbSql_parameter.AppendFormat(", {0} ", Convert.ToInt32(task.Sort));

                sbInsertSql.Append(" ,FileName ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.FileName));

                sbInsertSql.Append(" ,AppName ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.AppName));

                sbInsertSql.Append(" ,SavePath ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.SavePath));

                sbInsertSql.Append(" ,FileUrl ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.FileUrl));

                sbInsertSql.Append(" ,Tag ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.Tag));

                sbInsertSql.Append(" ,SourceUrl ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.SourceUrl));

                sbInsertSql.Append(" ,Ver ");
                sbSql_parameter.AppendFormat(", '{0}' ", SqlClass.FormateSqlString(task.version));

                // TrimStart(',') removes only the first comma of each list: ",TaskId  ,TotalBytes"
                // becomes "TaskId  ,TotalBytes" and ", 7 , 0 " becomes " 7 , 0 ".
                strSql += string.Format(insertSql, sbInsertSql.ToString().TrimStart(','), sbSql_parameter.ToString().TrimStart(',')); ///// 去掉第一个个","

                SqlClass.ExecuteNoneQuery(strSql, this._DbConnection, null, null, ref errMsg);
            }
            catch (Exception ex)
            {
                Common.Log(ex.Message, "Insert_Task");
            }

            sbInsertSql = null;
            sbSql_parameter = null;

            return string.IsNullOrEmpty(errMsg);
        }

        #region Converter

        private long DateToSeconds(DateTime date)
        {
            // Counts whole seconds since DateTime.MinValue; the cast cuts fractions off, so 90.7
            // seconds is stored as 90.
            return (long)(date - DateTime.MinValue).TotalSeconds;
        }

        private DateTime SecondsToDate(long second)
        {
            // Reverses DateToSeconds to the second, so a default DateTime is stored as 0 and read
            // back unchanged.
            return DateTime.MinValue.AddSeconds(second);
        }

        #endregion
    }
}
