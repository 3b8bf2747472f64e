namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Where a download task came from; All only selects (the task store keeps no source).
	/// </summary>
	public enum TaskSource
	{
		All,
	}
}
