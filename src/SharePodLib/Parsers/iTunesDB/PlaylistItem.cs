/*
 * Reads and writes one playlist entry: its header fields, then the child records ElementFactory
 * builds from the stream. The track link is held both as an id and as a Track reference. Read sets
 * only the id, so ResolveTrack must run once the tracks are loaded, and Write copies a bound
 * track's id back before emitting it.
 */
using System.Collections.Generic;
using System.IO;
using BaseRecords;
using ElementFactories;

namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// One entry of a playlist (mhip): the id of its track, then its child records.
	/// </summary>
	public class PlaylistItem : BaseDatabaseElement
	{
		private short _podcastGroupFlag;
		private short _unknown1;
		private int _groupId;
		private int _trackId;
		private uint _timeStamp;
		private int _podcastGroupRef;
		private int _playlistPosition;
		private Track _track;
		private List<BaseRecord> _children = new List<BaseRecord>();

		internal PlaylistItem()
		{
			_identifier = "mhip".ToCharArray();
			_headerSize = 0x4C;
			_requiredHeaderSize = 36;
			_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
			// A new item is stamped with the current time; Read overwrites this with the stored
			// value.
			_timeStamp = Helpers.GetTimeStampFromDate(System.DateTime.Now);
		}

		internal override void Read(IPod iPod, BinaryReader reader)
		{
			base.Read(iPod, reader);
			_identifier = reader.ReadChars(4);
			_headerSize = reader.ReadInt32();
			ValidateHeader("mhip");
			_sectionSize = reader.ReadInt32();
			int childCount = reader.ReadInt32();
			_podcastGroupFlag = reader.ReadInt16();
			_unknown1 = reader.ReadInt16();
			_groupId = reader.ReadInt32();
			_trackId = reader.ReadInt32();
			_timeStamp = reader.ReadUInt32();
			_podcastGroupRef = reader.ReadInt32();
			ReadToHeaderEnd(reader);

			// The child count from the header decides how many records follow; each is created by
			// ElementFactory at the current stream position.
			for (int i = 0; i < childCount; i++)
				_children.Add(ElementFactory.Create(iPod, reader));
		}

		internal override void Write(BinaryWriter writer)
		{
			// Taking the id again here keeps the written id current if the bound track's Id
			// changed after binding.
			if (_track != null)
				_trackId = _track.Id;

			writer.Write(_identifier);
			writer.Write(_headerSize);
			// The size is recomputed rather than taken from Read, so it matches the children
			// written: a 0x4C (76) header plus two 40-byte children gives 156.
			writer.Write(ComputeSize());
			writer.Write(_children.Count);
			writer.Write(_podcastGroupFlag);
			writer.Write(_unknown1);
			writer.Write(_groupId);
			writer.Write(_trackId);
			writer.Write(_timeStamp);
			writer.Write(_podcastGroupRef);
			writer.Write(_unusedHeader);

			foreach (BaseRecord child in _children)
				child.Write(writer);
		}

		internal override int ComputeSize()
		{
			int size = _headerSize;
			foreach (BaseRecord child in _children)
				size += child.ComputeSize();
			return size;
		}

		internal Track Track
		{
			get { return _track; }
			set
			{
				_track = value;
				// Setting null clears the id to 0.
				_trackId = value != null ? value.Id : 0;
			}
		}

		internal int PlaylistPosition
		{
			set { _playlistPosition = value; }
		}

		/// <summary>
		/// Finds the item's track among the IPod's tracks by its id, unless the item holds its
		/// track already (an item the media library readers made, whose tracks have no id).
		/// </summary>
		internal void ResolveTrack(IPod iPod)
		{
			_iPod = iPod;
			// FindById returns null when no loaded track has this id, leaving the item unbound.
			if (_track == null)
				_track = iPod.Tracks.FindById(_trackId);
		}
	}
}
