// Stand-in for MonoMac's NSHttpUrlResponse (MonoMac.Foundation): an HTTP answer's status code and
// header fields (NSString names and values).
using System.Net;

namespace MonoMac.Foundation
{
	public class NSHttpUrlResponse : NSUrlResponse
	{
		private readonly int statusCode;
		private readonly NSMutableDictionary headerFields = new NSMutableDictionary();

		internal NSHttpUrlResponse(HttpWebResponse response) : base(response)
		{
			statusCode = (int)response.StatusCode;
			foreach (string name in response.Headers.AllKeys)
				headerFields.Add(new NSString(name), new NSString(response.Headers[name]));
		}

		public int StatusCode
		{
			get { return statusCode; }
		}

		public NSDictionary AllHeaderFields
		{
			get { return headerFields; }
		}
	}
}
