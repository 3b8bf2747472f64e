/*
 * Sends HTTP requests through Cocoa's URL loading classes: a background GET that saves to a file
 * and reports progress, blocking GETs that return bytes or save them, and blocking POSTs of text
 * or bytes; it also wraps System.Web URL and HTML encoding. Failures are caught and printed to the
 * console or appended to a daily log under Folder.DocumentFolder, so callers see them only as
 * false, null, empty results or an error out parameter. The byte counter and progress delegate are
 * per-instance fields; GetInstance hands out one shared instance, though the public constructor
 * allows others.
 */
using System;
using System.IO;
using System.Web;
using System.Runtime.InteropServices;
using MonoMac.Foundation;

namespace quameVik.CoreFoundation
{
	public class Http
	{
		#region Delegate
		public delegate void ProgressChangedEventHandler (object sender, DownLoadEventArgs e);
		#endregion

		#region private Member
		/// <summary>
		/// Running total of bytes written for the current download; reset when DownfileIn starts
		/// and summed in the progress handler.
		/// </summary>
		private ulong m_uRecived;
		NSHttpDelegate nsHttpdelegate;
		#endregion

		#region Singleton
		private static Http m_NSHttp = null;
		private static object syncRoot = new object ();

		public Http ()
		{
		}

		///<summary>
		/// Http 静态实例
		///</summary>
		public static Http GetInstance ()
		{
			// The first caller creates the instance; once set, every call returns the same object.
			if (m_NSHttp == null) {
				lock (syncRoot) { 
					m_NSHttp = new Http (); 
				}
			}

			return m_NSHttp;
		}
		#endregion

		#region UrlEncode
		public string UrlEncode (string value)
		{
			string encodeValue = value;
			try {
				
				// Sets the process-wide encoder to the default before each call so HttpUtility
				// uses it.
				System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
				// Spaces become "+" and reserved characters become percent escapes, e.g. "a b&c"
				// gives "a+b%26c"; if encoding throws, the input comes back unchanged.
				encodeValue = System.Web.HttpUtility.UrlEncode (value);
			} catch (Exception ex) {
				Console.WriteLine ("UrlEncode出错:{0}", ex.ToString ());
			}

			return encodeValue;
		}
		#endregion

		#region UrlDecode
		public string UrlDecode (string value)
		{
			string decodeValue = value;
			try {
				
				System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
				// Reverses UrlEncode, so "a+b%26c" gives "a b&c"; on an exception the input is
				// returned as is.
				decodeValue = System.Web.HttpUtility.UrlDecode (value);
			} catch (Exception ex) {
				Console.WriteLine ("UrlEncode出错:{0}", ex.ToString ());
			}
			return decodeValue;
		}
		#endregion

		#region HtmlDecode
		public string HtmlDecode (string value)
		{
			string decodeValue = value;
			try {
				
				System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
				// Turns entities back into characters, e.g. "&lt;b&gt;" becomes "<b>".
				decodeValue = System.Web.HttpUtility.HtmlDecode (value);
			} catch (Exception ex) {
				Console.WriteLine ("HtmlDecode:{0}", ex.ToString ());
			}
			return decodeValue;
		}
		#endregion

