/*
 * Models the fixed record header of the database: an identifier, header and section sizes, an
 * element kind and two counts. Read fills these in stream order and checks the identifier. Write
 * recomputes the section size and emits the fields in the same order. CopyFrom lets a subtype take
 * over a header that has already been read.
 */
namespace BaseRecords
{
	internal class BaseRecord : SharePodLib.Parsers.BaseDatabaseElement
	{
		protected int ElementKind;
		protected int RecordCount;
		protected int ChildCount;

		internal BaseRecord()
		{
			// 24 is the four identifier characters plus the five 32-bit integers that Write emits,
			// when each character takes one byte.
			base._requiredHeaderSize =24;
			base._headerSize =24;
			base._identifier =ResourceText.ResourceStrings.IM3P3PQFHY(2556).ToCharArray();
			ElementKind =0;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetHeaderSize()
		{
			return base._headerSize;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetSectionSize()
		{
			return base._sectionSize;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetRecordCount()
		{
			return RecordCount;
		}

		[System.Runtime.CompilerServices.SpecialName]
		internal int GetChildCount()
		{
			return ChildCount;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int GetElementKind()
		{
			return ElementKind;
		}

		internal override void Read(SharePodLib.IPod ipod, System.IO.BinaryReader reader)
		{
			base.Read(ipod, reader);
			base._identifier =reader.ReadChars(4);
			base._headerSize =reader.ReadInt32();
			// Validation runs right after the header size is read, before the section size and
			// counts are taken from the stream.
			ValidateHeader(ResourceText.ResourceStrings.IM3P3PQFHY(2556));
			base._sectionSize =reader.ReadInt32();
			ElementKind =reader.ReadInt32();
			RecordCount =reader.ReadInt32();
			ChildCount =reader.ReadInt32();
		}

		internal override void Write(System.IO.BinaryWriter writer)
		{
			// The section size is refreshed from ComputeSize on every write, so the value written
			// comes from ComputeSize rather than from what Read found.
			base._sectionSize =ComputeSize();
			writer.Write(base._identifier);
			writer.Write(base._headerSize);
			writer.Write(base._sectionSize);
			writer.Write(ElementKind);
			writer.Write(RecordCount);
			writer.Write(ChildCount);
		}

		/// <summary>
		/// Copies every header field except the identifier, which keeps whatever value this object
		/// already holds.
		/// </summary>
		internal void CopyFrom(BaseRecord other)
		{
			base._headerSize =other.GetHeaderSize();
			base._sectionSize =other.GetSectionSize();
			RecordCount =other.GetRecordCount();
			ChildCount =other.GetChildCount();
			ElementKind =other.GetElementKind();
		}
	}
}
