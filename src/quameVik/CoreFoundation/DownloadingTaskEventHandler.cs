namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A task of MultiThreadDownload was added, updated, deleted or started.
	/// </summary>
	public delegate void DownloadingTaskEventHandler(MultiThreadDownloadItem item);
}
