/*
 * A mutable progress record shared by every callback of one download. Until later updates arrive,
 * the constructor sets status kUnknow, StatusCode -1, zero counts, empty strings and an empty data
 * buffer.
 */
using System;
using MonoMac.Foundation;

namespace quameVik.CoreFoundation
{
	public class NSHttpDownloadEventArgs : EventArgs
	{
		string errorMsg;
		int statusCode;

		/// <summary>
		/// The size of the most recent chunk only; receivedLength holds the running total.
		/// </summary>
		public uint bytesWritten { 
			set;
			get;
		}
		public bool Cancel {
			set;
			get;
		}
		public NSHttpDownloadStatus DownloadStatus {
			get;
			set;
		}
		public string ErrorMsg {
			get {
				return errorMsg;
			}
			set {
				errorMsg = value;
			}
		}
  
		public string Filepath {
			set;
			get;
		}
		public int StatusCode {
			get {
				return statusCode;
			}
			set {
				statusCode = value;
			}
		}
		public NSMutableData receivedData {
			set;
			get;
		}
		/// <summary>
		/// Stays 0 until the creator sets it or a Content-Length header replaces it.
		/// </summary>
		public ulong totalBytesLength {
			set;
			get;
		}
		public string urlString {
			set;
			get;
		}
		public ulong receivedLength {
			set;
			get;
		}
		public NSHttpDownloadEventArgs ()
		{
			receivedData = new NSMutableData();
			bytesWritten = 0;
			Cancel = false;
			ErrorMsg = string.Empty;
			Filepath = string.Empty;
			this.StatusCode = -1;
			DownloadStatus = NSHttpDownloadStatus.kUnknow;
			this.totalBytesLength = 0;
			this.receivedLength = 0;
			this.urlString = string.Empty;
		}
	}
}
