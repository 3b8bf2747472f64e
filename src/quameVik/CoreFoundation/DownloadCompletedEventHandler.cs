namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A download task's state changed and should be stored (MultiThreadDownloadItem).
	/// </summary>
	public delegate void DownloadCompletedEventHandler(MultiThreadDownloadItemInfo item);
}
