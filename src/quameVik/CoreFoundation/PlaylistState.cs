namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Filter on a catalogue row's file_exist_in_playlist flag (0/1); All leaves it out.
	/// </summary>
	public enum PlaylistState
	{
		All = -1,
		NotInPlaylist = 0,
		InPlaylist = 1,
	}
}
