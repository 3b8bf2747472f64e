namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Values are explicit; UnKnown is 0, the default of an unset field.
	/// </summary>
	public enum PackageType
	{
		UnKnown = 0,
		iPA = 1,
		PXL = 2,
	}
}
