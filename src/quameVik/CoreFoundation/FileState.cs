namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Filter on a catalogue row's file_exist flag (0/1); All leaves it out.
	/// </summary>
	public enum FileState
	{
		All = -1,
		NotExist = 0,
		Exist = 1,
	}
}
