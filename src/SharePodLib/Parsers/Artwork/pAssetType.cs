namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// Where a photo-library item came from, as the library's saved-asset-type column stores it
	/// (ZSAVEDASSETTYPE; 5X reads it from ZKIND): 3 for a picture taken on the device (DCIM), 6 for one synced from a computer (PhotoData).
	/// </summary>
	public enum pAssetType
	{
		DCIM = 3,
		PhotoData = 6,
	}
}
