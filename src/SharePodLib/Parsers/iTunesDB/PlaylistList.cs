using System.Collections;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Exceptions;

namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// A playlist list (mhlp); the first playlist is the master playlist.
	/// </summary>
	public class PlaylistList : BaseDatabaseElement, IEnumerable<Playlist>
	{
		private List<Playlist> _playlists = new List<Playlist>();

		internal PlaylistList()
		{
			_identifier = "mhlp".ToCharArray();
			_headerSize = 0x5C;
			_requiredHeaderSize = 12;
			_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
		}

		internal PlaylistList(IPod iPod) : this()
		{
			_iPod = iPod;
		}

		internal override void Read(IPod iPod, BinaryReader reader)
		{
			base.Read(iPod, reader);
			_identifier = reader.ReadChars(4);
			_headerSize = reader.ReadInt32();
			ValidateHeader("mhlp");
			int count = reader.ReadInt32();
			ReadToHeaderEnd(reader);

			for (int i = 0; i < count; i++)
			{
				Playlist playlist = new Playlist(iPod);
				playlist.Read(iPod, reader);
				_playlists.Add(playlist);
			}
		}

		internal override void Write(BinaryWriter writer)
		{
			int count = 0;
			foreach (Playlist playlist in _playlists)
			{
				if (playlist.ShouldWrite())
					count++;
			}

			writer.Write(_identifier);
			writer.Write(_headerSize);
			writer.Write(count);
			writer.Write(_unusedHeader);

			foreach (Playlist playlist in _playlists)
			{
				if (playlist.ShouldWrite())
					playlist.Write(writer);
			}
		}

		internal override int ComputeSize()
		{
			int size = _headerSize;
			foreach (Playlist playlist in _playlists)
			{
				if (playlist.ShouldWrite())
					size += playlist.ComputeSize();
			}
			return size;
		}

		public Playlist this[int index]
		{
			get { return _playlists[index]; }
		}

		public int Count
		{
			get { return _playlists.Count; }
		}

		public void Add(Playlist playlist, OperationType operation)
		{
			playlist.Operation = operation;
			if (!_playlists.Contains(playlist))
				_playlists.Add(playlist);
		}

		/// <summary>
		/// Removes a playlist. deleteTracks marks its tracks deleted as well; keepAsDeleted leaves
		/// it listed, marked Del, for the sync (it is no longer written); skipChecks allows it
		/// without the write gate and for the master playlist.
		/// </summary>
		public void Remove(Playlist playlist, bool deleteTracks, bool keepAsDeleted, bool skipChecks)
		{
			if (!skipChecks)
			{
				_iPod.AssertIsWritable();
				if (playlist.IsMaster)
					throw new OperationNotAllowedException("The master playlist cannot be removed");
			}

			if (deleteTracks)
			{
				foreach (Track track in new List<Track>(playlist.Tracks))
				{
					if (track != null)
						_iPod.Tracks.Add(track, OperationType.Del);
				}
			}

			if (keepAsDeleted)
				playlist.Operation = OperationType.Del;
			else
				_playlists.Remove(playlist);
		}

		/// <summary>
		/// Takes the playlists of another list in place of its own.
		/// </summary>
		internal void CopyFrom(PlaylistList other)
		{
			_playlists = new List<Playlist>(other._playlists);
		}

		/// <summary>
		/// After a load: binds each playlist's items to the loaded tracks and clears the change
		/// marks the load left, so later changes are the ones recorded.
		/// </summary>
		internal void RestoreChanges()
		{
			foreach (Playlist playlist in _playlists)
			{
				if (_iPod != null)
					playlist.ResolveTracks(_iPod);
				playlist.Operation = OperationType.Null;
			}
		}

		public IEnumerator<Playlist> GetEnumerator()
		{
			return _playlists.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
