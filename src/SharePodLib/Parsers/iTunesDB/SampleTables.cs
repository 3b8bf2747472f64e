using System.Collections.Generic;

namespace SharePodLib.Parsers.iTunesDB
{
	// The MP4 sample tables FingerHelper.CalcFingerPrint reads from an .m4r file: the box size, the
	// version and flags, the entry count, then the entries.

	/// <summary>
	/// stts: runs of samples of one duration.
	/// </summary>
	internal class SttsTag
	{
		public int cbsize;
		public byte Verrev;
		public byte[] flags;
		public int nEntries;
		public List<SampleLength> SampleList = new List<SampleLength>();
	}

	internal class SampleLength
	{
		public int SampleCount;
		public int SmmpleLength;
	}

	/// <summary>
	/// stsc: runs of chunks with the same number of samples, from their first (1-based) chunk.
	/// </summary>
	internal class StscTag
	{
		public int cbsize;
		public byte Verrev;
		public byte[] flags;
		public int nEntries;
		public List<ChunkData> ChunkDataList = new List<ChunkData>();
	}

	internal class ChunkData
	{
		public int cbFirst;
		public int cbSamples;
		public int cbId;
	}

	/// <summary>
	/// stsz: the common sample size (0 when each has its own) and each sample's size.
	/// </summary>
	internal class StszTag
	{
		public int cbsize;
		public byte Verrev;
		public byte[] flags;
		public int lEntries;
		public int nEntries;
		public List<int> TableSizes = new List<int>();
	}

	/// <summary>
	/// stco: each chunk's offset in the file.
	/// </summary>
	internal class StcoTag
	{
		public int cbsize;
		public byte Verrev;
		public byte[] flags;
		public int nEntries;
		public List<int> ChunkOffsets = new List<int>();
	}
}
