// Stand-in for MonoMac's NSUrlConnection (MonoMac.Foundation): sends a request with HttpWebRequest.
// As in Foundation, an HTTP error status still returns the body; only a failed transfer gives an error
// (NSURLErrorDomain with the Foundation code for a timeout, an unknown host or a refused connection).
using System;
using System.IO;
using System.Net;

namespace MonoMac.Foundation
{
	public class NSUrlConnection : NSObject
	{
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
					response = new NSUrlResponse();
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
