namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The kind of a photo album, as the album table's ZKIND stores it (5X reads it from Z_ENT).
	/// AlbumPC (2) is an ordinary album, the readers' default. AlbumLib (5) and AlbumPhone (6) are the two album entities
	/// the iOS 5 reader selects (Z_ENT 5 or 6; 6 is the entity a new album is inserted with, and AddFolder gives
	/// AlbumPhone below 6.0). CameraAsc (1000) and CameraDesc (1600) are the camera roll's albums, as iOS 6 and later
	/// libraries number them (not checked on a device).
	/// The other members are the readers' own albums of special items, found by the name of their pItemTypeSub
	/// (Enum.Parse), with its number; they are never written.
	/// </summary>
	public enum pAlbumKind
	{
		AlbumPC = 2,
		AlbumLib = 5,
		AlbumPhone = 6,
		CameraAsc = 1000,
		CameraDesc = 1600,
		Hidden = -2,
		Delete = -1,
		Panoramic = 1,
		ScreenShot = 10,
		SlowMotion = 101,
		TimeLap = 102,
		Selfie = 103,
		ContinuousShots = 104,
	}
}
