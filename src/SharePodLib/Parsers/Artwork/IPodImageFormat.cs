using System.IO;
using BaseRecords;
using ElementFactories;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// One rendered size of an artwork image (mhni, the body of a type-2 mhod): its format id, where its pixels lie in
	/// the format's .ithmb file (offset and byte count), its padding and size, and the .ithmb file's name as a type-3
	/// string mhod. Pixels set here wait in memory until the ArtworkDB container writes them to the .ithmb file.
	/// </summary>
	public class IPodImageFormat : BaseDatabaseElement
	{
		private readonly bool _isFullResolution;
		private int _formatId;
		private int _ithmbOffset;
		private int _imageSize;
		private short _verticalPadding;
		private short _horizontalPadding;
		private short _height;
		private short _width;
		private int _unknown;
		private DataElement _fileName;
		private byte[] _imageData;

		internal IPodImageFormat(bool isFullResolution)
		{
			_isFullResolution = isFullResolution;
			_identifier = "mhni".ToCharArray();
			_headerSize = 0x4C;
			// Identifier, header size, section size, child count, format id, offset, size 7 x 4; paddings and
			// size 4 x 2; an unknown int and the size again 2 x 4.
			_requiredHeaderSize = 44;
			_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
		}

		public int FormatId
		{
			get { return _formatId; }
		}

		public int Width
		{
			get { return _width; }
		}

		public int Height
		{
			get { return _height; }
		}

		internal bool IsPhoto { get; set; }

		internal bool IsFullResolution
		{
			get { return _isFullResolution; }
		}

		/// <summary>
		/// The .ithmb file (":F3001_1.ithmb") and the offset the pixels were written at.
		/// </summary>
		internal string FileName
		{
			get { return _fileName == null ? string.Empty : _fileName.Data; }
		}

		internal int IThmbOffset
		{
			get { return _ithmbOffset; }
		}

		internal int ImageSize
		{
			get { return _imageSize; }
		}

		internal override void Read(IPod iPod, BinaryReader reader)
		{
			base.Read(iPod, reader);
			_identifier = reader.ReadChars(4);
			_headerSize = reader.ReadInt32();
			ValidateHeader("mhni");
			_sectionSize = reader.ReadInt32();
			int childCount = reader.ReadInt32();
			_formatId = reader.ReadInt32();
			_ithmbOffset = reader.ReadInt32();
			_imageSize = reader.ReadInt32();
			_verticalPadding = reader.ReadInt16();
			_horizontalPadding = reader.ReadInt16();
			_height = reader.ReadInt16();
			_width = reader.ReadInt16();
			_unknown = reader.ReadInt32();
			reader.ReadInt32();
			ReadToHeaderEnd(reader);
			for (int i = 0; i < childCount; i++)
			{
				BaseRecord child = ElementFactory.Create(iPod, reader);
				if (child is DataElement)
					_fileName = (DataElement)child;
			}
		}

		internal override void Write(BinaryWriter writer)
		{
			writer.Write(_identifier);
			writer.Write(_headerSize);
			writer.Write(ComputeSize());
			writer.Write(_fileName == null ? 0 : 1);
			writer.Write(_formatId);
			writer.Write(_ithmbOffset);
			writer.Write(_imageSize);
			writer.Write(_verticalPadding);
			writer.Write(_horizontalPadding);
			writer.Write(_height);
			writer.Write(_width);
			writer.Write(_unknown);
			writer.Write(_imageSize);
			writer.Write(_unusedHeader);
			if (_fileName != null)
				_fileName.Write(writer);
		}

		internal override int ComputeSize()
		{
			return _headerSize + (_fileName == null ? 0 : _fileName.ComputeSize());
		}

		/// <summary>
		/// One size of the image: the device's size and padding, the pixels to write and, when given,
		/// the .ithmb file they are in.
		/// </summary>
		internal void SetImage(IPod iPod, SupportedArtworkFormat format, byte[] imageData, string imagePath)
		{
			_iPod = iPod;
			_formatId = format.FormatId;
			_width = (short)format.AppleWidth;
			_height = (short)format.AppleHeight;
			_horizontalPadding = (short)format.HorizontalPadding;
			_verticalPadding = (short)format.VerticalPadding;
			SetImageData(imageData);
			if (!string.IsNullOrEmpty(imagePath))
				SetLocation(imagePath, _ithmbOffset);
		}

		internal void SetImageData(byte[] imageData)
		{
			_imageData = imageData;
			_imageSize = imageData == null ? 0 : imageData.Length;
		}

		/// <summary>
		/// The pixels not yet written to the .ithmb file, or null.
		/// </summary>
		internal byte[] GetPendingImageData()
		{
			return _imageData;
		}

		/// <summary>
		/// Where the ArtworkDB container wrote the pixels; they are then no longer pending.
		/// </summary>
		internal void SetLocation(string fileName, int offset)
		{
			if (_fileName == null)
			{
				_fileName = new DataElement(3);
				_fileName.SetStringEncoding(1);
			}
			_fileName.Data = fileName;
			_ithmbOffset = offset;
			_imageData = null;
		}
	}
}
