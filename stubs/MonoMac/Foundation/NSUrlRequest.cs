// Stand-in for MonoMac's NSUrlRequest (MonoMac.Foundation): a URL, a cache policy, a timeout in
// seconds, a method, header fields and a body, turned into an HttpWebRequest when a connection sends it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace MonoMac.Foundation
{
	public enum NSUrlRequestCachePolicy
	{
		UseProtocolCachePolicy = 0,
		ReloadIgnoringLocalCacheData = 1,
		ReloadIgnoringCacheData = 1,
	}

	public class NSUrlRequest : NSObject
	{
		internal NSUrl url;
		private readonly NSUrlRequestCachePolicy cachePolicy;
		internal double timeout;
		internal string method = "GET";
		internal readonly Dictionary<string, string> headerFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		internal NSData body;

		internal NSUrlRequest() : this(null, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60)
		{
		}

		public NSUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
		{
			this.url = url;
			this.cachePolicy = cachePolicy;
			this.timeout = timeoutInterval;
		}

		public NSUrl Url
		{
			get { return url; }
		}

		public string HttpMethod
		{
			get { return method; }
		}

		public NSDictionary Headers
		{
			get
			{
				NSMutableDictionary fields = new NSMutableDictionary();
				foreach (KeyValuePair<string, string> entry in headerFields)
					fields.Add(new NSString(entry.Key), new NSString(entry.Value));
				return fields;
			}
		}

		/// <summary>Creates the request and, for a body, sends it (so this may fail as sending does).</summary>
		internal virtual HttpWebRequest CreateWebRequest()
		{
			if (url == null)
				throw new ArgumentNullException("url");
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.uri);
			if (timeout > 0)
				request.Timeout = request.ReadWriteTimeout = (int)Math.Min(int.MaxValue, timeout * 1000);
			if (cachePolicy == NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData)
				request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
			request.Method = method;
			foreach (KeyValuePair<string, string> entry in headerFields)
				SetHeader(request, entry.Key, entry.Value);
			if (body != null)
			{
				byte[] content = body.bytes;
				if (request.ContentType == null)
					request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = content.Length;
				using (Stream stream = request.GetRequestStream())
					stream.Write(content, 0, content.Length);
			}
			return request;
		}

		/// <summary>HttpWebRequest takes its restricted headers (Range, User-Agent, ...) through properties.</summary>
		private static void SetHeader(HttpWebRequest request, string name, string value)
		{
			switch (name.ToLowerInvariant())
			{
				case "range":
					// Only "bytes=first-last" or "bytes=first-" is understood here, as one range;
					// Foundation sends a Range header unchanged.
					string[] range = value.Substring(value.IndexOf('=') + 1).Split('-');
					if (range[1].Length > 0)
						request.AddRange(long.Parse(range[0]), long.Parse(range[1]));
					else
						request.AddRange(long.Parse(range[0]));
					break;
				case "user-agent": request.UserAgent = value; break;
				case "content-type": request.ContentType = value; break;
				case "accept": request.Accept = value; break;
				case "referer": request.Referer = value; break;
				default: request.Headers[name] = value; break;
			}
		}
	}
}
