// Until the issues that bring them in: the classes of files still in the "not brought in yet"
// group that the music database and its records name. Each stops with NotSupportedException
// naming the file that holds the real class, except ArtworkHelper.CreatePid, which adding a
// track needs. The issue that builds a file deletes its class here.
using System;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers.iTunesCDB
{
	/// <summary>SQLite media library readers: Parsers/iTunesCDB/SqliteMedia*.cs.</summary>
	public class SqliteMedia
	{
		public SqliteMedia(IPod iPod)
		{
		}

		public bool Reload(bool blnUpdate)
		{
			throw new NotSupportedException("Parsers/iTunesCDB/SqliteMedia.cs is not in the build yet");
		}
	}

	public class SqliteMediaLibrary
	{
		public SqliteMediaLibrary(IPod iPod)
		{
		}

		public bool Reload(bool blnUpdate)
		{
			throw new NotSupportedException("Parsers/iTunesCDB/SqliteMediaLibrary*.cs are not in the build yet");
		}
	}

	public class SqliteMediaLibrary_7x : SqliteMediaLibrary
	{
		public SqliteMediaLibrary_7x(IPod iPod) : base(iPod)
		{
		}
	}

	public class SqliteMediaLibrary_10x : SqliteMediaLibrary
	{
		public SqliteMediaLibrary_10x(IPod iPod) : base(iPod)
		{
		}
	}
}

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
