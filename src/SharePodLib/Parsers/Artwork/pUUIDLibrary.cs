namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The fixed UUID numbers of the photo library: _100 is the library album's (CreateUUID(int)); new UUIDs start above 102.
	/// Integer constants, as CreateUUID takes an int.
	/// </summary>
	public static class pUUIDLibrary
	{
		public const int _100 = 100;
	}
}
