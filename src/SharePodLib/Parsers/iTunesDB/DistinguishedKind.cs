namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// The special kind of a playlist (header byte of the mhyp); None for an ordinary one. Other
	/// values come from the phone's library as numbers.
	/// </summary>
	public enum DistinguishedKind : byte
	{
		None = 0
	}
}
