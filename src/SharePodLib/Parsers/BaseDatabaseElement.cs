using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BaseRecords;
using SharePodLib.Exceptions;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers
{
	/// <summary>
	/// Base of every iTunesDB record: a four-character identifier, the header size, the section
	/// size (header and children), and the header bytes past the fields a record reads itself.
	/// </summary>
	public abstract class BaseDatabaseElement
	{
		private static long sLastId;

		protected IPod _iPod;
		protected char[] _identifier;
		protected int _headerSize;
		protected int _requiredHeaderSize;
		protected int _sectionSize;
		protected byte[] _unusedHeader = new byte[0];

		private readonly long _id;
		private OperationType _operation;

		protected BaseDatabaseElement()
		{
			// A running number over all elements, in the order they were made.
			_id = Interlocked.Increment(ref sLastId);
		}

		/// <summary>
		/// Sets the IPod; each record then reads its own fields.
		/// </summary>
		internal virtual void Read(IPod iPod, BinaryReader reader)
		{
			_iPod = iPod;
		}

		internal abstract void Write(BinaryWriter writer);

		/// <summary>
		/// The size of the record as written: header and children.
		/// </summary>
		internal virtual int ComputeSize()
		{
			return _headerSize;
		}

		/// <summary>
		/// Throws ParseException unless the identifier just read is the one expected.
		/// </summary>
		protected void ValidateHeader(string identifier)
		{
			string read = new string(_identifier);
			if (read != identifier)
				throw new ParseException(string.Format("Expected record '{0}', found '{1}'", identifier, read), null);
		}

		/// <summary>
		/// Keeps the rest of the header, from the fields read so far to the header size, in
		/// _unusedHeader, so that Write gives it back unchanged.
		/// </summary>
		protected void ReadToHeaderEnd(BinaryReader reader)
		{
			_unusedHeader = reader.ReadBytes(Math.Max(0, _headerSize - _requiredHeaderSize));
		}

		/// <summary>
		/// Sets the section size, after the identifier and header size of a record written from
		/// start, to the bytes written since.
		/// </summary>
		protected void PatchSectionSize(BinaryWriter writer, long start)
		{
			long end = writer.BaseStream.Position;
			_sectionSize = (int)(end - start);
			writer.BaseStream.Seek(start + 8, SeekOrigin.Begin);
			writer.Write(_sectionSize);
			writer.BaseStream.Seek(end, SeekOrigin.Begin);
		}

		/// <summary>
		/// The first string child of the given kind, or an empty string.
		/// </summary>
		internal static string FindStringChild(List<BaseRecord> children, int kind)
		{
			foreach (BaseRecord child in children)
			{
				if (child is DataElement && child.GetElementKind() == kind)
					return ((DataElement)child).Data;
			}
			return string.Empty;
		}

		public OperationType Operation
		{
			get { return _operation; }
			set { _operation = value; }
		}

		/// <summary>
		/// False once the element is marked deleted: it is then left out when the database is
		/// written.
		/// </summary>
		internal bool ShouldWrite()
		{
			return _operation != OperationType.Del;
		}

		/// <summary>
		/// The element's running number (see IPod.CurSyncIndex).
		/// </summary>
		public long GetId()
		{
			return _id;
		}
	}
}
