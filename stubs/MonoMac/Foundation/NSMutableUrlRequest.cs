// Stand-in for MonoMac's NSMutableUrlRequest (MonoMac.Foundation): an NSUrlRequest whose URL, method,
// timeout, header fields and body can be set.
using System.Collections.Generic;

namespace MonoMac.Foundation
{
	public class NSMutableUrlRequest : NSUrlRequest
	{
		public NSMutableUrlRequest()
		{
		}

		public NSMutableUrlRequest(NSUrl url) : this(url, NSUrlRequestCachePolicy.UseProtocolCachePolicy, 60)
		{
		}

		public NSMutableUrlRequest(NSUrl url, NSUrlRequestCachePolicy cachePolicy, double timeoutInterval)
			: base(url, cachePolicy, timeoutInterval)
		{
		}

		public new NSUrl Url
		{
			get { return url; }
			set { url = value; }
		}

		public new string HttpMethod
		{
			get { return method; }
			set { method = value; }
		}

		public double TimeoutInterval
		{
			get { return timeout; }
			set { timeout = value; }
		}

		public NSData Body
		{
			get { return body; }
			set { body = value; }
		}

		/// <summary>Setting replaces every header field with the dictionary's.</summary>
		public new NSDictionary Headers
		{
			get { return base.Headers; }
			set
			{
				headerFields.Clear();
				if (value != null)
					foreach (KeyValuePair<NSObject, NSObject> entry in value.items)
						headerFields[entry.Key.ToString()] = entry.Value.ToString();
			}
		}

		public string this[string headerField]
		{
			get
			{
				string value;
				return headerFields.TryGetValue(headerField, out value) ? value : null;
			}
			set { headerFields[headerField] = value; }
		}
	}
}
