// Stand-in for MonoMac's NSUrlRequest (MonoMac.Foundation): a URL, a cache policy and a timeout in
// seconds, turned into an HttpWebRequest when a connection sends it.
using System;
using System.Net;
using System.Net.Cache;

namespace MonoMac.Foundation
{
	public enum NSUrlRequestCachePolicy
	{
		UseProtocolCachePolicy = 0,
		ReloadIgnoringLocalCacheData = 1,
	}

	public class NSUrlRequest : NSObject
	{
		private readonly NSUrl url;
		private readonly NSUrlRequestCachePolicy cachePolicy;
		private readonly double timeout;

		public NSUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
		{
			this.url = url;
			this.cachePolicy = cachePolicy;
			this.timeout = timeoutInterval;
		}

		internal virtual HttpWebRequest CreateWebRequest()
		{
			if (url == null)
				throw new ArgumentNullException("url");
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.uri);
			if (timeout > 0)
				request.Timeout = request.ReadWriteTimeout = (int)Math.Min(int.MaxValue, timeout * 1000);
			if (cachePolicy == NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData)
				request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
			return request;
		}
	}
}
