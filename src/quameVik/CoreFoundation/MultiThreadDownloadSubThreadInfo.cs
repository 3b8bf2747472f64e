using System;
using System.Text;
using MonoMac.Foundation;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// 单个下载线程的信息
	/// </summary>
	public sealed class MultiThreadDownloadSubThreadInfo : NSObject
	{
		#region Constructors

		public MultiThreadDownloadSubThreadInfo ()
		{
			offSet = 0;
			fromPosition = 0;
			toPosition = 0;
			receivingBytes = 0;
			// Empty strings rather than null keep the positionLength getter from throwing.
			rangeKey = String.Empty;
			fileUrl = String.Empty;
			referUrl = String.Empty;
			positionLength = 0;
			headers = new NSDictionary ();
		}

		/// <summary>
		/// this() runs first, so only offSet differs from the defaults.
		/// </summary>
		public MultiThreadDownloadSubThreadInfo (long index) : this()
		{
			offSet = index;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// 当前线程的偏移量
		/// </summary>
		/// <value>The off set.</value>
		public long offSet { get; set; }
		/// <summary>
		/// 当前线程位置信息的长度
		/// 未设置时为六个long的长度加上fileUrl和referUrl的UTF8字节长度
		/// </summary>
		/// <value>The length of the position.</value>
		public long positionLength { 
			get {
				// Both URLs must be non-null here, since Encoding.GetBytes throws on a null
				// string.
				long computedLength = Encoding.UTF8.GetBytes(fileUrl).LongLength + Encoding.UTF8.GetBytes(referUrl).LongLength + sizeof(long) * 6;
				// Zero means unset, so the computed size is returned, and assigning 0 restores it.
				// Example: a 20-byte fileUrl and an empty referUrl give 20 + 0 + 48 = 68.
				return _positionLength == 0 ? computedLength : _positionLength;
			}
			set { _positionLength = value; } 
		}
		/// <summary>
		///  当前线程针对整个文件的位置的起始点
		/// </summary>
		/// <value>From position.</value>
		public long fromPosition { get; set; }
		/// <summary>
		///  当前线程文件结束点
		/// </summary>
		/// <value>To position.</value>
		public long toPosition { get; set; }
		/// <summary>
		///  当前线程已下载的长度
		/// </summary>
		/// <value>The receiving bytes.</value>
		public long receivingBytes { get; set; }
		/// <summary>
		/// 当前线程需要下载的长度
		/// </summary>
		/// <value>The length of the range.</value>
		public long rangelength { get { return toPosition - fromPosition - receivingBytes; } }
		/// <summary>
		/// 包含了range的请求头
		/// </summary>
		/// <value>The headers.</value>
		public NSDictionary headers { get; set; }
		/// <summary>
		/// 当前range头
		/// </summary>
		/// <value>The range key.</value>
		public string rangeKey { get; set; }
		/// <summary>
		/// 文件url
		/// </summary>
		/// <value>The file url.</value>
		public string fileUrl { get; set; }
		/// <summary>
		/// refer url
		/// </summary>
		/// <value>The refer URL.</value>
		public string referUrl { get; set; }

		#endregion

		#region Private Fields
		/// <summary>
		/// 0 acts as the unset marker for positionLength.
		/// </summary>
		private long _positionLength = 0;
		#endregion
	}
}
