namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A download task failed; sender is the item or the manager.
	/// </summary>
	public delegate void FailerrorEventHandler(object sender, MultiThreadDownloadItemInfo item);
}
