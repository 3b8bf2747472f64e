namespace quameVik.CoreFoundation
{
	/// <summary>
	/// MultiThreadDownloadDelegate tells its item of each connection step.
	/// </summary>
	public delegate void NSDownloadHandler(MultiThreadDownloadItemInfo item);
}
