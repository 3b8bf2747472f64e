namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The format of an artwork image in the SQLite media library: the format number its artwork
	/// table stores (SqliteMediaLibrary reads it into ArtworkInfo and puts it in the .ithmb name).
	/// OriginImage marks an original picture file (the 8.x reader's artwork_properties), which has
	/// no stored format number.
	/// </summary>
	public enum FormatID
	{
		OriginImage = 0,
	}
}
