/*
 * Holds the state of one file download for event handlers: request URL, target path and name,
 * expected and received byte counts, a transfer rate, a cancel flag and a finished status. The
 * shorter constructor forwards to the full one with a rate of zero. The full constructor starts
 * the status at kUnknow and attaches an empty NSMutableData buffer. The received count and the
 * cancel flag stay writable, so they can be updated between events.
 */
namespace quameVik.CoreFoundation
{
	public class DownLoadEventArgs
	{
		string requestUrl;
		string fullFilePath;
		string fileName;
		long length;
		long receiveLength;
		long speed;
  
		bool cancel;
		NSHttpDownloadStatus _finishedStatus;
		MonoMac.Foundation.NSMutableData _receivedData;
  
		/// <summary>
		/// Write-only: the buffer can be replaced but cannot be read back through this type.
		/// </summary>
		public MonoMac.Foundation.NSMutableData receivedData {
			set {
				_receivedData = value;
			}
		}
		public DownLoadEventArgs (string requestUrl, string fullFilePath, string fileName, long length, long receiveLength) : this (requestUrl, fullFilePath, fileName, length, receiveLength, 0)
		{
		}
		public DownLoadEventArgs (string requestUrl, string fullFilePath, string fileName, long length, long receiveLength, long speed)
		{
			// The arguments overwrite these empty defaults straight away, so a null argument
			// leaves its field null.
			this.requestUrl = string.Empty;
			this.fullFilePath = string.Empty;
			this.fileName = string.Empty;
			this.requestUrl = requestUrl;
			this.fullFilePath = fullFilePath;
			this.fileName = fileName;
			this.length = length;
			this.receiveLength = receiveLength;
			this.speed = speed;
			FinishedStatus = NSHttpDownloadStatus.kUnknow;
			receivedData = new MonoMac.Foundation.NSMutableData();
		}
		public string FullFilePath {
			get {
				return this.fullFilePath;
			}
		}
		public string FileName {
			get {
				return this.fileName;
			}
		}
		/// <summary>
		/// Kept apart from the length constructor argument and never set by the constructors, so it
		/// starts at 0.
		/// </summary>
		public long totalBytesLength {
			get;
			set;
		}
		public long ReceiveLength {
			get {
				return this.receiveLength;
			}
			set {
				this.receiveLength = value;
			}
		}
		public bool Cancel {
			get {
				return this.cancel;
			}
			set {
				this.cancel = value;
			}
		}
		public NSHttpDownloadStatus FinishedStatus {
			get { 
				return _finishedStatus; 
			}
			set { 
				_finishedStatus = value; 
			}
		}    
	}
}
