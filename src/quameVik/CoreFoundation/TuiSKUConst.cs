namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The SKUs of the store client apps, as Utility.GetTuiAppSKU gives them.
	/// </summary>
	public static class TuiSKUConst
	{
		public const string IPADAPPCATEGORY_ID = "io.tui.paid";
		public const string IPHONEAPPCATEGORY_ID = "com.tui.release";
	}
}
