using System;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Databinding;

namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// The track list (mhlt): every track of the database, deleted ones included until it is
	/// written; BindingList holds those not deleted.
	/// </summary>
	public class TrackList : BaseDatabaseElement
	{
		private List<Track> _tracks = new List<Track>();
		private DataBoundList<Track> _bindingList = new DataBoundList<Track>();

		internal TrackList()
		{
			_identifier = "mhlt".ToCharArray();
			_headerSize = 0x5C;
			_requiredHeaderSize = 12;
			_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
			_bindingList.AllowRemove = true;
		}

		internal override void Read(IPod iPod, BinaryReader reader)
		{
			base.Read(iPod, reader);
			_identifier = reader.ReadChars(4);
			_headerSize = reader.ReadInt32();
			ValidateHeader("mhlt");
			int count = reader.ReadInt32();
			ReadToHeaderEnd(reader);

			for (int i = 0; i < count; i++)
			{
				Track track = new Track(iPod);
				track.Read(iPod, reader);
				Add(track, OperationType.None);
			}
		}

		internal override void Write(BinaryWriter writer)
		{
			int count = 0;
			foreach (Track track in _tracks)
			{
				if (track.ShouldWrite())
					count++;
			}

			writer.Write(_identifier);
			writer.Write(_headerSize);
			writer.Write(count);
			writer.Write(_unusedHeader);

			foreach (Track track in _tracks)
			{
				if (track.ShouldWrite())
					track.Write(writer);
			}
		}

		internal override int ComputeSize()
		{
			int size = _headerSize;
			foreach (Track track in _tracks)
			{
				if (track.ShouldWrite())
					size += track.ComputeSize();
			}
			return size;
		}

		/// <summary>
		/// Adds the track if the list does not hold it yet and gives it the operation: with Del it
		/// stays listed (for the sync) but leaves the binding list and is no longer written.
		/// </summary>
		public void Add(Track track, OperationType operation)
		{
			track.Operation = operation;
			if (!_tracks.Contains(track))
				_tracks.Add(track);

			if (operation == OperationType.Del)
				_bindingList.Remove(track);
			else if (!_bindingList.Contains(track))
				_bindingList.Add(track);
		}

		public IEnumerable<Track> Items
		{
			get { return _tracks; }
		}

		public DataBoundList<Track> BindingList
		{
			get { return _bindingList; }
		}

		public int Count
		{
			get { return _tracks.Count; }
		}

		public Track FindByDBId(long dbId)
		{
			return _tracks.Find(t => t.DBId == dbId);
		}

		public Track FindByFilePath(string filePath)
		{
			return _tracks.Find(t => string.Equals(t.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
		}

		internal Track FindById(int id)
		{
			return _tracks.Find(t => t.Id == id);
		}

		internal int GetTrackIndex(Track track)
		{
			return _tracks.IndexOf(track);
		}
	}
}
