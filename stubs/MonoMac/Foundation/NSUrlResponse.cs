// Stand-in for MonoMac's NSUrlResponse (MonoMac.Foundation): the answer to a request: the URL it came
// from (after redirects), the length the server announced (-1 when unknown) and a file name for it.
using System;
using System.IO;
using System.Net;

namespace MonoMac.Foundation
{
	public class NSUrlResponse : NSObject
	{
		private readonly NSUrl url;
		private readonly long expectedContentLength = -1;
		private readonly string suggestedFilename;

		public NSUrlResponse()
		{
		}

		internal NSUrlResponse(WebResponse response)
		{
			url = new NSUrl(response.ResponseUri);
			expectedContentLength = response.ContentLength;
			suggestedFilename = FileNameOf(response);
		}

		public NSUrl Url
		{
			get { return url; }
		}

		public long ExpectedContentLength
		{
			get { return expectedContentLength; }
		}

		public string SuggestedFilename
		{
			get { return suggestedFilename; }
		}

		/// <summary>The Content-Disposition file name, else the URL's last path part, else "Unknown".</summary>
		private static string FileNameOf(WebResponse response)
		{
			string disposition = response.Headers["Content-Disposition"];
			int at = disposition == null ? -1 : disposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
			if (at >= 0)
			{
				string name = disposition.Substring(at + "filename=".Length).Split(';')[0].Trim().Trim('"');
				if (name.Length > 0)
					return name;
			}
			string last = Path.GetFileName(Uri.UnescapeDataString(response.ResponseUri.AbsolutePath));
			return string.IsNullOrEmpty(last) ? "Unknown" : last;
		}
	}
}
