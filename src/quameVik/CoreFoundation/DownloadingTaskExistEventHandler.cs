namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A task added to MultiThreadDownload already has a file; the handler may change the action.
	/// </summary>
	public delegate void DownloadingTaskExistEventHandler(MultiThreadDownloadItem item, ref DownloadingAction action);
}
