namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Where one Http download stands (NSHttpDelegate).
	/// </summary>
	public enum NSHttpDownloadStatus
	{
		kUnknow,
		kReceivingResponse,
		kReceivingData,
		kFinishedloadingSuccess,
		kFailedWithError,
	}
}
