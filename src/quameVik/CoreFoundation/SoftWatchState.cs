using System;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// How a package came into the local library. Flags: queries select several states at once.
	/// </summary>
	[Flags]
	public enum SoftWatchState
	{
		FileNotExist = 1,
		FolderWatch = 2,
		UserAdd = 4,
		UserRemove = 8,
		OriginalExsit = 16,
	}
}
