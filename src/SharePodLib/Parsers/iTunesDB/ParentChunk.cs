using System.IO;
using DatabaseElements;
using TrackListChunks;

namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// A data set of the database (mhsd): its kind, then one child: the track list, a playlist
	/// list, the album or the artist list. Kinds this code does not read are kept as their bytes.
	/// </summary>
	internal class ParentChunk : BaseDatabaseElement
	{
		private int _type;
		private BaseDatabaseElement _child;
		private byte[] _body;

		internal ParentChunk()
		{
			_identifier = "mhsd".ToCharArray();
			_headerSize = 0x60;
			_requiredHeaderSize = 16;
			_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
		}

		internal override void Read(IPod iPod, BinaryReader reader)
		{
			base.Read(iPod, reader);
			_identifier = reader.ReadChars(4);
			_headerSize = reader.ReadInt32();
			ValidateHeader("mhsd");
			_sectionSize = reader.ReadInt32();
			_type = reader.ReadInt32();
			ReadToHeaderEnd(reader);

			switch ((DataSetType)_type)
			{
				case DataSetType.Tracks:
					_child = new TrackListChunk(this);
					break;
				case DataSetType.Playlists:
				case DataSetType.Podcasts:
					_child = new TrackRecordElement(this);
					break;
				case DataSetType.Albums:
					_child = new AlbumList(iPod);
					break;
				case DataSetType.Artists:
					_child = new ArtistList(iPod);
					break;
				default:
					_body = reader.ReadBytes(_sectionSize - _headerSize);
					return;
			}
			_child.Read(iPod, reader);
		}

		/// <summary>
		/// The section size is set from the bytes written, since the album and artist lists do
		/// not count their own size.
		/// </summary>
		internal override void Write(BinaryWriter writer)
		{
			long start = writer.BaseStream.Position;
			writer.Write(_identifier);
			writer.Write(_headerSize);
			writer.Write(_sectionSize);
			writer.Write(_type);
			writer.Write(_unusedHeader);
			if (_child != null)
				_child.Write(writer);
			else
				writer.Write(_body);

			PatchSectionSize(writer, start);
		}

		internal override int ComputeSize()
		{
			return _sectionSize;
		}

		internal DataSetType GetDataSetType()
		{
			return (DataSetType)_type;
		}

		internal int GetHeaderSize()
		{
			return _headerSize;
		}

		internal BaseDatabaseElement GetChild()
		{
			return _child;
		}
	}
}
