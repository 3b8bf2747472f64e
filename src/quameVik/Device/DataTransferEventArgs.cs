/*
 * Progress and outcome record for one file transfer between phone and PC. The main constructor
 * resets every field to a neutral default (empty strings, zero sizes, success true, cancel false,
 * ErrorType.Unknown) and then stores the two paths. The other constructors chain into it: one
 * passes an empty phone path, and one then overlays the sizes, speed and last transfer size.
 * Cancel, ErrorType, the sizes and the error text stay writable, so the same instance can be
 * updated and read back while a transfer runs.
 */
using System;
namespace quameVik.Device
{
	public class DataTransferEventArgs : EventArgs
	{
		private bool cancel;
		private ErrorType errorType;
		private string fileOnPc;
		private string fileOnPhone;
		private long fileSize;
		private string lastErrMsg;
		private int lastTransSize;
		private int speed;
		private bool success;
		private long transSize;
		/// <summary>
		/// Starts false. A handler sets it on the shared instance to ask for the transfer to stop.
		/// </summary>
		public bool Cancel
		{
			get
			{
				return this.cancel;
			}
			set
			{
				this.cancel = value;
			}
		}
		public ErrorType ErrorType
		{
			get
			{
				return this.errorType;
			}
			set
			{
				this.errorType = value;
			}
		}
		public string FileOnPC
		{
			get
			{
				return this.fileOnPc;
			}
		}
		public string FileOnPhone
		{
			get
			{
				return this.fileOnPhone;
			}
		}
		public long FileSize
		{
			get
			{
				return this.fileSize;
			}
			set
			{
				this.fileSize = value;
			}
		}
		public string LastErrMsg
		{
			get
			{
				return this.lastErrMsg;
			}
			set
			{
				this.lastErrMsg = value;
			}
		}
		public int LastTransSize
		{
			get
			{
				return this.lastTransSize;
			}
			set
			{
				this.lastTransSize = value;
			}
		}
		public int Speed
		{
			set
			{
				this.speed = value;
			}
		}
		public bool Success
		{
			set
			{
				this.success = value;
			}
		}
		public long TransSize
		{
			get
			{
				return this.transSize;
			}
			set
			{
				this.transSize = value;
			}
		}
		public DataTransferEventArgs(string strFileOnPhone, string strFileOnPC)
		{
			this.fileOnPhone = string.Empty;
			this.fileOnPc = string.Empty;
			this.lastErrMsg = string.Empty;
			this.fileSize = 0L;
			this.transSize = 0L;
			this.lastTransSize = 0;
			this.speed = 0;
			// A new record starts as successful with ErrorType.Unknown. A failure is recorded only
			// by later setting Success, ErrorType or LastErrMsg.
			this.success = true;
			this.cancel = false;
			this.errorType = ErrorType.Unknown;
			this.fileOnPhone = strFileOnPhone;
			this.fileOnPc = strFileOnPC;
		}
		/// <summary>
		/// For transfers with no phone path: FileOnPhone reads as an empty string, not null.
		/// </summary>
		public DataTransferEventArgs(string strFileOnPC) : this(string.Empty, strFileOnPC)
		{
		}
		/// <summary>
		/// Runs the two-path constructor first to get the defaults, then overrides the numbers. For
		/// example, (1000, 250, 50, "/a", "C:\\a", 250) gives FileSize 1000, TransSize 250 and
		/// LastTransSize 250, with Success still true and ErrorType Unknown.
		/// </summary>
		public DataTransferEventArgs(long lngFileSize, long lngTransSize, int intSpeed, string strFileOnPhone, string strFileOnPC, int intLastTransSize) : this(strFileOnPhone, strFileOnPC)
		{
			this.fileSize = lngFileSize;
			this.transSize = lngTransSize;
			this.speed = intSpeed;
			this.fileOnPhone = strFileOnPhone;
			this.fileOnPc = strFileOnPC;
			this.lastTransSize = intLastTransSize;
		}
	}
}
