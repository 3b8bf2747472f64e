namespace quameVik.CoreFoundation
{
	/// <summary>
	/// NSHttpDelegate tells Http of each connection step.
	/// </summary>
	public delegate void HttpDownloadDelegate(NSHttpDownloadEventArgs e);
}
