namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The transfer step of a download task (MultiThreadDownloadDelegate, MultiThreadDownloadItem).
	/// </summary>
	public enum NSDownloadStatus
	{
		kUnknow,
		kWaitting,
		kReceivingContentLength,
		kReceivingData,
		kFinishedloading,
		kSuccess,
		kStoploading,
		kFailedWithError,
	}
}
