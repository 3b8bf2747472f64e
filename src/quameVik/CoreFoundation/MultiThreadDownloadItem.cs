/*
 * Downloads one file over NSUrlConnection into a temp file, and keeps a binary side file of totals
 * and byte ranges so that a paused or interrupted task can resume where it stopped.
 * beginOrResumeDownloadTask opens both files and reads the side file. It then sends either a
 * length probe or a ranged request for the first unfinished range, and starts a one-second timer.
 * The connection delegate calls loadingEventHandler, which branches on LoadingStatus: it lays out
 * ranges after the length response, writes each received chunk at Position, and on finish
 * completes, restarts or fails the task. The timer reports speed and pauses the task after 60 idle
 * ticks, and syncRoot serialises the file writes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Text;
using MonoMac.Foundation;


namespace quameVik.CoreFoundation
{
	/// <summary>
	/// 多线程下载任务
	/// </summary>
	public class MultiThreadDownloadItem : NSObject
	{
		public FileSharingPackageInfo PackageInfo {
			get{ return packageinfo; }
			set{ packageinfo = value; }
		}

		public MultiThreadDownloadItemInfo ItemInfo{ get{ return this.iteminfo; } set{ this.iteminfo = value; } }

		/// <summary>
		/// Raised on every timer tick that does not pause the task, and once each by pause and
		/// delete.
		/// </summary>
		internal event ProgressChangedEventHandler ProgressChanged;

		internal event FinishedloadingEventHandler Finishedloading;

		internal event FailerrorEventHandler Failerror;

		/// <summary>
		/// Raised through executeStateChangedCallback on each state change (start, pause, delete,
		/// update, completion), not only when the download completes.
		/// </summary>
		internal event DownloadCompletedEventHandler DownloadCompletedEvent;

		/// <summary>
		/// Shared by every request of this item: its commonHandler feeds loadingEventHandler and
		/// its connectionHandler feeds resendRequestHandler.
		/// </summary>
		private MultiThreadDownloadDelegate delegater;

		/// <summary>
		/// Temp file that receives the body bytes at their absolute Position; it stays null until
		/// validateTempFile opens it.
		/// </summary>
		private FileStream m_destinationStream;

		/// <summary>
		/// Side file holding resume state. writeConfigFileBasicDataAfterContentLengthResponse
		/// closes it after each full write, so later writers reopen it through validateConfigFile.
		/// </summary>
		private FileStream m_configstream;

		/// <summary>
		/// Guards the file writes, because the connection callbacks, the timer and the public calls
		/// can reach them from different threads; Monitor locks are re-entrant, so nested
		/// acquisition by the same thread does not block.
		/// </summary>
		private readonly object syncRoot;

		private System.Timers.Timer m_GetProgressTimer;

		private MultiThreadDownloadItemInfo iteminfo;

		private NSUrlConnection urlConnection;

		/// <summary>
		/// Counts consecutive one-second ticks in which Spd_recvbytes stayed zero; any tick that
		/// sees received bytes resets it.
		/// </summary>
		private int counterTimeOutLoadingData;

		private FileSharingPackageInfo packageinfo;

		#region events

		private void resendRequestHandler(object sender, EventArgs e)
		{
			// The sender is taken to be the request to re-issue; FileUrl is updated first so
			// downloadUrl builds the new request from it, with the same method and headers.
			NSUrlRequest request = sender as NSUrlRequest;
			iteminfo.FileUrl = request.Url.ToString();
			downloadUrl(iteminfo, request.HttpMethod, request.Headers);
		}

		#endregion

		public MultiThreadDownloadItem(MultiThreadDownloadItemInfo iteminfo)
		{
			this.iteminfo = iteminfo;
			this.syncRoot = new object();
			this.delegater = new MultiThreadDownloadDelegate();
			this.delegater.commonHandler += this.loadingEventHandler;
			this.delegater.connectionHandler += new EventHandler(resendRequestHandler);
		}

		private bool validateFile(MultiThreadDownloadItemInfo info)
		{
			// The config file is opened first, and because && short-circuits, the temp file is not
			// opened when the config open fails.
			return validateConfigFile(info) && validateTempFile(info);
		}

		private bool validateTempFile(MultiThreadDownloadItemInfo info)
		{
			bool isValidated = false;
			try
			{
				if (this.m_destinationStream == null)
				{
					// OpenOrCreate keeps any bytes already downloaded, so a resumed task writes
					// into the same file; an already open stream is reused as is.
					this.m_destinationStream = new FileStream(info.TempPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				}

				isValidated = true;
			}
			catch (Exception ex)
			{
				// Any open failure is logged, and the method returns false so no request is sent.
				Console.WriteLine(ex.ToString());
			}
			return isValidated;
		}

		private bool validateConfigFile(MultiThreadDownloadItemInfo info)
		{
			bool isValidated = false;
			try
			{
				if (this.m_configstream == null)
				{
					this.m_configstream = new FileStream(info.ConfigPath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				}

				isValidated = true;
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
			return isValidated;
		}

		private void closeFileStream()
		{
			// Both streams must be closed before the files can be moved or deleted.
			closeConfigstream();
			closeDestinationStream();
		}

		/// <summary>
		/// Releases the task's temp and config files (MultiThreadDownload calls it for a failed task).
		/// </summary>
		internal void DoUnlockFileSystem(MultiThreadDownloadItemInfo info)
		{
			closeFileStream();
		}

		private void closeDestinationStream()
		{
			try
			{
				if (this.m_destinationStream != null)
				{
					// Nulling the field after disposal lets validateTempFile reopen the file on
					// the next start.
					this.m_destinationStream.Close();
					this.m_destinationStream.Dispose();
					this.m_destinationStream = null;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private void closeConfigstream()
		{
			try
			{
				if (this.m_configstream != null)
				{
					this.m_configstream.Close();
					this.m_configstream.Dispose();
					this.m_configstream = null;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		internal void deleteFile(MultiThreadDownloadItemInfo info)
		{
			// Callers in this class close the streams before deleting the files; a failed delete
			// is only logged.
			try
			{
				if (File.Exists(info.TempPath))
				{
					File.Delete(info.TempPath);
				}
				if (File.Exists(info.ConfigPath))
				{
					File.Delete(info.ConfigPath);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private void downloadUrl(MultiThreadDownloadItemInfo item, string method, NSDictionary headers)
		{
			if (item != null)
			{
				try
				{
					// The pool releases the Cocoa objects made for this request once the
					// connection has been started.
					using (NSAutoreleasePool pool = new NSAutoreleasePool())
					{
						NSUrl nsurl = NSUrl.FromString(item.FileUrl);
						// Cache is ignored so that ranged and resumed requests always reach the
						// server; the timeout is 30 seconds.
						NSMutableUrlRequest request = new NSMutableUrlRequest(nsurl, NSUrlRequestCachePolicy.ReloadIgnoringCacheData, 30);
						// The verb is set to GET only when the URL has no "key=" part; otherwise
						// the request keeps its default.
						if (item.FileUrl.IndexOf("key=") == -1)
						{
							request.HttpMethod = "GET";
						}
						if (headers != null && headers.Count > 0)
						{
							// For ranged requests this dictionary carries the Range header built
							// in buildSegmentlist or readConfigFileHook.
							request.Headers = headers;
						}
						// The delegate reports back against this item, so loadingEventHandler
						// receives the same info object.
						this.delegater.nsloadingItem = item;
						urlConnection = new NSUrlConnection(request, this.delegater, true);
						urlConnection.Start();
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}

		private void sendLoadingDataRequest(MultiThreadDownloadItemInfo info, string method)
		{
			try
			{
				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					info.LoadingStatus = NSDownloadStatus.kReceivingData;
					info.HttpMethod = method;
					// Speed counters restart with each data request, so the timer's average covers
					// only this connection.
					info.Spd_recvbytes = 0;
					info.DownloadTime = 0;

					// Only the first range with a positive rangelength is requested; if none has
					// one, no request is sent and the task sits idle until the timer pauses it.
					foreach (var item in info.segmentList)
					{
						if (item.rangelength > 0)
						{
							downloadUrl(info, method, item.headers);
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private void GetProgressTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				// Example: no bytes arrive for 60 consecutive ticks, the counter reaches 60 and
				// the task is paused instead of updating the progress.
				if (ItemInfo.Spd_recvbytes == 0)
				{
					this.counterTimeOutLoadingData += 1;
				}
				else
				{
					this.counterTimeOutLoadingData = 0;
				}

				if (this.counterTimeOutLoadingData >= 60)
				{
					pauseDownloadTask(ItemInfo);
					return;
				}
				else
				{
					// DownloadTime counts ticks since the last reset, so it is at least 1 before
					// the division and cannot divide by zero.
					ItemInfo.DownloadTime += 1;
					// Example: 2,048,000 bytes over 10 ticks gives 204,800 B/s, shown as "200.00
					// K/s".
					var bytesPerSecond = ItemInfo.Spd_recvbytes / ItemInfo.DownloadTime;

					if (ItemInfo.Spd_recvbytes > 0)
					{
						ItemInfo.Speed = ConvertToSpeed(bytesPerSecond);
					}
					else
					{
						ItemInfo.Speed = "--. K/s";
					}

					if (bytesPerSecond != 0)
					{
						if (ItemInfo.ReceivingBytes > ItemInfo.TotalBytes)
						{
							ItemInfo.Lefttime = 0;
						}
						else
						{
							// Example: 10,000,000 total, 4,000,000 received, 200,000 B/s gives 30
							// seconds left; the integer division truncates.
							ItemInfo.Lefttime = (ItemInfo.TotalBytes - ItemInfo.ReceivingBytes) /
							bytesPerSecond;
						}
					}
					else
					{
						ItemInfo.Lefttime = 0;
					}


					if (ItemInfo.DownloadTime >= 60)
					{
						Console.WriteLine("[Message]Avg Speed: {0}", ItemInfo.Spd_recvbytes);

						// Every 60 ticks both counters restart, so the speed becomes a rolling
						// average over the last minute at most.
						ItemInfo.DownloadTime = 0; 
						ItemInfo.Spd_recvbytes = 0; 
					}


					dowloadProgressHandler(ItemInfo);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("get speed error, " + ex.StackTrace);
			}
		}

		private string ConvertToSpeed(long bytesPerSecond)
		{
			int factor = 1024;

			if (bytesPerSecond < factor)
			{
				return bytesPerSecond + " B/s";
			}
			else
			{
				// The exponent picks the unit: 1536 gives log ratio 1.06, exp 1, and "1.50 K/s".
				// Values below 1024 return plain bytes, as in "500 B/s".
				int exp = (int)(Math.Log(bytesPerSecond) /
				Math.Log(factor));
				return String.Format("{0:F2} {1}/s", (double)bytesPerSecond / Math.Pow(factor, exp), (" KMGTPE") [exp]);
			}
		}

		private void sendTotalContentLengthRequest(MultiThreadDownloadItemInfo info)
		{
			info.LoadingStatus = NSDownloadStatus.kReceivingContentLength;
			// Marks the request as the length probe; loadingEventHandler uses HttpMethod "HEAD" to
			// tell the finish of this request from the finish of a data request.
			info.HttpMethod = "HEAD";
			downloadUrl(info, "HEAD", null);
		}

		private bool writePositionContent(MultiThreadDownloadItemInfo info)
		{
			bool returnstatus = false;
			lock (syncRoot)
			{
				try
				{
					// The chunk size is cast to int for the managed buffer, and a chunk of zero
					// bytes writes nothing and returns false.
					int length = (int)info.BytesWritten;
					if (length > 0)
					{
						long oldPositon = 0;
						byte[] array = new byte[length];
						// Copies the chunk out of the native NSData buffer before writing it to
						// the managed stream.
						Marshal.Copy(info.ReceivedData.Bytes, array, 0, length);
						foreach (MultiThreadDownloadSubThreadInfo item in info.segmentList)
						{
							// Credits the chunk to the first range that contains the current
							// Position, before Position is advanced.
							if (info.Position >= item.fromPosition && info.Position < item.toPosition)
							{
								item.receivingBytes += info.BytesWritten;
								break;
							}
						}

						oldPositon = info.Position;
						// Seeking to the absolute Position keeps resumed writes at their offset
						// instead of appending.
						m_destinationStream.Seek(oldPositon, SeekOrigin.Begin);
						m_destinationStream.Write(array, 0, length);
						info.Position += info.BytesWritten;
						info.ReceivingBytes += info.BytesWritten;
						returnstatus = true;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("writePositionContent error occurred: " + ex.Message);
				}
				return returnstatus;
			}
		}

		private void writeConfigFileBasicDataAfterContentLengthResponse(MultiThreadDownloadItemInfo info)
		{
			lock (syncRoot)
			{
				try
				{
					bool isValidated = true;
					if (this.m_configstream == null)
					{
						isValidated = validateConfigFile(info);
					}

					if (isValidated)
					{
						Int64 offset = 0;
						// Layout, each number as an 8-byte Int64 in machine byte order:
						// TotalBytes, Position, ReceivingBytes, then per range positionLength,
						// fromPosition, toPosition, receivingBytes, a URL byte length and its
						// UTF-8 bytes, then the same for referUrl.
						FileStream m_configstream = this.m_configstream;

						m_configstream.Seek(offset, SeekOrigin.Begin);
						byte[] array = BitConverter.GetBytes(info.TotalBytes);
						m_configstream.Write(array, ( int )offset, array.Length);

						array = BitConverter.GetBytes(info.Position);
						m_configstream.Write(array, ( int )offset, array.Length);

						array = BitConverter.GetBytes(info.ReceivingBytes);
						m_configstream.Write(array, ( int )offset, array.Length);

						Int64 totalreceivingbytes = 0;
						foreach (MultiThreadDownloadSubThreadInfo item in info.segmentList)
						{
							// Records where this range's record starts, so that
							// updateConfigFileSubReceivingBytes can later rewrite its
							// receivingBytes field in place.
							item.offSet = m_configstream.Position;

							array = BitConverter.GetBytes(item.positionLength);
							m_configstream.Write(array, 0, array.Length);

							array = BitConverter.GetBytes(item.fromPosition);
							m_configstream.Write(array, 0, array.Length);

							array = BitConverter.GetBytes(item.toPosition);
							m_configstream.Write(array, 0, array.Length);

							array = BitConverter.GetBytes(item.receivingBytes);
							m_configstream.Write(array, 0, array.Length);

							byte[] bytes = System.Text.Encoding.UTF8.GetBytes(item.fileUrl);
							array = BitConverter.GetBytes(bytes.LongLength);
							m_configstream.Write(array, 0, array.Length);
							m_configstream.Write(bytes, 0, bytes.Length);

							bytes = System.Text.Encoding.UTF8.GetBytes(item.referUrl);
							array = BitConverter.GetBytes(bytes.LongLength);
							m_configstream.Write(array, 0, array.Length);
							m_configstream.Write(bytes, 0, bytes.Length);

							totalreceivingbytes += item.receivingBytes;
						}
						// Closing flushes the file; later updates reopen it through
						// validateConfigFile.
						closeConfigstream();

					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}

		private void updateConfigFileSubReceivingBytes(MultiThreadDownloadItemInfo info)
		{
			lock (this.syncRoot)
			{
				try
				{
					bool isValidated = true;

					if (this.m_configstream == null)
					{
						isValidated = this.validateConfigFile(info);
					}

					if (isValidated && info.BytesWritten > 0)
					{
						foreach (var item in info.segmentList)
						{
							if (info.Position >= item.fromPosition && info.Position < item.toPosition)
							{
								var array = BitConverter.GetBytes(item.receivingBytes);
								// Skips the three 8-byte fields before receivingBytes: with offSet
								// 24, the write lands at byte 48.
								this.m_configstream.Seek(item.offSet + array.LongLength * 3, SeekOrigin.Begin);
								this.m_configstream.Write(array, 0, array.Length);
								break;
							}
						}
					}

				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}

		/// <summary>
		/// 接首响应
		/// </summary>
		/// <param name="info">The download item.</param>
		private void loadingEventHandler(MultiThreadDownloadItemInfo info)
		{
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				try
				{
					// LoadingStatus is set by whichever request was sent last and tells which
					// reply this callback belongs to.
					if (info.LoadingStatus == NSDownloadStatus.kReceivingContentLength)
					{
						info.Status = NSTaskState.Waiting;
						// A fresh length response restarts the count, because buildSegmentlist
						// lays out the ranges again from byte 0.
						info.ReceivingBytes = 0;

						buildSegmentlist(info);

						writeConfigFileBasicDataAfterContentLengthResponse(info);

					}
					else if (info.LoadingStatus == NSDownloadStatus.kReceivingData)
					{
						info.Status = NSTaskState.Download;

						info.Spd_recvbytes += info.BytesWritten;
						info.Last_recvbytes += info.BytesWritten;
						if (writePositionContent(info))
						{
							// Saves resume state roughly every 5,000 bytes instead of per chunk:
							// with 2,048-byte chunks, the third chunk brings the total to 6,144
							// and triggers the save.
							if (info.Last_recvbytes > 5 * 1000)
							{
								info.Last_recvbytes = 0;
								updateConfigFileSubReceivingBytes(info);
							}
						}
					}
					else if (info.LoadingStatus == NSDownloadStatus.kFinishedloading)
					{
						Console.WriteLine("Finished Downloading " + info.HttpMethod);
						// After a data request, a short body restarts the task, which sends a
						// ranged GET again.
						if (info.HttpMethod != "HEAD")
						{
							if (info.ReceivingBytes >= info.TotalBytes)
							{
								downloadCompletedHandler(info);
							}
							else
							{
								startOrResumeDownload(info);
							}
						} 
						else if (info.HttpMethod == "HEAD")
						{
							// After the length probe, both counters must be positive, or the task
							// fails and releases its files.
							if (info.ReceivingBytes <= 0 || info.TotalBytes <= 0)
							{
								info.Status = NSTaskState.Failed;
								info.BytesWritten = 0;

								executeFailedCallback(info);
								closeFileStream();
							}
							else if (info.ReceivingBytes >= info.TotalBytes)
							{
								downloadCompletedHandler(info);
							}
							else
							{
								startOrResumeDownload(info);
							}
						}
					}
					else if (info.LoadingStatus == NSDownloadStatus.kFailedWithError)
					{
						info.Status = NSTaskState.Failed;
						info.BytesWritten = 0;
						executeFailedCallback(info);
						closeFileStream();
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
		}

		/// <summary>
		/// 计算分块
		/// </summary>
		/// <param name="info">The download item.</param>
		private void buildSegmentlist(MultiThreadDownloadItemInfo info)
		{
			// Both branches set averageLength to 1, so there is exactly one range and filelength
			// stays TotalBytes.
			long averageLength = info.TotalBytes / (1024 * 1024 * 1L);
			long filelength = info.TotalBytes;
			if (averageLength > 1)
			{
				averageLength = 1;
			}
			else
			{
				averageLength = 1;
			}
			filelength /= averageLength;

			if (info.segmentList == null)
			{
				info.segmentList = new System.Collections.Generic.List<MultiThreadDownloadSubThreadInfo>();
			}
			else
			{
				info.segmentList.Clear();
			}

			long i = 0;
			long fromPosition = 0;
			for (; i < averageLength; i++)
			{
				MultiThreadDownloadSubThreadInfo subItem = new MultiThreadDownloadSubThreadInfo(i);
				subItem.fromPosition = fromPosition;
				if (i == averageLength - 1)
				{
					// The range end is inclusive: with TotalBytes 5000, the single range is 0 to
					// 4999 and the header reads "bytes=0-4999".
					subItem.toPosition = info.TotalBytes - 1; 
				}
				else
				{
					subItem.toPosition = fromPosition + filelength - 1; 
				}
				subItem.fileUrl = info.FileUrl;
				subItem.referUrl = info.ReferUrl;
				string rangestr = string.Format("bytes={0}-{1}", subItem.fromPosition, subItem.toPosition);
				subItem.rangeKey = string.Format("Range({0}-{1})", subItem.fromPosition, subItem.toPosition);
				subItem.headers = NSDictionary.FromObjectAndKey((NSString)rangestr,
				                                                (NSString)("Range")); 
				info.segmentList.Add(subItem);
				// The next range starts after this inclusive end, so the ranges do not overlap.
				fromPosition = subItem.toPosition + 1;
			}
		}

		private void executeStateChangedCallback(MultiThreadDownloadItemInfo info)
		{
			if (DownloadCompletedEvent != null)
			{
				DownloadCompletedEvent(info);
			}
		}

		private void dowloadProgressHandler(MultiThreadDownloadItemInfo info)
		{
			if (ProgressChanged != null)
			{
				ProgressChanged(info);
			}
		}

		private void executeFailedCallback(MultiThreadDownloadItemInfo info)
		{
			if (Failerror != null)
			{
				// Passes this item as the sender so the owner can tell which task failed.
				Failerror(this, info);
			}
		}

		private void executeFinishedCallback(MultiThreadDownloadItemInfo info)
		{
			if (Finishedloading != null)
			{
				Finishedloading(this, info);
			}
		}

		private void startOrResumeDownload(MultiThreadDownloadItemInfo info)
		{
			//start or resume download
			info.Status = NSTaskState.Waiting;
			info.BytesWritten = 0;
			// Status passes through Waiting to Download at once, and only Download is reported to
			// the listeners.
			info.CreatedTime = DateTime.Now;
			info.Status = NSTaskState.Download;

			executeStateChangedCallback(info);

			// With nothing received or no ranges there is nothing to resume, so the length is
			// probed again.
			if (info.ReceivingBytes == 0 || info.segmentList.Count == 0)
			{
				sendTotalContentLengthRequest(info);
			}
			else
			{
				sendLoadingDataRequest(info, "GET");
			}
		}

		private void downloadCompletedHandler(MultiThreadDownloadItemInfo info)
		{
			try
			{
				// The timer is stopped first so that no tick can pause or report the task while it
				// completes.
				if (m_GetProgressTimer != null)
				{
					m_GetProgressTimer.Stop();
					m_GetProgressTimer.Dispose();
					m_GetProgressTimer = null;
				}

				// The temp file must be closed before File.Move, and any old file at FilePath is
				// deleted first so that the move succeeds.
				closeFileStream();

				if (File.Exists(info.FilePath))
				{
					File.Delete(info.FilePath);
				}
				if (File.Exists(info.TempPath))
				{
					File.Move(info.TempPath, info.FilePath);
				}

				// After the move, only the config file is left for deleteFile to remove.
				deleteFile(info);

				info.Status = NSTaskState.Completed;
				info.CompletedTime = DateTime.Now;
				info.ReceivingBytes = info.TotalBytes;
				info.LoadingStatus = NSDownloadStatus.kSuccess;

				// DownloadCompletedEvent fires before Finishedloading, both after every field has
				// reached its completed state.
				executeStateChangedCallback(info);
				executeFinishedCallback(info);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		private bool readConfigFileHook(MultiThreadDownloadItemInfo info)
		{
			bool isReaded = false;
			try
			{
				FileStream m_configstream = this.m_configstream;
				// An empty or unopened config file counts as no saved state, which makes the
				// caller probe the length.
				if (m_configstream != null && m_configstream.Length > 0)
				{
					isReaded = true;
					lock (syncRoot)
					{
						// Each numeric field is read with an 8-byte buffer, the size of one Int64.
						long defaultOffset = BitConverter.GetBytes(0L).LongLength;
						byte[] array = new byte[defaultOffset];
						m_configstream.Read(array, 0, array.Length);
						info.TotalBytes = BitConverter.ToInt64(array, 0);

						m_configstream.Read(array, 0, array.Length);
						info.Position = BitConverter.ToInt64(array, 0);

						m_configstream.Read(array, 0, array.Length);
						info.ReceivingBytes = BitConverter.ToInt64(array, 0);

						info.segmentList.Clear();
						// Records are read until fewer than two bytes remain, in the same order
						// writeConfigFileBasicDataAfterContentLengthResponse wrote them.
						while (m_configstream.Position < m_configstream.Length - 1)
						{
							MultiThreadDownloadSubThreadInfo item = new MultiThreadDownloadSubThreadInfo();
							item.offSet = m_configstream.Position;

							//读取 originalLength
							m_configstream.Read(array, 0, array.Length);
							item.positionLength = BitConverter.ToInt64(array, 0);


							//读取fromPosition
							m_configstream.Read(array, 0, array.Length);
							item.fromPosition = BitConverter.ToInt64(array, 0);


							//读取toPosition
							m_configstream.Read(array, 0, array.Length);
							item.toPosition = BitConverter.ToInt64(array, 0);


							//读取receivingBytes
							m_configstream.Read(array, 0, array.Length);
							item.receivingBytes = BitConverter.ToInt64(array, 0);


							//读取长度
							m_configstream.Read(array, 0, array.Length);
							defaultOffset = BitConverter.ToInt64(array, 0);

							//读取Url
							byte[] arrayByte = new byte[defaultOffset];
							m_configstream.Read(arrayByte, 0, arrayByte.Length);
							item.fileUrl = System.Text.Encoding.UTF8.GetString(arrayByte);


							m_configstream.Read(array, 0, array.Length);
							defaultOffset = BitConverter.ToInt64(array, 0);
							arrayByte = new byte[defaultOffset];
							m_configstream.Read(arrayByte, 0, arrayByte.Length);
							item.referUrl = System.Text.Encoding.UTF8.GetString(arrayByte);

							if (item.rangelength > 0)
							{
								// The range resumes after the bytes already saved: with from 0, to
								// 999 and 400 received, the header is "bytes=400-999".
								string rangestr = string.Format("bytes={0}-{1}", item.fromPosition + item.receivingBytes, item.toPosition);
								item.rangeKey = string.Format("Range({0}-{1})", item.fromPosition + item.receivingBytes, item.toPosition);
								item.headers = NSDictionary.FromObjectAndKey((NSString)rangestr,
																	         (NSString)("Range")); 
								// Only ranges with a positive rangelength are kept, so
								// sendLoadingDataRequest never asks for a finished range.
								info.segmentList.Add(item);

							}
						}
					}
					Console.WriteLine("Position:{0} Received Bytes: {1}", info.Position, info.ReceivingBytes);

					// Rewinds the stream because the later in-place updates seek from the
					// beginning.
					m_configstream.Seek(0, SeekOrigin.Begin);//恢复到起始点定位。 
				}
				else
				{
					info.ReceivingBytes = 0;
					info.Last_recvbytes = 0;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}

			return isReaded;
		}

		private void cancelHook()
		{
			// The timer is only stopped, not disposed, so beginOrResumeDownloadTask can start it
			// again.
			if (m_GetProgressTimer != null)
			{
				m_GetProgressTimer.Stop();
			}
			if (urlConnection != null)
			{
				urlConnection.Cancel();
				urlConnection.Dispose();
				urlConnection = null;
			}
		}

		internal void beginOrResumeDownloadTask(MultiThreadDownloadItemInfo info)
		{
			lock (syncRoot)
			{
				#region work
				if (info != null)
				{
					info.Status = NSTaskState.Download;
					info.IsDelete = false;
					info.Cancel = false;
					if (validateFile(info))
					{
						// No saved state, no received bytes or no ranges all lead to a fresh
						// length probe; only saved progress with ranges resumes with a ranged GET.
						if (!readConfigFileHook(info))
						{
							sendTotalContentLengthRequest(info);
						}
						else if (info.ReceivingBytes == 0 || info.segmentList.Count == 0)
						{
							sendTotalContentLengthRequest(info);
						}
						else
						{
							sendLoadingDataRequest(info, "GET");
						}
					}
					if (m_GetProgressTimer == null)
					{
						m_GetProgressTimer = new System.Timers.Timer(1000);//实例化Timer类，设置间隔时间为；（单位：毫秒）；   
						// Removing the handler before adding it keeps a single subscription on
						// this timer.
						m_GetProgressTimer.Elapsed -= new System.Timers.ElapsedEventHandler(GetProgressTimer_Elapsed);
						m_GetProgressTimer.Elapsed += new System.Timers.ElapsedEventHandler(GetProgressTimer_Elapsed);
					}
					// Idle ticks count from each start or resume, so an earlier idle pause does
					// not pause the resumed task on its first tick without bytes.
					this.counterTimeOutLoadingData = 0;
					m_GetProgressTimer.Start(); 
				}
				#endregion
			}
		}

		internal void pauseDownloadTask(MultiThreadDownloadItemInfo info)
		{
			// Saves the full resume state before the connection is cancelled, so that the next
			// start resumes from the last written Position.
			writeConfigFileBasicDataAfterContentLengthResponse(info);

			cancelHook();
			closeFileStream();

			info.Cancel = true;
			info.IsDelete = false;
			info.LoadingStatus = NSDownloadStatus.kStoploading;
			info.Status = NSTaskState.Stop;
			info.CompletedTime = DateTime.Now;
			info.Speed = string.Empty;
			info.BytesWritten = 0;
			executeStateChangedCallback(info);
			dowloadProgressHandler(info);
		}

		internal void deleteDownloadTask(MultiThreadDownloadItemInfo info)
		{
			info.IsDelete = true;
			info.Cancel = true;

			cancelHook();
			closeFileStream();

			// Unlike pause, this removes the temp and config files, so a later start begins from
			// zero.
			deleteFile(info);
			executeStateChangedCallback(info);
			info.BytesWritten = 0;
			info.ReceivingBytes = 0;
			dowloadProgressHandler(info);
		}

		internal void updateCurrentDownloadTask(MultiThreadDownloadItemInfo info)
		{
			Console.WriteLine("usercancel upgrade resource");

			info.Cancel = true;
			info.Status = NSTaskState.Stop;
			info.BytesWritten = 0;
			info.ReceivingBytes = 0;
			info.TotalBytes = 0;
			info.Position = 0;
			info.CompletedTime = DateTime.Now;

			// Copies the new descriptive fields into ItemInfo and zeroes its counters, then
			// deletes the files at info's paths so that the next start downloads from scratch.
			ItemInfo.SavePath = info.SavePath;
			ItemInfo.FileUrl = info.FileUrl;
			ItemInfo.ReferUrl = info.ReferUrl;
			ItemInfo.SourceUrl = info.SourceUrl;
			ItemInfo.version = info.version;
			ItemInfo.Tag = info.Tag;
			ItemInfo.Iconfile = info.Iconfile;
			ItemInfo.FileName = info.FileName;
			ItemInfo.AppName = info.AppName;
			ItemInfo.Status = info.Status;
			ItemInfo.Position = 0;
			ItemInfo.TotalBytes = 0;
			ItemInfo.ReceivingBytes = 0;
			ItemInfo.BytesWritten = 0;

			cancelHook();
			closeFileStream();
			deleteFile(info);
			executeStateChangedCallback(info);
		}
	}
}
