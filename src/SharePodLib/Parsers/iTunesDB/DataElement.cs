using System;
using System.IO;
using System.Text;
using BaseRecords;

namespace SharePodLib.Parsers.iTunesDB
{
	/// <summary>
	/// A string record (mhod of a string kind: title, path, album, playlist or artist name...).
	/// After the 24-byte header: the encoding (1 UTF-16LE, 2 UTF-8), the byte length of the text,
	/// two unknown ints, then the text.
	/// </summary>
	internal class DataElement : BaseRecord
	{
		private int _encoding = 1;
		private int _unknown1;
		private int _unknown2;
		private string _data = string.Empty;

		internal DataElement()
		{
		}

		internal DataElement(int kind) : this()
		{
			ElementKind = kind;
		}

		public string Data
		{
			get { return _data; }
			set { _data = value ?? string.Empty; }
		}

		internal void SetStringEncoding(int encoding)
		{
			_encoding = encoding;
		}

		private Encoding TextEncoding
		{
			get { return _encoding == 2 ? Encoding.UTF8 : Encoding.Unicode; }
		}

		/// <summary>
		/// Reads the body; the factory has read the header already.
		/// </summary>
		internal override void Read(IPod iPod, BinaryReader reader)
		{
			_iPod = iPod;
			_encoding = reader.ReadInt32();
			int length = reader.ReadInt32();
			_unknown1 = reader.ReadInt32();
			_unknown2 = reader.ReadInt32();
			_data = TextEncoding.GetString(reader.ReadBytes(length));

			// Whatever the section holds past the text is skipped.
			int rest = _sectionSize - _headerSize - 16 - length;
			if (rest > 0)
				reader.ReadBytes(rest);
		}

		internal override void Write(BinaryWriter writer)
		{
			byte[] text = TextEncoding.GetBytes(_data);
			base.Write(writer);
			writer.Write(_encoding);
			writer.Write(text.Length);
			writer.Write(_unknown1);
			writer.Write(_unknown2);
			writer.Write(text);
		}

		internal override int ComputeSize()
		{
			return _headerSize + 16 + TextEncoding.GetByteCount(_data);
		}
	}
}
