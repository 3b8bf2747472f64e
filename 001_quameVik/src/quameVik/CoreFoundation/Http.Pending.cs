namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Until Http.cs joins the build (the HTTP issue): the one Http member Utility calls, doing what
	/// Http.UrlDecode does. Delete this file when Http.cs comes in.
	/// </summary>
	public class Http
	{
		private static Http mInstance;

		public static Http GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new Http();
			}
			return mInstance;
		}

		public string UrlDecode(string value)
		{
			return System.Web.HttpUtility.UrlDecode(value);
		}
	}
}
