namespace quameVik.CoreFoundation
{
	/// <summary>
	/// What a download is for, stored as an integer in BreakPointItems.Class. All only selects.
	/// </summary>
	public enum ResourceClass
	{
		All,
		Software,
		Plugins,
	}
}
