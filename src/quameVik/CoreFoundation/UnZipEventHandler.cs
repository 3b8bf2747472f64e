namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Called by Utility.unzip before and after each file it writes.
	/// </summary>
	public delegate void UnZipEventHandler(UnzipEventArgs e);
}
