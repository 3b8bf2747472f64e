namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// What Save must do with an album or item: nothing, insert, update or delete its rows.
	/// </summary>
	public enum pChangeType
	{
		None,
		Add,
		Mod,
		Del,
	}
}
