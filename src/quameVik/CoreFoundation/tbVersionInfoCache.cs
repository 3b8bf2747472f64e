/*
 * Keeps a process-wide cache of tbVersionInfo records as rows of a DataTable, loaded from a
 * serialized file on first use and written back only when Save is called. GetInstanse creates the
 * single instance, and its constructor runs Init to load the file, or to rebuild the table under
 * the current schema when the SoftFunctionMapping column is missing. AddCacheData, RemoveCacheData
 * and Save share one static lock with instance creation, while Datas and GetLastSoftUseState read
 * without it. Rows map to objects and back by fixed column names, which CreateDataTable,
 * AddCacheData and GetList must keep in step.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace quameVik.CoreFoundation
{
	public class tbVersionInfoCache
	{
		/// <summary>
		/// Private, so GetInstanse is the only way to create an instance.
		/// </summary>
		private tbVersionInfoCache(string fileLog)
		{
			this.cacheFilePath = string.Empty;
			this.UPLOADTIMEKEY = "UPLOADTIMEKEY";
			this.SOFTUSESTATEKEY = "SOFTUSESTATEKEY";
			this.cacheFilePath = fileLog;
			this.Init();
		}

		public List<tbVersionInfo> Datas
		{
			get
			{
				// Converts every row into new objects on each read, so editing the returned list
				// or its items leaves the cache unchanged.
				return this.GetList(this.cacheDataTable);
			}
		}

		public static tbVersionInfoCache GetInstanse()
		{
			if (tbVersionInfoCache.instance == null)
			{
				// Checked again inside the lock so that two threads passing the first test
				// together still create only one instance. Init runs here, and its AddCacheData
				// calls take the same lock again, which Monitor allows for the thread that already
				// holds it.
				lock (tbVersionInfoCache.m_objLock)
				{
					if (tbVersionInfoCache.instance == null)
					{
						tbVersionInfoCache.instance = new tbVersionInfoCache(Folder.CrashLogPCInfo);
					}
				}
			}
			return tbVersionInfoCache.instance;
		}

		private void Init()
		{
			if (System.IO.File.Exists(this.cacheFilePath))
			{
				try
				{
					DataTable data = Common.Deserialize<DataTable>(this.cacheFilePath);
					// A file that fails to deserialize, has no rows or lacks Soft91Status is
					// dropped, and the table is rebuilt empty below.
					if (data != null && data.Rows.Count > 0 && data.Columns.Contains("Soft91Status"))
					{
						// Older layout without SoftFunctionMapping: its rows are copied into a
						// fresh table with the current schema, and FunctionMapping is left unset.
						if (!data.Columns.Contains("SoftFunctionMapping"))
						{
							this.CreateDataTable();
							List<tbVersionInfo> infos = this.GetList(data);
							for (int i = 0; i < infos.Count; i++)
							{
								this.AddCacheData(infos[i]);
							}
						}
						else
						{
							this.cacheDataTable = data;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			if (this.cacheDataTable == null)
			{
				this.CreateDataTable();
			}
		}

		private void CreateDataTable()
		{
			this.cacheDataTable = new DataTable();
			this.cacheDataTable.Columns.Add("Key", Type.GetType("System.String"));
			this.cacheDataTable.Columns.Add("softId", Type.GetType("System.Int32"));
			this.cacheDataTable.Columns.Add("mac", Type.GetType("System.String"));
			this.cacheDataTable.Columns.Add("Version", Type.GetType("System.String"));
			this.cacheDataTable.Columns.Add("osType", Type.GetType("System.String"));
			this.cacheDataTable.Columns.Add("ieVer", Type.GetType("System.String"));
			this.cacheDataTable.Columns.Add("channel", Type.GetType("System.String"));
			this.cacheDataTable.Columns.Add("uid", Type.GetType("System.Int32"));
			this.cacheDataTable.Columns.Add("startTime", Type.GetType("System.DateTime"));
			this.cacheDataTable.Columns.Add("runTimes", Type.GetType("System.Int32"));
			this.cacheDataTable.Columns.Add("Soft91Status", Type.GetType("System.Int32"));
			this.cacheDataTable.Columns.Add("SoftFunctionMapping", Type.GetType("System.String"));
		}

		/// <summary>
		/// Uses the first row whose Key equals SOFTUSESTATEKEY exactly, case included. If no row
		/// matches, both ref values keep what the caller passed in.
		/// </summary>
		public void GetLastSoftUseState(ref int runTime, ref string functionMapping)
		{
			foreach (DataRow item in this.cacheDataTable.Rows)
			{
				if (Common.GetValue<string>(item["Key"], string.Empty) == this.SOFTUSESTATEKEY)
				{
					runTime = Common.GetValue<int>(item["runTimes"], -1);
					functionMapping = Common.GetValue<string>(item["SoftFunctionMapping"], string.Empty);
					break;
				}
			}
		}

		public void AddCacheData(tbVersionInfo info)
		{
			lock (tbVersionInfoCache.m_objLock)
			{
				try
				{
					// Rows are added without any key check, so the same Key can appear more than
					// once. A value that its column type rejects throws, the exception is
					// swallowed, and no row is added.
					DataRow newRow = this.cacheDataTable.NewRow();
					newRow["Key"] = info.Key;
					newRow["softId"] = info.softId;
					newRow["mac"] = info.mac;
					newRow["Version"] = info.Version;
					newRow["osType"] = info.osType;
					newRow["ieVer"] = info.ieVer;
					newRow["channel"] = info.channel;
					newRow["uid"] = info.uid;
					newRow["startTime"] = info.startTime;
					newRow["runTimes"] = info.runTimes;
					newRow["Soft91Status"] = info.Soft91Status;
					newRow["SoftFunctionMapping"] = info.FunctionMapping;
					this.cacheDataTable.Rows.Add(newRow);
				}
				catch
				{
				}
			}
		}

		public bool RemoveCacheData(string key)
		{
			lock (tbVersionInfoCache.m_objLock)
			{
				try
				{
					// The key match ignores case, unlike GetLastSoftUseState, and only the first
					// match is removed. The break also ends the foreach before the modified Rows
					// collection is enumerated again, which would throw.
					foreach (DataRow item in this.cacheDataTable.Rows)
					{
						if (((item["Key"] ?? string.Empty).ToString().ToLower() ?? string.Empty).ToString() == key.ToLower())
						{
							this.cacheDataTable.Rows.Remove(item);
							break;
						}
					}
				}
				catch
				{
				}
			}
			// Returns true whether or not a row was removed, even when the loop threw, as it does
			// for a null key.
			return true;
		}

		public void Save()
		{
			lock (tbVersionInfoCache.m_objLock)
			{
				try
				{
					if (this.cacheDataTable != null)
					{
						// Writes the whole table to the file, and a failed write is not reported.
						Common.Serialize<DataTable>(this.cacheFilePath, this.cacheDataTable);
					}
				}
				catch
				{
				}
			}
		}

		private List<tbVersionInfo> GetList(DataTable data)
		{
			List<tbVersionInfo> infos = new List<tbVersionInfo>();
			if (data == null || data.Columns == null || data.Columns.Count == 0 || data.Rows.Count == 0)
			{
				return infos;
			}
			bool hasFunctionMapping = data.Columns.Contains("SoftFunctionMapping");
			foreach (DataRow row in data.Rows)
			{
				tbVersionInfo info = new tbVersionInfo();
				// Each column is read by name, so a missing column other than SoftFunctionMapping
				// throws ArgumentException, which Init catches and Datas does not.
				info.Key = Common.GetValue<string>(row["Key"], string.Empty);
				info.softId = Common.GetValue<int>(row["softId"], 0);
				info.mac = Common.GetValue<string>(row["mac"], string.Empty);
				info.Version = Common.GetValue<string>(row["Version"], string.Empty);
				info.osType = Common.GetValue<string>(row["osType"], string.Empty);
				info.ieVer = Common.GetValue<string>(row["ieVer"], string.Empty);
				info.channel = Common.GetValue<string>(row["channel"], string.Empty);
				info.uid = Common.GetValue<int>(row["uid"], 0);
				info.startTime = Common.GetValue<DateTime>(row["startTime"], DateTime.MinValue);
				info.runTimes = Common.GetValue<int>(row["runTimes"], 0);
				info.Soft91Status = Common.GetValue<int>(row["Soft91Status"], 0);
				if (hasFunctionMapping)
				{
					info.FunctionMapping = Common.GetValue<string>(row["SoftFunctionMapping"], string.Empty);
				}
				infos.Add(info);
			}
			return infos;
		}

		private DataTable cacheDataTable;

		private string cacheFilePath;

		private static tbVersionInfoCache instance = null;

		private static readonly object m_objLock = new object();

		public string UPLOADTIMEKEY;

		public string SOFTUSESTATEKEY;
	}
}
