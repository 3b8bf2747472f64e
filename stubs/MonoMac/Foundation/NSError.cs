// Stand-in for MonoMac's NSError (MonoMac.Foundation): an error domain and code.
namespace MonoMac.Foundation
{
	public class NSError : NSObject
	{
		private readonly NSString domain;
		private readonly int code;

		public NSError()
		{
		}

		public NSError(NSString domain, int code)
		{
			this.domain = domain;
			this.code = code;
		}

		/// <summary>The user-info dictionary is not kept: nothing here reads it back.</summary>
		public NSError(NSString domain, int code, NSDictionary userInfo) : this(domain, code)
		{
		}

		public string LocalizedDescription
		{
			get { return ToString(); }
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", domain, code);
		}
	}
}
