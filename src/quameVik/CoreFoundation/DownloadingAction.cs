namespace quameVik.CoreFoundation
{
	/// <summary>
	/// What MultiThreadDownload does with a task that already has a file (TaskExist).
	/// </summary>
	public enum DownloadingAction
	{
		kContinue,
		kReloading,
		kCancel,
	}
}
