namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// A track's media kind, as the bits of the mhit media-type field.
	/// </summary>
	public enum MediaType
	{
		Unknown = 0,
		Audio = 0x1,
		Video = 0x2,
		Podcast = 0x4,
		VideoPodcast = 0x6,
		AudioBook = 0x8,
		MusicVideo = 0x20,
		TVShow = 0x40,
		TVAndMusic = 0x60,
		Ringtone = 0x4000,
		VoiceMemo = 0x100000,
		iTunesU = 0x200000,
		EBook = 0x400000,
		PDF = 0x800000
	}
}
