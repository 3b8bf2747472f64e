namespace SharePodLib.Parsers
{
	/// <summary>
	/// The kind of an iTunesDB data set (mhsd), as stored in its header.
	/// </summary>
	public enum DataSetType
	{
		Tracks = 1,
		Playlists = 2,
		Podcasts = 3,
		Albums = 4,
		SmartPlaylists = 5,
		Artists = 8
	}
}
