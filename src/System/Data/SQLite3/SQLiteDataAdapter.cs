/*
 * Minimal DbDataAdapter subclass whose constructor turns SQL text into the select command through
 * the given connection. Its four command properties use their own fields and hide the base
 * members, and it lists IDbDataAdapter again so interface access maps to them. Row-update hooks
 * build SQLite-specific event args and forward them to private handler fields.
 */
using System.Data.SQLite;
using System.Data;

namespace System.Data.SQLite3
{
	public class SQLiteDataAdapter : System.Data.Common.DbDataAdapter, IDbDataAdapter, IDataAdapter
	{
		private IDbCommand _deleteCommand;
		private IDbCommand _insertCommand;
		private IDbCommand _selectCommand;
		private IDbCommand _updateCommand;
		public SQLiteDataAdapter(string selectCommandText, SQLiteConnection connection)
		{
			// The command comes from the connection, so it is already bound to it; no parameters
			// are added.
			IDbCommand command = connection.CreateCommand();
			command.CommandText = selectCommandText;
			this.SelectCommand = command;
		}

		public IDbCommand DeleteCommand
		{
			get
			{
				return _deleteCommand;
			}
			set
			{
				_deleteCommand = value;
			}
		}

		public IDbCommand InsertCommand
		{
			get
			{
				return _insertCommand;
			}
			set
			{
				_insertCommand = value;
			}
		}

		public IDbCommand SelectCommand
		{
			get
			{
				return _selectCommand;
			}
			set
			{
				_selectCommand = value;
			}
		}

		public IDbCommand UpdateCommand
		{
			get
			{
				return _updateCommand;
			}
			set
			{
				_updateCommand = value;
			}
		}

		private SQLiteRowUpdatedEventHandler _SQLiteRowUpdatedEvent;
		private SQLiteRowUpdatingEventHandler _SQLiteRowUpdatingEvent;

		protected override System.Data.Common.RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, System.Data.Common.DataTableMapping tableMapping)
		{
			// Returns the SQLite-specific args type so handlers receive that type.
			return new SQLiteRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override System.Data.Common.RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, System.Data.Common.DataTableMapping tableMapping)
		{
			return new SQLiteRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
		}

		protected override void OnRowUpdating(System.Data.Common.RowUpdatingEventArgs args)
		{
			// Calls the stored handler with this adapter as sender only when one is set; the base
			// implementation is not called.
			if (_SQLiteRowUpdatingEvent != null)
			{
				_SQLiteRowUpdatingEvent(this, args);
			}
		}

		protected override void OnRowUpdated(System.Data.Common.RowUpdatedEventArgs args)
		{
			if (_SQLiteRowUpdatedEvent != null)
			{
				_SQLiteRowUpdatedEvent(this, args);
			}
		}
	}
}
