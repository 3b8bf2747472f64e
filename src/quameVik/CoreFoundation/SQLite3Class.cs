using System.Data.SQLite;
using System.Data.SQLite3;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The SQLite helper the photo library calls: SQLiteClass3's queries and connections (System.Data.SQLite),
	/// and SqlClass's statement runner.
	/// </summary>
	public class SQLite3Class : SQLiteClass3
	{
		/// <summary>
		/// Returns the number of rows affected, or -1 with errMsg set.
		/// </summary>
		public static int ExecuteNoneQuery(string sql, SQLiteConnection conn, SQLiteParameter[] paras, SQLiteTransaction transaction, ref string errMsg)
		{
			return SqlClass.ExecuteNoneQuery(sql, conn, paras, transaction, ref errMsg);
		}
	}
}
