namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The kind of file downloaded, stored as an integer in BreakPointItems.Type. All only selects.
	/// </summary>
	public enum ResourceType
	{
		All,
		IPA,
	}
}
