namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The state of a download task, stored as an integer in BreakPointItems.Status. All only selects: it is never stored (Insert_Task writes Waiting for it).
	/// </summary>
	public enum NSTaskState
	{
		All,
		Waiting,
		Download,
		Stop,
		Failed,
		Combining,
		Completed,
	}
}
