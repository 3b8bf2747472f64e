namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Devices an app is built for; iPhone and iPad have the values of Info.plist's UIDeviceFamily.
	/// </summary>
	public enum UIDeviceFamily
	{
		Unknow = 0,
		iPhone = 1,
		iPad = 2,
		iPhoneAndiPad = 3,
	}
}
