/*
 * Acts as the delegate for an NSUrlConnection. It collects the HTTP body in memory and reports
 * each stage by passing one shared NSHttpDownloadEventArgs, changed in place, to
 * OnHttpDownloadHandler. On success it writes the body to a ".download" file and then moves it
 * onto the target path. ReceivedResponse records the status code, and that code decides whether
 * later chunks are kept and whether FinishedLoading counts as success. A calling thread can block
 * in WaitOne or Conitunes until FinishedLoading, FailedWithError or Dispose calls CancelWait.
 * CancelWait removes the event from the field, so any later wait returns at once.
 */
using System;
using MonoMac.Foundation;
using System.Threading;
using System.IO;

namespace quameVik.CoreFoundation
{
	public class NSHttpDelegate : NSUrlConnectionDelegate
	{
		string fname;
		public HttpDownloadDelegate OnHttpDownloadHandler;
		ManualResetEvent threadWaitEvent = new ManualResetEvent(false);
		/// <summary>
		/// Starts at -1, so chunks that arrive before any HTTP response are dropped, and a finish
		/// with no response is treated as a failure.
		/// </summary>
		int code = -1;
  
		NSHttpDownloadEventArgs httpEventArg;
		NSMutableData receiveData;
		/// <summary>
		/// A 120 s default that Conitunes uses until WaitOne stores another value.
		/// </summary>
		int _millisecondsTimeout = 120 * 1000;
  
		public NSHttpDelegate (string fname, string url, ulong totalBytesLength)
		{
			this.fname = fname;
			this.receiveData = new NSMutableData();
			httpEventArg = new NSHttpDownloadEventArgs();
			httpEventArg.totalBytesLength = totalBytesLength;
			httpEventArg.Filepath = fname;
			httpEventArg.urlString = url;
		}
		public NSUrlConnection Connection { get; set; }

		public void WaitOne(int millisecondsTimeout)
		{
			// The timeout is stored for later Conitunes calls. The wait ends on a signal or on
			// timeout, and it does not report which.
			_millisecondsTimeout = millisecondsTimeout;
			var ev = threadWaitEvent;
			if (ev != null)
				ev.WaitOne(millisecondsTimeout);
		}
		public void Conitunes()
		{
			var ev = threadWaitEvent;
			if (ev == null)
				return;
			ev.Reset();
			// Re-reads the field, so a CancelWait that has already run skips the wait. A
			// CancelWait during the wait still wakes it, because ev is the object that gets Set.
			if (threadWaitEvent == null)
				return;
			ev.WaitOne(_millisecondsTimeout);
		}
  
		private void CancelWait()
		{
			// The exchange lets only one caller take the event and Set it, even when finishing and
			// Dispose overlap.
			var ev = Interlocked.Exchange(ref threadWaitEvent, null);
			if (ev != null) {
				ev.Set();
			}
		}
		public NSHttpDownloadEventArgs DownloadEventArg {
			get { return httpEventArg; }
		}
		public override void ReceivedData(NSUrlConnection connection, NSData data)
		{
			httpEventArg.DownloadStatus = NSHttpDownloadStatus.kReceivingData;
			// Each kept chunk goes both to the private buffer that is saved to disk and to the
			// buffer that handlers can read. For example, chunks of 1000 and then 500 bytes leave
			// bytesWritten at 500 and receivedLength at 1500.
			if (code == 200 && data != null) {
				try {
					Console.WriteLine("receive Data Length=> {0}", data.Length);
					// After Cancel is set, chunks are dropped, but the handler is still called for
					// each one.
					if (!httpEventArg.Cancel) {
						receiveData.AppendData(data);
						httpEventArg.receivedData.AppendData(data);
						httpEventArg.bytesWritten = (uint)data.Length;
						httpEventArg.receivedLength += (ulong)data.Length;
					}
				} catch (Exception exc) {
					Console.WriteLine(exc.ToString());
					httpEventArg.ErrorMsg = exc.ToString();
				}
			}
			if (OnHttpDownloadHandler != null)
				OnHttpDownloadHandler(httpEventArg);
		}
     
		public override void FinishedLoading(NSUrlConnection connection)
		{
			try {
				// A missing response (-1) or any non-200 code fails, with the code in ErrorMsg.
				if (code != 200) {
					httpEventArg.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
					httpEventArg.ErrorMsg = "HTTP status " + code;
				} else if (this.fname.Length > 0) {
					// The target path only appears after a complete save. If the move throws, for
					// instance because the target already exists, the catch deletes the temp file.
					string tempFile = fname + ".download";
					NSError writeError;
					receiveData.Save(tempFile, NSDataWritingOptions.FileProtectionComplete, out writeError);
					if (writeError != null)
						throw new IOException(writeError.LocalizedDescription);
					// Success is set only when the temp file exists; otherwise the status stays as
					// it was.
					if (File.Exists(tempFile)) {
						File.Move(tempFile, this.fname);
						httpEventArg.DownloadStatus = NSHttpDownloadStatus.kFinishedloadingSuccess;
						httpEventArg.ErrorMsg = "";
					}
				} else {
					// With no file name, the body stays only in the memory buffers.
					httpEventArg.DownloadStatus = NSHttpDownloadStatus.kFinishedloadingSuccess;
					httpEventArg.ErrorMsg = "";
				}
			} catch (Exception exc) {
				Console.WriteLine(exc.ToString());
				httpEventArg.ErrorMsg = exc.ToString();
				httpEventArg.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
				if (this.fname.Length > 0) {
					try { File.Delete(fname + ".download"); } catch (Exception) { }
				}
			}
			// Waiting threads are released before the handler runs.
			CancelWait();
			if (OnHttpDownloadHandler != null)
				OnHttpDownloadHandler(httpEventArg);
		}
		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
			// A non-HTTP response leaves code at -1 and calls no handler.
			if (response is NSHttpUrlResponse) {
				NSHttpUrlResponse nshttpURLResponse = (NSHttpUrlResponse)response;
				code = nshttpURLResponse.StatusCode;
				httpEventArg.StatusCode = nshttpURLResponse.StatusCode;
				httpEventArg.DownloadStatus = NSHttpDownloadStatus.kReceivingResponse;
     
				//Content-Length
				NSString keys = new NSString("Content-Length");
				if (nshttpURLResponse.AllHeaderFields.ContainsKey(keys)) {
					var val = nshttpURLResponse.AllHeaderFields.ValueForKey(keys).ToString();
					ulong totalLength = 1;
					// A value that does not parse makes TryParse write 0, replacing the initial 1.
					// For example, "abc" gives a total of 0.
					ulong.TryParse(val, out totalLength);
					httpEventArg.totalBytesLength = totalLength;
				}
     
				if (OnHttpDownloadHandler != null)
					OnHttpDownloadHandler(httpEventArg);
			}
		}
		public override void FailedWithError(NSUrlConnection connection, NSError error)
		{
			Console.WriteLine("NSHttpDelegate FailedWithError");
			httpEventArg.ErrorMsg = error.ToString();
			// Setting Cancel here also stops any later chunk from being appended.
			httpEventArg.Cancel = true;
			httpEventArg.DownloadStatus = NSHttpDownloadStatus.kFailedWithError;
			CancelWait();
			if (OnHttpDownloadHandler != null)
				OnHttpDownloadHandler(httpEventArg);
		}
  
		protected override void Dispose(bool disposing)
		{
			// Releases waiting threads, so a blocked thread does not sit out its whole timeout.
			CancelWait();
			base.Dispose(disposing);
		}
	}
}
