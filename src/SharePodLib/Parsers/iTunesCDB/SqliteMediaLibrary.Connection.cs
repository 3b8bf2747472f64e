using System.Data.SQLite;

namespace SharePodLib.Parsers.iTunesCDB
{
	public partial class SqliteMediaLibrary
	{
		/// <summary>
		/// The connection to the local copy of the library that Reload opens; the readers' queries
		/// run on it, and Reload closes it.
		/// </summary>
		protected SQLiteConnection _libraryConnection;
	}
}
