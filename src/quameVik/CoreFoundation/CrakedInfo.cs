namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Signing state of an app package (Utility.CheckIPAFileIsCracked). Stored as an integer; a missing
	/// value reads back as -1, Unknow.
	/// </summary>
	public enum CrakedInfo
	{
		Unknow = -1,
		UnCraked = 0,
		UnCrakedWelmero = 1,
		Craked = 2,
		Enterprise = 3,
		Personal = 4,
	}
}
