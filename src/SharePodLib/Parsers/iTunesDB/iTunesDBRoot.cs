using System.Collections.Generic;
using System.IO;
using DatabaseElements;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// The database root (mhbd): version, database id, platform and language, then its data sets.
	/// </summary>
	public class iTunesDBRoot : BaseDatabaseElement
	{
		/// <summary>
		/// Written back as it is; a root built rather than read writes 1 here.
		/// </summary>
		private int _unknown1 = 1;
		private int _versionNumber;
		private long _databaseId;
		private short _platform;
		private byte[] _unknown2 = new byte[36];
		private short _language;
		private List<ParentChunk> _dataSets = new List<ParentChunk>();

		internal iTunesDBRoot()
		{
			_identifier = "mhbd".ToCharArray();
			_headerSize = 0xBC;
			// 72 is the sum of the fields written below: 4+4+4+4+4+4+8+2+36+2. A 0xBC (188) byte
			// header leaves 116 padding bytes.
			_requiredHeaderSize = 72;
			_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
		}

		internal int VersionNumber
		{
			get { return _versionNumber; }
		}

		internal int ChildCount
		{
			get { return _dataSets.Count; }
		}

		internal long DatabaseId
		{
			get { return _databaseId; }
			set { _databaseId = value; }
		}

		internal short Platform
		{
			get { return _platform; }
			set { _platform = value; }
		}

		internal short Language
		{
			get { return _language; }
			set { _language = value; }
		}

		internal override void Read(IPod iPod, BinaryReader reader)
		{
			base.Read(iPod, reader);
			_identifier = reader.ReadChars(4);
			_headerSize = reader.ReadInt32();
			ValidateHeader("mhbd");
			_sectionSize = reader.ReadInt32();
			_unknown1 = reader.ReadInt32();
			_versionNumber = reader.ReadInt32();
			// The stored count only drives reading; Write emits the current number of data sets.
			int childCount = reader.ReadInt32();
			_databaseId = reader.ReadInt64();
			_platform = reader.ReadInt16();
			_unknown2 = reader.ReadBytes(36);
			_language = reader.ReadInt16();
			ReadToHeaderEnd(reader);
			ReadDataSets(iPod, reader, childCount);
		}

		protected virtual void ReadDataSets(IPod iPod, BinaryReader reader, int count)
		{
			for (int i = 0; i < count; i++)
			{
				ParentChunk dataSet = new ParentChunk();
				// A data set read in part is kept, so what came before a failure stays readable.
				_dataSets.Add(dataSet);
				dataSet.Read(iPod, reader);
			}
		}

		/// <summary>
		/// The total size is set from the bytes written.
		/// </summary>
		internal override void Write(BinaryWriter writer)
		{
			// Captured before the first byte so the section size can be measured from here once
			// the data sets are out.
			long start = writer.BaseStream.Position;
			writer.Write(_identifier);
			writer.Write(_headerSize);
			// Whatever is held now is overwritten by PatchSectionSize once the data sets are
			// written.
			writer.Write(_sectionSize);
			writer.Write(_unknown1);
			writer.Write(_versionNumber);
			writer.Write(_dataSets.Count);
			writer.Write(_databaseId);
			writer.Write(_platform);
			writer.Write(_unknown2);
			writer.Write(_language);
			writer.Write(_unusedHeader);
			WriteDataSets(writer);

			PatchSectionSize(writer, start);
		}

		protected virtual void WriteDataSets(BinaryWriter writer)
		{
			foreach (ParentChunk dataSet in _dataSets)
				dataSet.Write(writer);
		}

		internal ParentChunk GetDataSet(DataSetType type)
		{
			foreach (ParentChunk dataSet in _dataSets)
			{
				// If the database holds two data sets of one type, the first wins.
				if (dataSet.GetDataSetType() == type)
					return dataSet;
			}
			return null;
		}

		/// <summary>
		/// The playlists data set's list; a database without one has no playlists.
		/// </summary>
		internal PlaylistList GetPlaylistList()
		{
			ParentChunk dataSet = GetDataSet(DataSetType.Playlists);
			// The empty list returned here is not added to the database, so nothing put in it is
			// written.
			if (dataSet == null || dataSet.GetChild() == null)
				return new PlaylistList(_iPod);
			// The playlists set must hold a TrackRecordElement; any other child makes this cast
			// throw.
			return ((TrackRecordElement)dataSet.GetChild()).GetBody();
		}

		internal AlbumList GetAlbumList()
		{
			ParentChunk dataSet = GetDataSet(DataSetType.Albums);
			return dataSet != null && dataSet.GetChild() != null ? (AlbumList)dataSet.GetChild() : new AlbumList(_iPod);
		}

		internal ArtistList GetArtistList()
		{
			ParentChunk dataSet = GetDataSet(DataSetType.Artists);
			return dataSet != null && dataSet.GetChild() != null ? (ArtistList)dataSet.GetChild() : new ArtistList(_iPod);
		}
	}

	/// <summary>
	/// The compressed database (iTunesCDB): the same root header, then its data sets compressed
	/// with zlib.
	/// </summary>
	public class iTunesCDBRoot : iTunesDBRoot
	{
		protected override void ReadDataSets(IPod iPod, BinaryReader reader, int count)
		{
			MemoryStream plain = new MemoryStream();
			// Everything left in the base stream is inflated into memory. IsStreamOwner = false
			// leaves the reader's stream open. The data set count still comes from the
			// uncompressed header.
			new InflaterInputStream(reader.BaseStream) { IsStreamOwner = false }.CopyTo(plain);
			plain.Position = 0;
			base.ReadDataSets(iPod, new BinaryReader(plain), count);
		}

		protected override void WriteDataSets(BinaryWriter writer)
		{
			MemoryStream plain = new MemoryStream();
			// Data sets are serialised uncompressed first, then deflated in one piece.
			base.WriteDataSets(new BinaryWriter(plain));
			DeflaterOutputStream compressed = new DeflaterOutputStream(writer.BaseStream) { IsStreamOwner = false };
			plain.WriteTo(compressed);
			// Finish writes the zlib trailer without closing writer.BaseStream. The root's section
			// size is patched afterwards, so it counts the compressed bytes.
			compressed.Finish();
		}
	}
}
