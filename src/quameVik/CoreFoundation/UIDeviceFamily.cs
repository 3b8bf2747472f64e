namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Devices an app is built for; iPhone and iPad have the values of Info.plist's UIDeviceFamily.
	/// iPhoneAndiPad is 0, the value SoftManageDB stores as 3 (and reads 3 back as).
	/// </summary>
	public enum UIDeviceFamily
	{
		Unknow = -1,
		iPhone = 1,
		iPad = 2,
		iPhoneAndiPad = 0,
	}
}
