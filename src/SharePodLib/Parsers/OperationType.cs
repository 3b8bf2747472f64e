namespace SharePodLib.Parsers
{
	/// <summary>
	/// What is pending for a database element since it was loaded. Null: nothing recorded yet
	/// (a new element's state); None: loaded as it is on the phone; NoChane: to be left out of a
	/// sync; Add, Mod, Del: added, changed or removed since.
	/// </summary>
	public enum OperationType
	{
		Null,
		None,
		NoChane,
		Add,
		Mod,
		Del
	}
}
