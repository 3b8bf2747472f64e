// Stand-in for MonoMac's NSMutableData (MonoMac.Foundation): bytes that grow as data is appended,
// held in a MemoryStream.
using System.IO;

namespace MonoMac.Foundation
{
	public class NSMutableData : NSData
	{
		private readonly MemoryStream stream = new MemoryStream();
		private byte[] snapshot;

		internal override byte[] bytes
		{
			get
			{
				lock (stream)
				{
					if (snapshot == null)
						snapshot = stream.ToArray();
					return snapshot;
				}
			}
		}

		public void AppendData(NSData data)
		{
			byte[] more = data.bytes;
			lock (stream)
			{
				stream.Write(more, 0, more.Length);
				snapshot = null;
			}
		}
	}
}
