namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The music catalogue's file name and schema versions. Versions are major.minor: MusicDB stores
	/// them with ToString(2) as an unquoted SQL number.
	/// </summary>
	public static class DBKey
	{
		public const string Name = "quameVik_music_info.db";

		/// <summary>The schema this code creates: play_count and lrc_path (CreateTable_v130).</summary>
		public const string Version = "1.3";

		/// <summary>The schema before play_count and lrc_path.</summary>
		public const string Version_110 = "1.1";
	}
}
