namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Which installed apps to list: Any takes both kinds.
	/// </summary>
	public enum ApplicationType
	{
		User = 0,
		System = 1,
		Any = 2,
	}
}
