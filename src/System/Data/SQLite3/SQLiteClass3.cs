/*
 * Static helpers open SQLite connections and run a query into a DataTable, returning null on
 * failure instead of throwing. The adapter used is the one declared in this namespace, which takes
 * precedence over the imported one.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SQLite;

namespace System.Data.SQLite3
{
	public class SQLiteClass3
	{
		/// <summary>
		/// 执行SQL语句
		/// </summary>
		public static DataTable ExecuteSQL(string sql, SQLiteConnection conn)
		{
			// Discards the error text, so callers of this overload can only detect failure by the
			// null result.
			string errMsg = string.Empty;
			return ExecuteSQL(sql, conn, ref errMsg);
		}


		/// <summary>
		/// 执行SQL语句
		/// </summary>
		public static DataTable ExecuteSQL(string sql, SQLiteConnection conn, ref string errMsg)
		{
			SQLiteDataAdapter ad = null;
			DataTable ds = new DataTable();
			try
			{
				ad = new SQLiteDataAdapter(sql, conn);
				ad.Fill(ds);
				return ds;
			}
			catch (Exception e)
			{
				// On failure, errMsg receives the message and the full exception goes to the
				// console.
				errMsg = e.Message;
				ds = null;
				Console.WriteLine("操作失败！失败信息" + e.ToString() + "sql语句:" + sql);
				return ds;
			}
			finally
			{
				if (ad != null)
				{
					ad.Dispose();
				}
			}
		}


		/// <summary>
		/// 创建一个Sqlite连接
		/// </summary>
		public static SQLiteConnection CreateConnection(string connectionString)
		{
			// Returns null if constructing or opening the connection throws; errors while closing
			// are swallowed.
			SQLiteConnection conn = null;
			try
			{
				conn = new SQLiteConnection(connectionString);
				conn.Open();
			}
			catch
			{
				try
				{
					if (conn != null && conn.State == System.Data.ConnectionState.Open)
					{
						conn.Close();
					}
				}
				catch { }

				conn = null;
			}

			return conn;
		}


		/// <summary>
		/// 创建一个Sqlite连接
		/// </summary>
		public static SQLiteConnection CreateConnectionFromFile(string dbFile)
		{
			return CreateConnection(string.Format("Data Source={0};UTF8Encoding=True", dbFile));
		}
	}
}
