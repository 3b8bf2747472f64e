namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Only None is defined; it is 0, the default of an unset field.
	/// </summary>
	public enum SoftUpdateSource
	{
		None = 0,
	}
}
