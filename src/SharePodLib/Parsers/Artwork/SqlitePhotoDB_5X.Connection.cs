using System.Data.SQLite;

namespace SharePodLib.Parsers.Artwork
{
	public partial class SqlitePhotoDB_5X
	{
		/// <summary>
		/// The open connection to the local copy of Photos.sqlite (Reload opens it, Dispose closes it).
		/// </summary>
		protected SQLiteConnection mConn;
	}
}
