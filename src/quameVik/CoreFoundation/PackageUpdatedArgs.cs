using System;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A stored package whose values changed (SoftManageDB's background crack re-check).
	/// </summary>
	public class PackageUpdatedArgs : EventArgs
	{
		public PackageUpdatedArgs(PackageInfo package)
		{
			this.Package = package;
		}

		public PackageInfo Package { get; private set; }
	}
}
