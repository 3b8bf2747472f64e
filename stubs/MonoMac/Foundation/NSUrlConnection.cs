// Stand-in for MonoMac's NSUrlConnection (MonoMac.Foundation): sends a request with HttpWebRequest.
// As in Foundation, an HTTP error status still returns the body; only a failed transfer gives an error
// (NSURLErrorDomain with the Foundation code for a timeout, an unknown host or a refused connection).
// A connection with a delegate loads on a worker thread and calls the delegate there: the response,
// each piece of the body as it arrives, then the end or the failure. Redirects are followed. After
// Cancel the delegate hears nothing more (Cancel waits for a call already running on another thread).
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace MonoMac.Foundation
{
	public class NSUrlConnection : NSObject
	{
		private readonly NSUrlRequest request;
		private readonly NSUrlConnectionDelegate connectionDelegate;
		private readonly object gate = new object();
		private Thread worker;
		private HttpWebRequest webRequest;
		private volatile bool cancelled;

		public NSUrlConnection(NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate, bool startImmediately)
		{
			this.request = request;
			this.connectionDelegate = connectionDelegate;
			if (startImmediately)
				Start();
		}

		public static NSUrlConnection FromRequest(NSUrlRequest request, NSUrlConnectionDelegate connectionDelegate)
		{
			return new NSUrlConnection(request, connectionDelegate, true);
		}

		/// <summary>Starts loading once; later calls do nothing.</summary>
		public void Start()
		{
			lock (gate)
			{
				if (worker != null || cancelled)
					return;
				worker = new Thread(Load);
				worker.IsBackground = true;
				worker.Start();
			}
		}

		public void Cancel()
		{
			cancelled = true;
			HttpWebRequest pending = webRequest;
			if (pending != null)
				pending.Abort();
			lock (gate)
			{
			}
		}

		private void Load()
		{
			HttpWebResponse web = null;
			try
			{
				webRequest = request.CreateWebRequest();
				if (cancelled)
					return;
				try
				{
					web = (HttpWebResponse)webRequest.GetResponse();
				}
				catch (WebException ex) when (ex.Response is HttpWebResponse)
				{
					web = (HttpWebResponse)ex.Response;
				}
				NSHttpUrlResponse response = new NSHttpUrlResponse(web);
				if (!Tell(() => connectionDelegate.ReceivedResponse(this, response)))
					return;
				using (Stream body = web.GetResponseStream())
				{
					byte[] buffer = new byte[64 * 1024];
					int read;
					while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
					{
						byte[] piece = new byte[read];
						Buffer.BlockCopy(buffer, 0, piece, 0, read);
						if (!Tell(() => connectionDelegate.ReceivedData(this, new NSData(piece))))
							return;
					}
				}
				Tell(() => connectionDelegate.FinishedLoading(this));
			}
			catch (WebException ex)
			{
				NSError error = new NSError(new NSString("NSURLErrorDomain"), ErrorCode(ex.Status));
				Tell(() => connectionDelegate.FailedWithError(this, error));
			}
			catch (Exception)
			{
				NSError error = new NSError(new NSString("NSURLErrorDomain"), -1);
				Tell(() => connectionDelegate.FailedWithError(this, error));
			}
			finally
			{
				if (web != null)
					web.Close();
			}
		}

		/// <summary>Calls the delegate unless the connection was cancelled; false when it was.</summary>
		private bool Tell(Action call)
		{
			lock (gate)
			{
				if (cancelled)
					return false;
				call();
				return !cancelled;
			}
		}

		public static NSData SendSynchronousRequest(NSUrlRequest request, out NSUrlResponse response, out NSError error)
		{
			response = null;
			error = null;
			HttpWebResponse web = null;
			try
			{
				try
				{
					web = (HttpWebResponse)request.CreateWebRequest().GetResponse();
				}
				catch (WebException ex) when (ex.Response is HttpWebResponse)
				{
					web = (HttpWebResponse)ex.Response;
				}
				using (Stream body = web.GetResponseStream())
				using (MemoryStream copy = new MemoryStream())
				{
					body.CopyTo(copy);
					response = new NSHttpUrlResponse(web);
					return new NSData(copy.ToArray());
				}
			}
			catch (WebException ex)
			{
				error = new NSError(new NSString("NSURLErrorDomain"), ErrorCode(ex.Status));
			}
			catch (Exception)
			{
				error = new NSError(new NSString("NSURLErrorDomain"), -1);
			}
			finally
			{
				if (web != null)
					web.Close();
			}
			return null;
		}

		private static int ErrorCode(WebExceptionStatus status)
		{
			switch (status)
			{
				case WebExceptionStatus.Timeout: return -1001;
				case WebExceptionStatus.NameResolutionFailure: return -1003;
				case WebExceptionStatus.ConnectFailure: return -1004;
				default: return -1;
			}
		}
	}
}
