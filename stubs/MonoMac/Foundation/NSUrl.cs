// Stand-in for MonoMac's NSUrl (MonoMac.Foundation): an absolute System.Uri.
using System;

namespace MonoMac.Foundation
{
	public class NSUrl : NSObject
	{
		internal readonly Uri uri;

		internal NSUrl(Uri uri)
		{
			this.uri = uri;
		}

		/// <summary>Null for text that is no absolute URL, as Foundation gives nil.</summary>
		public static NSUrl FromString(string url)
		{
			Uri uri;
			return url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) ? new NSUrl(uri) : null;
		}

		/// <summary>The file URL of a local path.</summary>
		public static NSUrl FromFilename(string path)
		{
			return new NSUrl(new Uri(System.IO.Path.GetFullPath(path)));
		}

		/// <summary>The path, percent escapes decoded.</summary>
		public string Path
		{
			get { return Uri.UnescapeDataString(uri.AbsolutePath); }
		}

		public NSUrl AbsoluteUrl
		{
			get { return this; }
		}

		public override string ToString()
		{
			return uri.AbsoluteUri;
		}
	}
}
