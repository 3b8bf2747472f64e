namespace quameVik.CoreFoundation
{
	/// <summary>
	/// How much of a track a catalogue row holds, from file facts up to the wave. Stored as an
	/// integer in music_state; 0 (no member) asks MusicDB.GetAll_MusicInfo for every row.
	/// </summary>
	public enum MusicState
	{
		Info_File = 1,
		Info_ID3 = 2,
		Info_Show = 3,
		Info_Wave = 4,
	}
}