		#region - Downfile -
		private bool DownfileIn (string url, string file, ProgressChangedEventHandler progress = null)
		{
			bool isSuccess = false;
			try {
				// Removes any earlier file at the target path before the download begins.
				CoreUtil.LocalizationExtensions.DeleteFile (file);
				m_uRecived = 0;
				using (new NSAutoreleasePool ()) {
					NSMutableUrlRequest request = new NSMutableUrlRequest (NSUrl.FromString (url));
					NSUrlConnection conn = null;
					request.HttpMethod = "GET";
					nsHttpdelegate = new NSHttpDelegate (file, url, 100);
					// Runs for each report from the delegate: adds the chunk size to m_uRecived,
					// copies status, data and lengths into DownLoadEventArgs and passes them to
					// the caller's handler. Any exception inside is swallowed.
					nsHttpdelegate.OnHttpDownloadHandler += delegate(NSHttpDownloadEventArgs e) {
						try {
							string fileName = System.IO.Path.GetFileName (e.Filepath);
							m_uRecived += e.bytesWritten;
							DownLoadEventArgs args = new DownLoadEventArgs (e.urlString, e.Filepath, fileName, (long)e.totalBytesLength, (long)m_uRecived);
							args.FinishedStatus = e.DownloadStatus;
							args.receivedData = e.receivedData;
							args.ReceiveLength = (long)e.receivedLength;
							args.totalBytesLength = (long)e.totalBytesLength;
							if (progress != null) {
								progress (this, args);
							}
							// The caller sets Cancel on the args to stop the transfer; conn is
							// captured by this closure and stays null only until FromRequest below
							// returns.
							if (args.Cancel) {
								if (conn != null) {
									conn.Cancel ();
								}
								return;
							}
						} catch {
						}
					};
					// Starts the transfer asynchronously; the method returns without waiting for
					// it.
					conn = NSUrlConnection.FromRequest (request, nsHttpdelegate);
					conn.Start ();
				}
				// True means the connection was started, not that the file arrived; completion is
				// reported through the progress handler's FinishedStatus.
				isSuccess = true;
			} catch (Exception ex) {
				Console.WriteLine (ex.ToString ());
			}
			return isSuccess;
		}
		#endregion

		#region - 同步体系 -
		/// <summary>
		/// Download and save file
		/// </summary>
		/// <param name="url">The source url</param>
		/// <param name="path">Local path</param>
		/// <param name="timeOut">time out</param>
		public bool DownloadFileForSync (string url, string path, int timeOut = 60)
		{
			
			string responeText;
			// The string-error overload returns null on a request error or an unparsable URL, so
			// both end in a false result.
			NSData data = sendSynchronousRequest (url, out responeText, timeOut);
			bool isSuccess = false;
			// An empty body counts as failure and no file is written.
			if (data != null && data.Length > 0) {
				try {
					byte[] receiveBuffer = new byte[data.Length];
					// Copies the unmanaged NSData bytes into a managed array; the length is cast
					// to int, so bodies are limited to that range.
					Marshal.Copy (data.Bytes, receiveBuffer, 0, (int)data.Length);
					// FileMode.Create overwrites any existing file at path.
					using (Stream streamToWrite = new FileStream (path, FileMode.Create)) {
						streamToWrite.Write (receiveBuffer, 0, receiveBuffer.Length);
						streamToWrite.Close ();
					}
					isSuccess = true;
				} catch (Exception e) {
					Console.WriteLine (e.Message);
				}
			}
			return isSuccess;
		}

		public void sendSynchronousRequest (string url, ref NSData returndata, EventHandler callback)
		{
			string responeText;
			// Uses the 30-second default timeout; the callback then fires on the calling thread
			// with EventArgs.Empty, whether or not data came back.
			returndata = sendSynchronousRequest (url, out responeText);

			if (callback != null) {
				callback (this, EventArgs.Empty);
			}
		}

