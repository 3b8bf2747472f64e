using SharePodLib;
using System.IO;
using BaseRecords;
namespace KyK2PmtVRUB5RVNukUA
{
internal class qf9HZGtwb7DeNcxKin9 : BaseRecord
{
private byte[] _data;
public qf9HZGtwb7DeNcxKin9() : base()
{
vC3qha5YTu9Ab9dyKav.ekWYxy5eXUebC424HxW.fT8dVTDziXosj();
mXBHrvc4oCI280jUsby.VmBLB4c3XN8pKUlKIUF.O7EOnOQ57QW();
IHywONWvLNQix5EeWal.WZWrIaWa9wjxQvDnrSw.SA0Y0lZYCy();
}
internal override void Read(SharePodLib.IPod a, BinaryReader b)
{
// Keeps everything after the header as raw bytes, so Write and the size below reproduce this
// record unchanged.
_data = b.ReadBytes(_sectionSize - _headerSize);
}
internal override void Write(BinaryWriter a)
{
base.Write(a);
a.Write(_data);
}
internal override int ComputeSize()
{
int size = _headerSize + _data.Length;
return size;
}
}
}
