namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Progress of a download task (MultiThreadDownloadItem, MultiThreadDownload).
	/// </summary>
	public delegate void ProgressChangedEventHandler(MultiThreadDownloadItemInfo item);
}
