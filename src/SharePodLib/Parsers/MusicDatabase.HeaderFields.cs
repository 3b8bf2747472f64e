using System;

namespace SharePodLib.Parsers
{
	/// <summary>
	/// The rest of MusicDatabase: the library values the SQLite media library readers set and the
	/// sync session reads.
	/// </summary>
	public partial class MusicDatabase
	{
		private long _libraryPid;
		private long _operationId;
		private short _majorVersion;
		private short _minorVersion;
		private long _databaseVersion;
		private long _firstTargetTrackPosition;
		private short _numberOfTrackForShuffle;
		private short _playcountId;

		internal void SetLibraryPid(long pid) { _libraryPid = pid; }

		internal void SetOperationId(long id) { _operationId = id; }

		internal void SetMajorVersion(short version) { _majorVersion = version; }

		internal void SetMinorVersion(short version) { _minorVersion = version; }

		/// <summary>
		/// The library's pid base: the stable ids in use are below it.
		/// </summary>
		internal void SetDatabaseVersion(long version) { _databaseVersion = version; }

		internal void SetFirstTargetTrackPosition(long position) { _firstTargetTrackPosition = position; }

		internal void SetNumberOfTrackForShuffle(short count) { _numberOfTrackForShuffle = count; }

		internal void SetPlaycountID(short id) { _playcountId = id; }

		internal long GetNextStableId() { return _databaseVersion + 1; }

		internal long GetAnchorID() { return _operationId; }

		internal DateTime GetTimeStamp() { return DateTime.Now; }

		internal long GetDatabaseId() { return _libraryPid != 0 ? _libraryPid : DatabaseId; }
	}
}
