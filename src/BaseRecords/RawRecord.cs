/*
 * Holds a record's body as raw bytes: Read takes everything past the header, Write emits the base
 * header and then those bytes, and ComputeSize adds their length to the header size.
 */
using SharePodLib;
using System.IO;
using BaseRecords;
namespace BaseRecords
{
internal class RawRecord : BaseRecord
{
private byte[] _data;
public RawRecord() : base()
{
vC3qha5YTu9Ab9dyKav.ekWYxy5eXUebC424HxW.fT8dVTDziXosj();
mXBHrvc4oCI280jUsby.VmBLB4c3XN8pKUlKIUF.O7EOnOQ57QW();
IHywONWvLNQix5EeWal.WZWrIaWa9wjxQvDnrSw.SA0Y0lZYCy();
}
internal override void Read(SharePodLib.IPod ipod, BinaryReader reader)
{
// _sectionSize and _headerSize must already be set before this call; with a section of 100 and a
// header of 12, it reads 88 bytes.
_data = reader.ReadBytes(_sectionSize - _headerSize);
}
internal override void Write(BinaryWriter writer)
{
base.Write(writer);
writer.Write(_data);
}
internal override int ComputeSize()
{
return _headerSize + _data.Length;
}
}
}
