namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A download task finished; sender is the item or the manager.
	/// </summary>
	public delegate void FinishedloadingEventHandler(object sender, MultiThreadDownloadItemInfo item);
}
