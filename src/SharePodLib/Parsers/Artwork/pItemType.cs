namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The file type of a photo-library item. The library stores it as a UTI string (GetItemTypeString), not as this number.
	/// </summary>
	public enum pItemType
	{
		JPG,
		PNG,
		GIF,
		MOV,
		M4V,
		MP4,
	}
}
