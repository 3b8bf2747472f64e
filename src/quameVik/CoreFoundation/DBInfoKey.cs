namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Keys of the stores' info tables (quameVik_info, DBInfo); each row is stored under the key's
	/// integer value.
	/// </summary>
	public enum DBInfoKey
	{
		key_Version = 0,
	}
}
