using System.Data.Common;

namespace System.Data.SQLite3
{
	/// <summary>
	/// Event handlers and arguments that SQLiteDataAdapter raises around each row update.
	/// </summary>
	public delegate void SQLiteRowUpdatedEventHandler(object sender, RowUpdatedEventArgs e);

	public delegate void SQLiteRowUpdatingEventHandler(object sender, RowUpdatingEventArgs e);

	/// <summary>
	/// Both argument classes only pass their values to the System.Data.Common base types and add no
	/// members of their own.
	/// </summary>
	public class SQLiteRowUpdatedEventArgs : RowUpdatedEventArgs
	{
		public SQLiteRowUpdatedEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(dataRow, command, statementType, tableMapping)
		{
		}
	}

	public class SQLiteRowUpdatingEventArgs : RowUpdatingEventArgs
	{
		public SQLiteRowUpdatingEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
			: base(dataRow, command, statementType, tableMapping)
		{
		}
	}
}
