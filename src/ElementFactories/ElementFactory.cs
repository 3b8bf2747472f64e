/*
 * Reads a record header from the stream and uses its element kind to choose which record type to
 * build. It hands the header fields over to that record and lets the record read the rest. Kinds
 * 15 and 16 become raw records, the listed kinds become data elements, and any other kind falls
 * back to a raw record.
 */
using System.IO;
using BaseRecords;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;

namespace ElementFactories
{
    internal class ElementFactory
    {
        public static BaseRecord Create(IPod ipod, BinaryReader reader)
		{
			BaseRecord header = new BaseRecord();
			header.Read(ipod, reader);
			BaseRecord element = null;
			// For example, kind 201 yields a DataElement, while kind 16 or kind 7 yields a
			// RawRecord.
			int kind = header.GetElementKind();
			switch (kind)
			{
				case 15:
				case 16:
					{
						element = new BaseRecords.RawRecord();
						break;
					}
				case 0:
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 8:
				case 12:
				case 14:
				case 22:
				case 23:
				case 200:
				case 201:
				case 202:
				case 203:
				case 204:
				case 205:
				case 206:
				case 300:
				case 301:
				case 302:
				case 303:
				case 304:
				case 305:
				case 306:
					{
						element = new DataElement();
						break;
					}
				default:
					{
						// Any kind not listed above ends here and is kept as a raw record (52 and 100
						// too), so element is never null.
						switch (kind)
						{
							case 52:
								{
									element = new BaseRecords.RawRecord();
									break;
								}
							case 100:
								{
									element = new BaseRecords.RawRecord();
									break;
								}
							default:
								{
									element = new BaseRecords.RawRecord();
									break;
								}
						}
						break;
					}
			}
			// The header fields are copied in first. The element then reads on from the reader's
			// current position, where the header read stopped.
			element.CopyFrom(header);
			element.Read(ipod, reader);
			return element;
		}
	}
}
