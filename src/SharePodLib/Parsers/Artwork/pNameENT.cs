namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The entity of a photo-library row. Save writes the names into Z_PRIMARYKEY.ZNAME; the numbers are not stored.
	/// </summary>
	public enum pNameENT
	{
		Album,
		GenericAsset,
		GenericAlbum,
		AdditionalAssetAttributes,
	}
}
