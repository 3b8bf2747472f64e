using System.IO;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib;
using SharePodLib.Parsers;

namespace TrackListChunks
{
    /// <summary>
    /// Wraps a TrackList. Write emits only the list, while ComputeSize also adds the value returned
    /// by the parent's GetHeaderSize.
    /// </summary>
    internal class TrackListChunk : BaseDatabaseElement
    {
        private ParentChunk _parent;
        private TrackList _trackList;

        public TrackListChunk(ParentChunk parent)
		{
			_parent = parent;
		}

		internal override void Read(SharePodLib.IPod ipod, BinaryReader reader)
		{
			base.Read(ipod, reader);
			_trackList = new TrackList();
			_trackList.Read(ipod, reader);
		}

		internal override void Write(BinaryWriter writer)
		{
			_trackList.Write(writer);
		}

        internal override int ComputeSize()
        {
            return _parent.GetHeaderSize() + _trackList.ComputeSize();
        }

		internal TrackList GetTracks()
		{
			return _trackList;
		}
	}
}