        public NSData sendSynchronousRequest(string url, out NSError error, int timeOut = 30)
        {
            NSData responedata = null;
            // A null error with a null result means the URL could not be parsed or an exception
            // occurred.
            error = null;
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    NSUrlResponse response = new NSUrlResponse();
                    NSUrl nsurl = NSUrl.FromString(url);
                    NSError Error = new NSError();
                    // NSUrl.FromString returns null for an unparsable URL, and then nothing is
                    // sent.
                    if (nsurl != null)
                    {
                        try
                        {
                            request.Url = nsurl;
                            request.HttpMethod = "GET";
                            request.TimeoutInterval = timeOut;
                            // Blocks the calling thread until the response arrives or timeOut
                            // seconds pass.
                            responedata = NSUrlConnection.SendSynchronousRequest(request, out response, out Error);
                            if (Error != null)
                            {
                                Console.WriteLine("sendSynchronousRequest:" + Error.ToString());
                                error = Error;
                                // On a request error this overload returns empty data, not null,
                                // so callers can tell a failed request (empty data, error set)
                                // from a bad URL or exception (null).
                                responedata = NSData.FromString(string.Empty);
                            }

                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("sendSynchronousRequest:" + e.Message);
                        }
                        finally
                        {
                            if (request != null)
                                request.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("sendSynchronousRequest:" + e.Message);
            }
            return responedata;
        }

        public NSData sendSynchronousRequest(string url, out string errorText, int timeOut = 30)
        {
            NSData responedata = null;
            errorText = null;
            try
            {
                using (var pool = new NSAutoreleasePool())
                {
                    NSMutableUrlRequest request = new NSMutableUrlRequest();
                    NSUrlResponse response = new NSUrlResponse();
                    NSUrl nsurl = NSUrl.FromString(url);
                    NSError Error = new NSError();
                    if (nsurl != null)
                    {
                        try
                        {
                            request.Url = nsurl;
                            request.HttpMethod = "GET";
                            request.TimeoutInterval = timeOut;
                            responedata = NSUrlConnection.SendSynchronousRequest(request, out response, out Error);
                            if (Error != null)
                            {
                                errorText = Error.ToString();
                                // Unlike the NSError overload, a failed request returns null here,
                                // with the error's text in errorText.
                                responedata = null;
                            }

                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("sendSynchronousRequest:" + e.Message);
                        }
                        finally
                        {
                            request.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("sendSynchronousRequest:" + e.Message);
            }
            return responedata;
        }
		#endregion

		#region - 运行日志 -
		/// <summary>
		/// 运行日志
		/// </summary>
		private void RecordLogInfor (string strNews, string strPrev)
		{
			// Log files go to a "Log" folder under Folder.DocumentFolder, created on first use.
			string strPath = "Log";
			string strFolder= Path.Combine (Folder.DocumentFolder, strPath);
			try {
			if (!Directory.Exists (strFolder)) {
				Directory.CreateDirectory (strFolder);
			}
			// One file per day, named "Log" plus the eight-digit year-month-day and ".txt"; the
			// writer appends, so each call adds to that day's file.
			string strFileName = "Log" + DateTime.Now.ToString ("yyyyMMdd") + ".txt";
			strFileName = Path.Combine (strFolder, strFileName);
			using (StreamWriter sw = new StreamWriter (strFileName, true)) {
				// Each entry is a time-stamped header line, an optional "Url:" line with strPrev,
				// then the message.
				sw.WriteLine ("Time:"+ DateTime.Now.ToString () +"**************************<<recordlog>>"+"*********************************");
				if (!string.IsNullOrEmpty (strPrev))
					sw.WriteLine( "Url:"+strPrev);
				sw.WriteLine (strNews);
			}
			}
			catch(Exception exp)
			{
				Console.WriteLine(exp.ToString());
			}
		}
		#endregion

		#region - Post Http数据 -
		/// <summary>
		/// 发送通过Http协议发送文本数据
		/// </summary>
		/// <param name="url"></param>
		/// <param name="postdata"></param>
		/// <returns></returns>
		public string HttpPostData (string url, string postdata)
		{
			
			string results = string.Empty;
			try {
				NSUrl nsUrl = NSUrl.FromString (url);
				// Ignores locally cached responses and times out after 15 seconds.
				NSMutableUrlRequest request = new NSMutableUrlRequest (nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 15);
				request.HttpMethod = "POST";
				// Sends a fixed mobile-browser User-Agent with every text POST.
				request [@"User-Agent"] = @"Mozilla/5.0 (iPad; U; CPU iPhone OS 4_3_3 like Mac OS X; en-us) AppleWebKit/533.17.9 (KHTML, like Gecko) Version/5.0.2 Mobile/8J2 Safari/6533.18.5";
				request.Body = NSData.FromString (postdata);
				NSUrlResponse response = new NSUrlResponse ();
				NSError error = new NSError (new NSString ("1"), 0, new NSDictionary ());
				NSData data = NSUrlConnection.SendSynchronousRequest (request, out response, out error);
				// On failure the error's description becomes the return value and is logged, so
				// callers get error text in place of a response.
				if (error != null) {
					results = error.ToString ();
					RecordLogInfor (error.ToString (), "Url:" + url);
				} else if (data.Length > 0) {
					results = data.ToString ();
				}
			} catch (Exception ex) {

				// Only the exception's Source is logged, under the marker "1", and the empty
				// string is returned.
				RecordLogInfor (ex.Source, "1");
			}
			return results;
		}
		#endregion

		#region - Post Http/Https数据 -
		/// <summary>
		/// 发送数据
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="bytdata">二进制数据</param>
		public byte[] HttpPostData (string url, byte[] bytdata, out NSError error)
		{
			byte[] results = null;
			// Starts as a fresh NSError, then becomes the request error, or null on success.
			error = new NSError ();
			try {
				using (var pool = new NSAutoreleasePool ()) {
					NSUrl nsUrl = NSUrl.FromString (url);
					NSMutableUrlRequest request = new NSMutableUrlRequest (nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 15);
					request.HttpMethod = "POST";
					request.Body = NSData.FromArray (bytdata);
					NSUrlResponse response = new NSUrlResponse ();
					NSError Error = new NSError (new NSString ("1"), 0, new NSDictionary ());
					NSData nsData = NSUrlConnection.SendSynchronousRequest (request, out response, out Error);
					// A failed request returns null with error set and logged.
					if (Error != null) {
						error = Error;
						RecordLogInfor (Error.ToString (), "Url:" + url);
					} else {
						// On success error is null and the result is a copy of the body, or null
						// if the body was empty.
						error = null;
						if (nsData.Length > 0) {
							results = new byte[nsData.Length];
							Marshal.Copy (nsData.Bytes, results, 0, (int)nsData.Length);
						}
					}
					response.Dispose ();
					request.Dispose ();
				}
			} catch (Exception ex) {
				// An exception also ends with error null and a null result, the same as an empty
				// successful body.
				error = null;
				RecordLogInfor (ex.Source, "1");
			}
			return results;
		}

		/// <summary>
		/// 发送数据
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="bytdata">二进制数据</param>
		public byte[] HttpPostData (string url, byte[] bytdata)
		{
			// Uses a 10-second timeout.
			return HttpPostData(url, bytdata, 10);
		}

		/// <summary>
		/// 发送数据
		/// </summary>
		/// <param name="url">Url</param>
		/// <param name="bytdata">二进制数据</param>
		/// <param name="timeout">设置超时时间</param>
		public byte[] HttpPostData (string url, byte[] bytdata, int timeout)
		{
			
			byte[] results = null;
			try {
				using (var pool = new NSAutoreleasePool ()) {
					NSUrl nsUrl = NSUrl.FromString (url);
					// The 15000 given here is replaced by timeout on the next line, so the
					// caller's value governs.
					NSMutableUrlRequest request = new NSMutableUrlRequest (nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 15000);
					request.HttpMethod = "POST";
					request.TimeoutInterval = timeout;
					request.Body = NSData.FromArray (bytdata);
					NSUrlResponse response = new NSUrlResponse ();
					
					NSError error = new NSError (new NSString ("1"), 0, new NSDictionary ());
					NSData data = NSUrlConnection.SendSynchronousRequest (request, out response, out error);
					// A failed request is only logged; this overload returns null, as it does for
					// an empty body or an exception.
					if (error != null) {
						RecordLogInfor (error.ToString (), "Url:" + url);
					} else {
						if (data.Length > 0) {
							results = new byte[data.Length];
							Marshal.Copy (data.Bytes, results, 0, (int)data.Length);
						}
					}
					response.Dispose ();
					request.Dispose ();
				}
			} catch (Exception ex) {
				RecordLogInfor (ex.Message, "1");
			}
			return results;
		}
		#endregion

		#region
		/// <summary>
		/// 异步下载并保存文件
		/// </summary>
		/// <returns><c>true</c>, if file was downloaded, <c>false</c> otherwise.</returns>
		/// <param name="url">URL.</param>
		/// <param name="file">File.</param>
		/// <param name="progress">Progress.</param>
		public bool DownLoadFileForAsync(string url, string file, ProgressChangedEventHandler progress = null)
		{
			// Same contract as DownfileIn: true once the connection starts, with progress and
			// completion reported through progress.
			return DownfileIn(url, file, progress);
		}
		#endregion
	}
}
//End Class
