/*
 * Runs SQL against SQLite through Mono.Data.Sqlite and reports failure through return values.
 * CreateConnection gives an opened connection or null, ExecuteSQL a filled DataTable or null, and
 * ExecuteNoneQuery the affected row count or -1, with the exception message put in errMsg. Both
 * execution paths print the SQL to the console and strip every "commit;" before running it.
 * Callers own the connection, and the query methods leave it open.
 */
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace quameVik.CoreFoundation
{
	public class SqlClass
	{
		/// <summary>
		/// Doubles single quotes for use inside a quoted SQL literal, so O'Brien becomes O''Brien;
		/// null or empty input gives an empty string.
		/// </summary>
		public static string ReplaceSqlStr(string sql)
		{
			string result;
			if (string.IsNullOrEmpty(sql))
			{
				result = string.Empty;
			}
			else
			{
				result = sql.Replace("'", "''");
			}
			return result;
		}

		public static SqliteConnection CreateConnectionFromFile(string dbFile)
		{
			return SqlClass.CreateConnection(string.Format("Data Source={0};New=True", dbFile));
		}

		public static string FormateSqlString(string sql)
		{
			string result;
			if (string.IsNullOrEmpty(sql))
			{
				result = string.Empty;
			}
			else
			{
				result = sql.Replace("'", "''");
			}
			return result;
		}

		public static bool CheckExistData(string sql, SqliteConnection conn, ref string errMsg)
		{
			DataTable dataTable = SqlClass.ExecuteSQL(sql, conn, ref errMsg);
			// Returns false both on failure and when there are no rows; only errMsg, which is
			// written just on failure, tells the two apart.
			return dataTable != null && dataTable.Rows.Count > 0;
		}

		public static DataTable ExecuteSQL(string sql, SqliteConnection conn)
		{
			string empty = string.Empty;
			// Drops the error message, so only the null result shows failure.
			return SqlClass.ExecuteSQL(sql, conn, ref empty);
		}

		public static DataTable ExecuteSQL(string sql, SqliteConnection conn, ref string errMsg)
		{
			Console.WriteLine(sql);
			SqliteDataAdapter sqliteDataAdapter = null;
			DataTable dataTable = new DataTable();
			try
			{
				// Replace is case-sensitive, so "COMMIT;" is left in.
				sql = sql.Replace("commit;", string.Empty);
				sqliteDataAdapter = new SqliteDataAdapter(sql, conn);
				sqliteDataAdapter.Fill(dataTable);
			}
			catch (Exception ex)
			{
				errMsg = ex.Message;
				// Null, not an empty table, marks failure.
				dataTable = null;
				return dataTable;
			}
			finally
			{
				if (sqliteDataAdapter != null)
				{
					sqliteDataAdapter.Dispose();
				}
			}
			return dataTable;
		}

		public static SqliteConnection CreateConnection(string connectionString)
		{
			SqliteConnection sqliteConnection = null;
			try
			{
				sqliteConnection = new SqliteConnection(connectionString);
				sqliteConnection.Open();
			}
			catch
			{
				try
				{
					// Errors from Close are swallowed so the method still returns null.
					if (sqliteConnection != null && sqliteConnection.State == ConnectionState.Open)
					{
						sqliteConnection.Close();
					}
				}
				catch
				{
				}
				sqliteConnection = null;
			}
			return sqliteConnection;
		}

		public static int ExecuteNoneQuery(string sql, SqliteConnection conn)
		{
			string empty = string.Empty;
			// Drops the error message, so only the -1 result shows failure.
			return SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref empty);
		}

		public static int ExecuteNoneQuery(string sql, DbConnection conn, DbParameter[] paras, DbTransaction transaction, ref string errMsg)
		{
			Console.WriteLine("execute ExecuteNonequery: sql: {0}", sql);
			int rowsAffected = 0;
			DbCommand sqliteCommand = null;
			try
			{
				sql = sql.Replace("commit;", string.Empty);
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				// Parameters are added in array order; with null or empty paras the text runs
				// unchanged.
				if (paras != null && paras.Length > 0)
				{
					foreach (DbParameter parameter in paras)
					{
						sqliteCommand.Parameters.Add(parameter);
					}
				}
				if (transaction != null)
				{
					sqliteCommand.Transaction = transaction;
				}
				rowsAffected = sqliteCommand.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				rowsAffected = -1;
				errMsg = ex.Message;
				return rowsAffected;
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return rowsAffected;
		}
	}
}
