namespace SharePodLib.Ipod
{
	/// <summary>
	/// Keeps the music database as it was read beside the one on the phone (its .bak file) before
	/// it is written over.
	/// </summary>
	internal static class IPodBackup
	{
		internal static void Backup(IPod iPod)
		{
			iPod.ITunesDB.CopyBackupToPhone();
		}
	}
}
