/*
 * Acts as the connection delegate for one download, copying each callback's outcome into a shared
 * MultiThreadDownloadItemInfo and passing that same object to commonHandler after each update.
 * ReceivedResponse must come before ReceivedData: it stores the status code and, while the status
 * is kReceivingContentLength, the start time that elapsed times are measured from. Once Cancel is
 * set, by a failure or a caught exception, later chunks are reported as kStoploading with zero
 * bytes.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace quameVik.CoreFoundation
{
	public sealed class MultiThreadDownloadDelegate : NSUrlConnectionDelegate
	{
		internal event NSDownloadHandler commonHandler;
		internal event EventHandler connectionHandler;
		
		private MultiThreadDownloadItemInfo mThreadInfo;
		public MultiThreadDownloadItemInfo nsloadingItem {
			get { return this.mThreadInfo; }
			set {this.mThreadInfo = value;}
		}
		public MultiThreadDownloadDelegate()
		{
			this.connectionHandler = new EventHandler(delegate(object sender, EventArgs e){});
			// Every callback writes into this object, so assigning nsloadingItem redirects all
			// later updates to the new one.
			this.mThreadInfo = new MultiThreadDownloadItemInfo();
		}
		
		public override void FailedWithError (NSUrlConnection connection, NSError error)
		{
			if (error != null) {
				Console.WriteLine ("与服务器连接失败, 错误描述 {0} - {1}",
			                  	   error.ToString(),
				                   connection.ToString());
			}
			
			this.mThreadInfo.ErrorMsg = error.ToString();
			this.mThreadInfo.Cancel = true;
			this.mThreadInfo.LoadingStatus = NSDownloadStatus.kFailedWithError;
			this.mThreadInfo.ElapsedSecond = 0;
			
			if (this.commonHandler != null) {
				commonHandler(this.mThreadInfo);
			}
			
			//如果电脑和设备断开连接，需要及时的断开此次连接
			connection.Cancel();
		}
		
		public override void FinishedLoading (NSUrlConnection connection)
		{
			Console.WriteLine ("文件下载完成");
			this.mThreadInfo.LoadingStatus = NSDownloadStatus.kFinishedloading;
			// Elapsed time is seconds since StartSecond, e.g. StartSecond 3600.0 and now 3612.5
			// give 12.5.
			this.mThreadInfo.ElapsedSecond = DateTime.Now.TimeOfDay.TotalSeconds - this.mThreadInfo.StartSecond;
			
			if (this.commonHandler != null) {
				commonHandler (this.mThreadInfo);
			}
		}
		
		public override void ReceivedData (NSUrlConnection connection, NSData data)
		{
			if (!this.mThreadInfo.Cancel) {
				this.mThreadInfo.LoadingStatus = NSDownloadStatus.kReceivingData;
				this.mThreadInfo.ElapsedSecond = DateTime.Now.TimeOfDay.TotalSeconds - this.mThreadInfo.StartSecond;
				
				// Any other status still raises the handler as kReceivingData, but keeps the
				// previous chunk's data and byte count.
				if (this.mThreadInfo.StatusCode == 200 || this.mThreadInfo.StatusCode == 206) {
					//此时可以直接将data文件进行下载
					try {
						this.mThreadInfo.ReceivedData = data;
						// Holds the size of this chunk only, not a running total.
						this.mThreadInfo.BytesWritten = (uint)data.Length;
					} 
					catch(Exception ex) {
						this.mThreadInfo.BytesWritten = 0;
						this.mThreadInfo.Cancel = true;
						this.mThreadInfo.LoadingStatus = NSDownloadStatus.kFailedWithError;
						this.mThreadInfo.ErrorMsg = ex.ToString();
					}
				}
			}
			else {
				this.mThreadInfo.LoadingStatus = NSDownloadStatus.kStoploading;
				this.mThreadInfo.BytesWritten = 0;
			}

			if (this.commonHandler != null) {
				commonHandler (this.mThreadInfo);
			}
		}
		
		public override void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response)
		{
			//请求的状态：200--Ok 请求完整的资源信息
			//				206--Partial Content 请求部分资源信息
			
			try {
				NSHttpUrlResponse rp = response as NSHttpUrlResponse;
				this.mThreadInfo.StatusCode = rp.StatusCode;
				
				// Keeps FileUrl equal to the URL the response actually reports.
				if (this.mThreadInfo.FileUrl.CompareTo (rp.Url.AbsoluteUrl.ToString ()) != 0) {
					this.mThreadInfo.FileUrl = rp.Url.AbsoluteUrl.ToString();
				}
				
				// Only the response while in kReceivingContentLength sets name, size and start
				// time. Later responses record just the Content-Range header.
				if (this.mThreadInfo.LoadingStatus == NSDownloadStatus.kReceivingContentLength) {
					if (String.IsNullOrEmpty(this.nsloadingItem.FileName)) {
						this.mThreadInfo.FileName = rp.SuggestedFilename;
					}
					
					//获取文件的大小
					this.mThreadInfo.TotalBytes = rp.ExpectedContentLength;
					this.mThreadInfo.StartSecond = DateTime.Now.TimeOfDay.TotalSeconds;
				} else if (rp.AllHeaderFields.ContainsKey((NSString)"Content-Range")) {
					// Stores the raw header text, e.g. "bytes 0-1023/4096".
					this.mThreadInfo.RangeKey = rp.AllHeaderFields["Content-Range"].ToString();
				} else {
					//不包含这个参数的情况，暂时没有遇到过
					this.mThreadInfo.RangeKey = String.Empty;
				}
				
				if (this.commonHandler != null) {
					commonHandler (this.mThreadInfo);
				}
			} 
			catch(Exception ex) {
				// Any exception here, including a response that is not HTTP, is only logged and
				// commonHandler is not raised.
				Console.WriteLine ("Download MultiThread ReceivedResponse 检查是否网络通畅: " + ex.Source);
			}
		}
	}
}
