using System;
using System.Data.SQLite;
using System.Text;

namespace SharePodLib.Parsers.iTunesCDB
{
	/// <summary>
	/// The SQL function clean_all_metadata(value) that the 8.x track queries call on their text
	/// columns (title, artist, album, album artist, composer, genre, artwork cache id and both
	/// path parts): it gives the value as text without control characters and surrounding blanks,
	/// and NULL for NULL.
	/// </summary>
	public class CleanAllMetadataFunction : SQLiteFunction
	{
		public override object Invoke(object[] args)
		{
			if (args[0] == null || args[0] is DBNull)
			{
				return DBNull.Value;
			}

			string text = args[0] is byte[] ? Encoding.UTF8.GetString((byte[])args[0]) : Convert.ToString(args[0]);
			StringBuilder cleaned = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (!char.IsControl(c))
				{
					cleaned.Append(c);
				}
			}
			return cleaned.ToString().Trim();
		}

		/// <summary>
		/// Binds the function to an open connection, so its queries can call it.
		/// </summary>
		public static void Register(SQLiteConnection connection)
		{
			connection.BindFunction(new SQLiteFunctionAttribute("clean_all_metadata", 1, FunctionType.Scalar), new CleanAllMetadataFunction());
		}
	}
}
