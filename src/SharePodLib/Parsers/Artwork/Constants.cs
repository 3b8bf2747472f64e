namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The iOS 4 photo library's files, relative to the media folder (SqlitePhotoDB_4X adds a leading "/" on a jailbroken device):
	/// the database and the thumbnail file of each of the two formats it reads, 158x158 (format 3111, low-memory devices) and 79x79 (3011).
	/// </summary>
	public static class Constants
	{
		public const string FILE_SQLITE_IMAGE = "PhotoData/Photos.sqlite";
		public const string FILE_SQLITE_IMAGE_JOURNAL = "PhotoData/Thumbnails/158x158.ithmb";
		public const string FILE_SQLITE_IMAGE_JOURNAL_LF = "PhotoData/Thumbnails/79x79.ithmb";
	}
}
