/*
 * Reads and writes the artist list section of an iPod database and its artist items, and computes
 * a 64-bit fingerprint for .m4r files. ArtistList.Read reads an "mhla" header and then the counted
 * ArtistListItem records; each item reads its own "mhia" header and its child records through
 * ElementFactory. On write, the list keeps only artists that match an album in the iPod's album
 * list. Items share the IPod object: reading raises its SortIndex, and adding new entries draws
 * from it. FingerHelper finds four MP4 sample tables in the file, collects the bytes of the
 * leading samples, and turns part of their MD5 digest into the fingerprint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using SharePodLib.Parsers.Artwork;
using SharePodLib.Parsers;
using BaseRecords;
using ElementFactories;

namespace SharePodLib.Parsers.iTunesDB
{
    [DefaultMember("Item")]
    public class ArtistList : BaseDatabaseElement
    {
        private bool _isDirty;
        private List<ArtistListItem> _artists;

        internal ArtistList()
            : base()
        {
            // The 12 bytes are the three 4-byte fields that Read takes before the items:
            // identifier, header size and artist count.
            _requiredHeaderSize = 12;
            this._artists = new List<ArtistListItem>();
        }

        internal ArtistList(IPod iPod)
            : this()
        {
            this._iPod = iPod;
        }

        #region ISerializable Members

        /// <summary>
        /// The reader must be at the start of the "mhla" header. It leaves the reader just after
        /// the last item.
        /// </summary>
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            this._identifier = reader.ReadChars(4);
            this._headerSize = reader.ReadInt32();
            this.ValidateHeader("mhla");
            int artistCount = reader.ReadInt32();
            // Skipping the rest of the header comes after the count so that the first item is read
            // from the start of its own record.
            this.ReadToHeaderEnd(reader);
            for (int i = 0; i < artistCount; i++)
            {
                ArtistListItem e = new ArtistListItem();
                e.Read(iPod, reader);
                _artists.Add(e);
            }
        }

        /// <summary>
        /// The count is found before any bytes are written because the header comes before the
        /// items. The same HasAlbums filter decides which items are written, so with three artists
        /// where one has no album, the header says 2 and two items follow.
        /// </summary>
        internal override void Write(BinaryWriter writer)
        {
            int artistCount = 0;
            foreach (ArtistListItem item in _artists)
                if (item.HasAlbums())
                    artistCount++;

            writer.Write(this._identifier);
            writer.Write(this._headerSize);
            writer.Write(artistCount);
            writer.Write(this._unusedHeader);

            for (int i = 0; i < this._artists.Count; ++i)
                if (_artists[i].HasAlbums())
                    this._artists[i].Write(writer);
        }

        #endregion

        /// <summary>
        /// Gives 0 whatever the list holds.
        /// </summary>
        internal override int ComputeSize()
        {
            //nothing to do - ignore
            return 0;
        }

        /// <summary>
        /// Finds the first item whose name equals trk.Artist using ordinal, case-sensitive string
        /// equality, or returns null.
        /// </summary>
        public ArtistListItem GetArtist(Track trk)
        {
            foreach (ArtistListItem item in _artists)
                if (item.ArtistName == trk.Artist)
                    return item;
            
            return null;
        }

        #region Add new songs

        /// <summary>
        /// Needs the list to have been built with an IPod, because _iPod supplies the sort index. A
        /// name already in the list gets a second item.
        /// </summary>
        public ArtistListItem Add(Track trk)
        {
            ArtistListItem newItem = new ArtistListItem(_iPod);
            newItem.ArtistName = trk.Artist;
            newItem.SortIndex = _iPod.CreateSortIndex();
            newItem.Pid = ArtworkHelper.CreatePid();
            newItem.Type = ArtworkHelper.GetAlbumKind(trk.MediaType);
            _artists.Add(newItem);
            // This is set after the name because the ArtistName setter marks any item not already
            // in Add state as Mod, so the final state is Add.
            newItem.Operation = OperationType.Add;
            _isDirty = true;

            return newItem;
        }

        #endregion

        #region Remove Functions

        /// <summary>
        /// Throws before any change if the iPod is not writable. The item is marked Del and true is
        /// returned even when it was not in the list.
        /// </summary>
        public bool Remove(ArtistListItem item)
        {
            _iPod.AssertIsWritable();
            _artists.Remove(item);
            item.Operation = OperationType.Del;
            _isDirty = true;
            return true;
        }
        
        /// <summary>
        /// Walks the live list, so adding or removing artists while enumerating makes List&lt;T&gt;
        /// throw InvalidOperationException.
        /// </summary>
        public new IEnumerator<ArtistListItem> GetEnumerator()
        {
            foreach (ArtistListItem i in _artists)
                yield return i;
        }

        #endregion

    }

    /// <summary>
    /// One "mhia" artist record: fixed header fields followed by child records, one of which holds
    /// the artist name.
    /// </summary>
    public class ArtistListItem : BaseDatabaseElement
    {

        protected int _sortIndex;
        protected long _pid;
        protected int _type;
        protected long _defaultTrackPid;
        protected bool _isDirty;
        private List<BaseRecord> _childrenElements;

        internal ArtistListItem(IPod iPod)
            : this()
        {
            this._iPod = iPod;
        }

        /// <summary>
        /// The fixed fields come to 40 bytes (0x28): identifier 4, header size 4, section size 4,
        /// child count 4, sort index 4, pid 8, type 4, default track pid 8.
        /// </summary>
        internal ArtistListItem()
            : base()
        {
            //new entry -> set default values
            this._childrenElements = new List<BaseRecord>();
            this._identifier = "mhia".ToCharArray();
            this._headerSize = 0x50;
            this._requiredHeaderSize = 0x28;
            // Pads a new item's header from 0x28 to 0x50, giving 40 zero bytes, so Write emits an
            // 80-byte header.
            this._unusedHeader = new byte[this._headerSize - this._requiredHeaderSize];
        }

        public long Pid
        {
            get { return this._pid; }
            set { this._pid = value; }
        }

        public int Type
        {
            get { return this._type; }
            set { this._type = value; }
        }

        public int SortIndex
        {
            set { this._sortIndex = value; }
        }

        /// <summary>
        /// The name is not stored in a field but in the child DataElement of kind 300.
        /// </summary>
        public string ArtistName
        {
            get
            {
                return FindStringChild(_childrenElements, 300);
            }
            set
            {
                // Reuses an existing kind-300 child if there is one; otherwise it creates one with
                // string encoding 1 and appends it to the children.
                DataElement so = GetStringObject(300);
                if (so != null)
                    so.Data = value;
                else
                {
                    so = new DataElement(300);
                    so.Data = value;
                    so.SetStringEncoding(1);
                    _childrenElements.Add(so);
                }

                // An item that is waiting to be added stays in Add state; any other item becomes
                // Mod.
                if (this.Operation != OperationType.Add)
                    this.Operation = OperationType.Mod;
                _isDirty = true;
            }
        }

        /// <summary>
        /// True when an album of the IPod's album list is by this artist.
        /// </summary>
        internal bool HasAlbums()
        {
            // Compares every album's ArtistName with this item's name, using ordinal equality. It
            // needs _iPod to be set.
            foreach (AlbumListItem album in _iPod.AlbumList)
                if (album.ArtistName == ArtistName)
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the first DataElement child whose element kind equals type, or null if none
        /// matches.
        /// </summary>
        private DataElement GetStringObject(int type)
        {
            for (int i = 0; i < _childrenElements.Count; i++)
                if ((_childrenElements[i] is DataElement) && (_childrenElements[i].GetElementKind() == type))
                    return (DataElement)_childrenElements[i];

            return null;
        }

        #region ISerializable Members

        /// <summary>
        /// Fields are read in the same order that Write puts them.
        /// </summary>
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);
            this._identifier = reader.ReadChars(4);
            this._headerSize = reader.ReadInt32();
            this.ValidateHeader("mhia");
            this._sectionSize = reader.ReadInt32();
            int childCount = reader.ReadInt32();
            this._sortIndex = reader.ReadInt32();
            this._pid = reader.ReadInt64();
            this._type = reader.ReadInt32();
            this._defaultTrackPid = reader.ReadInt64();

            // Any header bytes past the 40-byte fixed part are skipped, so the children start at
            // the right place.
            this.ReadToHeaderEnd(reader);

            // Keeps the iPod's SortIndex at the largest value read so far: with iPod 5 and item 9
            // it becomes 9, and a later item 3 leaves it at 9.
            if (_sortIndex > _iPod.SortIndex)
                _iPod.SortIndex = _sortIndex;

            for (int i = 0; i < childCount; i++)
            {
                // The child count from the header decides how many records ElementFactory reads,
                // and the factory picks each record's type.
                BaseRecord child = ElementFactory.Create(iPod, reader);
                _childrenElements.Add(child);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // The section size is recomputed before each write, so it reflects children changed
            // since the item was read, such as a new name.
            this._sectionSize = ComputeSize();

            writer.Write(this._identifier);
            writer.Write(this._headerSize);
            writer.Write(this._sectionSize);
            writer.Write(this._childrenElements.Count);
            writer.Write(this._sortIndex);
            writer.Write(this._pid);
            writer.Write(this._type);
            writer.Write(this._defaultTrackPid);
            writer.Write(this._unusedHeader);

            for (int i = 0; i < this._childrenElements.Count; ++i)
                this._childrenElements[i].Write(writer);
        }

        #endregion

        /// <summary>
        /// Adds each child's size to the header size: with a 0x50 header and one child reporting
        /// 40, the result is 120.
        /// </summary>
        internal override int ComputeSize()
        {
            int result = _headerSize;
            foreach (BaseRecord child in this._childrenElements)
                result += child.ComputeSize();

            return result;
        }
    }

    /// <summary>
    /// Derives a 64-bit fingerprint from the sample data of an .m4r file.
    /// </summary>
    public class FingerHelper
    {
        private static byte[] MD5Hash(byte[] hashme)
        {
            MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
            return MD5.ComputeHash(hashme);
        }

        /// <summary>
        /// Reverses four bytes before calling BitConverter, so on a little-endian machine it reads
        /// a big-endian int: 00 00 01 02 gives 258. An index past the array end throws.
        /// </summary>
        private static int ReadBigEndian(ref byte[] fromthere, int atplace)
        {
            byte[] f = new byte[4];
            f[0] = fromthere[atplace + 3];
            f[1] = fromthere[atplace + 2];
            f[2] = fromthere[atplace + 1];
            f[3] = fromthere[atplace];

            return BitConverter.ToInt32(f, 0);
        }

        private static int CalcSampleCnt(int sampleRate)
        {
            int[] fReadBlockSizeTable = new int[] { 10, 9, 10 };
            int[] fSampleRateTable = new int[] { 0x1C, 0x1F };
            int fIdx = 33;
            int fReadBlockSizeIdx = 4;
            int fReadBlockSize = 600;
            int tReadBlockSize = 576;
            int fReadBlockSizeMaxSize = 44;
            int result = 600;
            int readBlockSizeIdx = 0;
            int sampleRateIdx = 0;


            for (int i = fReadBlockSizeIdx + 1; i <= sampleRate; i++)
            {
                if (i == fIdx)
                {
                    fIdx = fIdx + fSampleRateTable[sampleRateIdx];

                    if (sampleRateIdx == 0)
                        sampleRateIdx = 1;
                    else
                        sampleRateIdx = 0;
                    readBlockSizeIdx = 0;
                }

                fReadBlockSizeMaxSize = fReadBlockSize - fReadBlockSizeTable[readBlockSizeIdx];

                if (readBlockSizeIdx == 2)
                    readBlockSizeIdx = 0;
                else
                    readBlockSizeIdx = readBlockSizeIdx + 1;

                if (result < tReadBlockSize)
                    result = result + fReadBlockSizeMaxSize;
            }

            return result;
        }

        /// <summary>
        /// Any failure or missing data falls through to a random value instead of an exception, so
        /// callers always receive a number.
        /// </summary>
        public static long CalcFingerPrint(string strM4r)
        {
            long result = 0;

            try
            {
            // Only an existing file whose extension is .m4r in any letter case is hashed.
            if (File.Exists(strM4r) == true && Path.GetExtension(strM4r).ToLower() == ".m4r")
            {
                //read file into memory
                byte[] myBytes = null;
                using (FileStream reader = new FileStream(strM4r, FileMode.Open))
                {
                    //read into memory
                    myBytes = new byte[reader.Length];
                    reader.Read(myBytes, 0, myBytes.Length);
                }

                //find "stts" tag
                int offset = 0;
                bool found = false;
                SttsTag sttsTag = new SttsTag();
                while (true)
                {
                    // Scans one byte at a time for the box name; the box size is taken from the
                    // four bytes before the name.
                    if (myBytes[offset + 0] == (byte)'s' && myBytes[offset + 1] == (byte)'t' && myBytes[offset + 2] == (byte)'t' && myBytes[offset + 3] == (byte)'s')
                    {
                        sttsTag.cbsize = ReadBigEndian(ref myBytes, offset - 4);
                        sttsTag.Verrev = myBytes[offset + 4];
                        sttsTag.flags = new byte[3] { myBytes[offset + 5], myBytes[offset + 6], myBytes[offset + 7] };
                        sttsTag.nEntries = ReadBigEndian(ref myBytes, offset + 8);
                        // Skips the name, version byte, three flag bytes and entry count (12
                        // bytes). Each entry that follows is 8 bytes: a sample count and a length.
                        offset = offset + 12;

                        for (int i = 0; i < sttsTag.nEntries; i++)
                        {
                            SampleLength sampleLength = new SampleLength();
                            sampleLength.SampleCount = ReadBigEndian(ref myBytes, offset + 0);
                            sampleLength.SmmpleLength = ReadBigEndian(ref myBytes, offset + 4);
                            sttsTag.SampleList.Add(sampleLength);
                            offset = offset + 8;
                        }
                        found = true;
                        break;
                    }
                    else
                        offset = offset + 1;

                    // Stops without a match once fewer than about five bytes remain, which leaves
                    // found false and skips every later table.
                    if (offset >= (myBytes.Length - 5))
                        break;
                }

                //next find "stsc" tag
                StscTag stscTag = new StscTag();
                // Each search starts where the previous table ended, so the tables are found only
                // if they appear in the order stts, stsc, stsz, stco.
                if (found)
                {
                    found = false;
                    while (true)
                    {
                        if (myBytes[offset + 0] == (byte)'s' && myBytes[offset + 1] == (byte)'t' && myBytes[offset + 2] == (byte)'s' && myBytes[offset + 3] == (byte)'c')
                        {
                            stscTag.cbsize = ReadBigEndian(ref myBytes, offset - 4);
                            stscTag.Verrev = myBytes[offset + 4];
                            stscTag.flags = new byte[3] { myBytes[offset + 5], myBytes[offset + 6], myBytes[offset + 7] };
                            stscTag.nEntries = ReadBigEndian(ref myBytes, offset + 8);
                            offset = offset + 12;

                            for (int i = 0; i < stscTag.nEntries; i++)
                            {
                                ChunkData fchunkData = new ChunkData();
                                // Each stsc entry is 12 bytes: the first chunk it covers (counting
                                // from 1), the samples per chunk, and an id.
                                fchunkData.cbFirst = ReadBigEndian(ref myBytes, offset + 0);
                                fchunkData.cbSamples = ReadBigEndian(ref myBytes, offset + 4);
                                fchunkData.cbId = ReadBigEndian(ref myBytes, offset + 8);
                                stscTag.ChunkDataList.Add(fchunkData);
                                offset = offset + 12;
                            }
                            found = true;
                            break;
                        }
                        else
                            offset = offset + 1;

                        if (offset >= (myBytes.Length - 5))
                            break;
                    }
                }

                //next find "stsz" tag
                StszTag stszTag = new StszTag();
                if (found)
                {
                    found = false;
                    while (true)
                    {
                        if (myBytes[offset + 0] == (byte)'s' && myBytes[offset + 1] == (byte)'t' && myBytes[offset + 2] == (byte)'s' && myBytes[offset + 3] == (byte)'z')
                        {
                            stszTag.cbsize = ReadBigEndian(ref myBytes, offset - 4);
                            stszTag.Verrev = myBytes[offset + 4];
                            stszTag.flags = new byte[3] { myBytes[offset + 5], myBytes[offset + 6], myBytes[offset + 7] };
                            // stsz has two header words before its entries, so 16 bytes are
                            // skipped. Only the per-sample TableSizes list is used afterwards.
                            stszTag.lEntries = ReadBigEndian(ref myBytes, offset + 8);
                            stszTag.nEntries = ReadBigEndian(ref myBytes, offset + 12);
                            offset = offset + 16;

                            for (int i = 0; i < stszTag.nEntries; i++)
                            {
                                stszTag.TableSizes.Add(ReadBigEndian(ref myBytes, offset));
                                offset = offset + 4;
                            }
                            found = true;
                            break;
                        }
                        else
                            offset = offset + 1;

                        if (offset >= (myBytes.Length - 5))
                            break;
                    }
                }

                //next find "stco" tag
                StcoTag stcoTag = new StcoTag();
                if (found)
                {
                    found = false;
                    while (true)
                    {
                        if (myBytes[offset + 0] == (byte)'s' && myBytes[offset + 1] == (byte)'t' && myBytes[offset + 2] == (byte)'c' && myBytes[offset + 3] == (byte)'o')
                        {
                            stcoTag.cbsize = ReadBigEndian(ref myBytes, offset - 4);
                            stcoTag.Verrev = myBytes[offset + 4];
                            stcoTag.flags = new byte[3] { myBytes[offset + 5], myBytes[offset + 6], myBytes[offset + 7] };
                            stcoTag.nEntries = ReadBigEndian(ref myBytes, offset + 8);
                            offset = offset + 12;

                            for (int i = 0; i < stcoTag.nEntries; i++)
                            {
                                stcoTag.ChunkOffsets.Add(ReadBigEndian(ref myBytes, offset));
                                offset = offset + 4;
                            }
                            found = true;
                            break;
                        }
                        else
                            offset = offset + 1;

                        if (offset >= (myBytes.Length - 5))
                            break;
                    }
                }

                if (found)
                {
                    //no we figurr out wich data is in the SC info
                    //first find the sample lentgh unsing the formula

                    List<byte> datastream = new List<byte>();
                    int samplecnt = 0;

                    if (sttsTag.nEntries > 0)
                    {
                        // Only the first stts entry's sample count is used.
                        samplecnt = sttsTag.SampleList[0].SampleCount;

                        //special case if last sample is longer than the calculated length
                        if (sttsTag.nEntries == 2 && sttsTag.SampleList[1].SmmpleLength > CalcSampleCnt(sttsTag.SampleList[0].SampleCount) && sttsTag.SampleList[1].SampleCount == 1)
                            samplecnt++;
                    }

                    //the last 3 samples are not used
                    samplecnt = samplecnt - 3;

                    int idx = 0;
                    int samplesadded = 0;
                    for (int i = 0; i < stcoTag.nEntries; i++)
                    {
                        // stsc entries cover runs of chunks, and cbFirst is 1-based while i is
                        // 0-based. With entries (cbFirst 1, 10 samples) and (cbFirst 4, 5
                        // samples), chunks 0 to 2 use 10 samples and chunks 3 onward use 5.
                        while (idx < (stscTag.ChunkDataList.Count - 1) && i >= (stscTag.ChunkDataList[idx + 1].cbFirst - 1))
                            idx++;

                        int samplesInChunk = stscTag.ChunkDataList[idx].cbSamples;
                        int numberofbytes = 0;

                        for (int s = 0; s < samplesInChunk; s++)
                        {
                            if (samplesadded >= samplecnt) break;

                            // Sample sizes are taken in file order across chunks and stop at
                            // samplecnt, so the last chunk used may only be partly counted.
                            numberofbytes = numberofbytes + stszTag.TableSizes[samplesadded];
                            samplesadded++;
                        }
                        //and add the data to array the number of indexed bytes
                        for (int c = 0; c < numberofbytes; c++)
                        {
                            // A chunk's samples are treated as contiguous bytes starting at its
                            // offset.
                            datastream.Add(myBytes[stcoTag.ChunkOffsets[i] + c]);
                        }

                        if (samplesadded >= samplecnt) break;
                    }

                    //ok - we get all data - now do MD5 hash
                    byte[] digest = MD5Hash(datastream.ToArray());
                    // The first eight digest bytes are reversed, so on a little-endian machine a
                    // digest starting 01 02 ... 08 gives 0x0102030405060708.
                    byte[] temp=new byte[8];
                    for(int i=0;i<temp.Length;i++)
                        temp[i]=digest[temp.Length-1-i];

                    result = BitConverter.ToInt64(temp,0);
                    datastream.Clear();
                    digest = null;
                    myBytes = null;
                    temp = null;
                }
            }
            }
            catch { }

            // A result of 0 means the file was skipped, a table was not found, or an exception was
            // swallowed. It is replaced by eight bytes of a new Guid, so repeated calls on such a
            // file give different values.
            if (result == 0)
                result = BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0);
            
            return result;
        }
    }
}
