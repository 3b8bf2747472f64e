using System;

namespace quameVik.Device
{
	public partial class iPhoneDevice
	{
		/// <summary>
		/// The size of a file on the phone in bytes, 0 when it does not exist.
		/// </summary>
		public long FileSize(IntPtr afcHandle, string path)
		{
			iPhoneFileInfo info = GetFileInfo(afcHandle, path);
			return info != null ? info.st_size : 0;
		}
	}
}
