// Until the issues that bring them in: the classes of files still in the "not brought in yet"
// group that the music database and its records name. Each stops with NotSupportedException
// naming the file that holds the real class, except ArtworkHelper.CreatePid, which adding a
// track needs, and ArtworkHelper.DownloadFile, which the 4.x media library reader needs. The
// issue that builds a file deletes its class here.
using System;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers.Artwork
{
	/// <summary>Parsers/Artwork/ArtworkHelper.cs.</summary>
	public class ArtworkHelper
	{
		/// <summary>
		/// A new 64-bit persistent id, from a new GUID.
		/// </summary>
		public static long CreatePid()
		{
			return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
		}

		/// <summary>
		/// Copies a phone file to this machine over AFC, as ArtworkHelper.cs does first; the 4.x
		/// media library reader downloads its files with it.
		/// </summary>
		public static bool DownloadFile(IPod iPod, string strPathOnPhone, string strPathOnPC)
		{
			return iPod.FileSystem.Exists(iPod.MobileAfcHandle, strPathOnPhone)
				&& iPod.FileSystem.DownFromPhone(iPod.MobileAfcHandle, strPathOnPhone, strPathOnPC);
		}

		public static int GetAlbumKind(MediaType type)
		{
			throw new NotSupportedException("Parsers/Artwork/ArtworkHelper.cs is not in the build yet");
		}
	}

	/// <summary>Parsers/Artwork/IPodImage.cs.</summary>
	public class IPodImage
	{
	}
}

namespace SharePodLib
{
	/// <summary>The ArtworkDB container (artwork issue).</summary>
	internal class ArtworkDB
	{
		internal ArtworkDB(IPod iPod)
		{
		}

		internal void AddTrackArtwork(Track track, string file)
		{
			throw new NotSupportedException("The ArtworkDB container is not in the build yet");
		}
	}
}
