using ResourceText;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib;
using SharePodLib.Parsers;
using System.IO;

namespace DatabaseElements {
  internal class TrackRecordElement : BaseDatabaseElement {
    private ParentChunk _header;
    private PlaylistList _body;

    public TrackRecordElement(ParentChunk header) : base() {
      _header = header;
    }

    /// <summary>
    /// Base reading runs first, then a fresh body replaces any earlier one; GetBody returns null
    /// until Read has run.
    /// </summary>
    internal override void Read(IPod iPod, BinaryReader reader) {
      base.Read(iPod, reader);
      _body = new PlaylistList();
      _body.Read(iPod, reader);
    }

    internal override void Write(BinaryWriter writer) {
      _body.Write(writer);
    }

    internal override int ComputeSize() {
      return _header.GetHeaderSize() + _body.ComputeSize();
    }

    internal PlaylistList GetBody() {
      return _body;
    }
  }
}
