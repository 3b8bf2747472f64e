// Until the issues that bring them in: the classes of files still in the "not brought in yet"
// group that the music database and its records name. Each stops with NotSupportedException
// naming the file that holds the real class. The issue that builds a file deletes its class here.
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

namespace SharePodLib
{
	/// <summary>RingtoneManager.cs.</summary>
	public class RingtoneManager
	{
		public RingtoneManager(IPod ipod)
		{
		}

		public void Add(long fingerPrint, string strFileName, string strName, string strArtist, string strAlbum, long lngTotalTime, long pid)
		{
			throw new NotSupportedException("RingtoneManager.cs is not in the build yet");
		}
	}

	/// <summary>BookManager.cs.</summary>
	public class BookManager
	{
		public BookManager(IPod ipod)
		{
		}

		public void Add(Track track)
		{
			throw new NotSupportedException("BookManager.cs is not in the build yet");
		}
	}
}
