namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Kind of a media file, stored as an integer in media_kind. Audio (0, also a file of no known
	/// kind) asks MusicDB.GetAll_MusicInfo for AAC, M4A, M4R and MP3 together.
	/// </summary>
	public enum Media_Kind
	{
		Audio = 0,
		MP3 = 1,
		AAC = 2,
		M4A = 3,
		M4R = 4,
		MP4 = 5,
		Ringtone = 6,
	}
}
