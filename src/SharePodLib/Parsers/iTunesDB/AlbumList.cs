/*
 * Reads and writes the "mhla" album list and its "mhia" album items in the iTunesDB binary layout.
 * AlbumList reads a header and an item count and then lets each AlbumListItem read itself. On
 * writing, it counts the items that pass ShouldWrite and writes only those. An AlbumListItem holds
 * a sort index, a pid, a type and a default track pid, plus a list of child records. Its name
 * properties map to DataElement children of kinds 200, 201 and 202, which are created on first set
 * and mark the item as added or modified. Add builds an item from a track, and Remove drops it
 * from the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.Artwork;
using BaseRecords;
using ElementFactories;


namespace SharePodLib.Parsers.iTunesDB
{
    // various information about all cover art........
    [System.Reflection.DefaultMember("Item")]
    public class AlbumList : BaseDatabaseElement
    {
        #region Private Variables

        /// <summary>
        /// Set by Add and by Remove.
        /// </summary>
        private bool _needsWriting;
        /// <summary>
        /// Holds items in the order read, with items from Add appended at the end.
        /// </summary>
        private List<AlbumListItem> items = new List<AlbumListItem>();

        #endregion

        #region Constructors

        internal AlbumList()
        {
            // 12 is the three fixed fields: 4 bytes of identifier, 4 of header size and 4 of item
            // count.
            _requiredHeaderSize = 12;
        }
        internal AlbumList(IPod iPod)
            : this()
        {
            _iPod = iPod;
        }

        #endregion

        #region Read/Write

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhla");

            // Number of mhia items that follow the header.
            int itemCount = reader.ReadInt32();

            // we have to update until the end of the header size because
            // we don't actually store the uknown data any where else
            ReadToHeaderEnd(reader);

            // Items are read one after another, and each one also reads its own child records from
            // the same stream.
            for (int pos = 0; pos < itemCount; pos++)
            {
                AlbumListItem item  = new AlbumListItem();
                item.Read(iPod, reader);
                items.Add(item);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // before writing we have to count the number of albums that don't have an operation of none
            int itemCount = 0;
            // The count has to go in the header before the items, so it is worked out first, using
            // the same ShouldWrite test as the loop below.
            foreach (AlbumListItem item in items)
            {
                if (item.ShouldWrite())
                    itemCount++;
            }

            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(itemCount);
            // Pads the header out to _headerSize after the three fixed fields.
            writer.Write(_unusedHeader);

            for (int pos = 0; pos < items.Count; pos++)
            {
                if (items[pos].ShouldWrite())
                    items[pos].Write(writer);
            }
        }

        internal override int ComputeSize()
        {
            return 0;
        }

        #endregion


        /// <summary>
        /// a convience function which allows the caller to get an album list item based on the
        /// information in a given track
        /// </summary>
        public AlbumListItem GetAlbum(Track trk)
        {
            foreach (AlbumListItem item in items)
            {
                // The first item whose album and artist names both match, using ordinal string
                // equality, is returned. The album artist is not compared. Null is returned when
                // nothing matches.
                if (item.AlbumName == trk.Album && item.ArtistName == trk.Artist)
                    return item;
            }
            return null;
        }

        #region Public functions

        /// <summary>
        /// adds the specified track to the album
        /// </summary>
        public AlbumListItem Add(Track trk)
        {
           // Does not look for an existing item, so two calls for the same album give two items.
           AlbumListItem item  =new AlbumListItem(_iPod);

            item.AlbumName = trk.Album;
            item.ArtistName = trk.Artist;
            item.AlbumArtistName = trk.AlbumArtist;
            item.SortIndex = _iPod.CreateSortIndex();
            item.Pid = ArtworkHelper.CreatePid();
            item.Type = ArtworkHelper.GetAlbumKind(trk.MediaType);
            // The track's DBId is used as the default track pid, which Write outputs in the
            // header.
            item.DefaultTrackPid = trk.DBId;

            items.Add(item);

            // Assigned after the name setters, so whatever they set, a new item ends with Add.
            item.Operation =  OperationType.Add;
            _needsWriting = true;
            return item;
        }

        public bool Remove(AlbumListItem item)
        {
            // The device must be writable before the list changes. The method always returns true.
            _iPod.AssertIsWritable();
            items.Remove(item);
            // The item is marked Del but is no longer in items, so Write does not output it.
            item.Operation = OperationType.Del;
            _needsWriting = true;
             return true;

        }

     
        #endregion

        

        #region IEnumerable Members

        public IEnumerator<AlbumListItem> GetEnumerator()
        {
            // Enumerates the live list. Calling Add or Remove during the loop makes List<T> throw.
            foreach( AlbumListItem item in items)
                yield return item;            
        }

        #endregion
    }

    public class AlbumListItem : BaseDatabaseElement
    {
        #region Protected Variables

        /// <summary>
        /// On read, this value raises _iPod.SortIndex to the largest index seen.
        /// </summary>
        protected int _sortIndex;
        protected long _pid;
        protected int _type;
        protected long _defaultTrackPid;
        /// <summary>
        /// Set by the name setters.
        /// </summary>
        protected bool _isDirty;

        #endregion

        /// <summary>
        /// Child records in stream order. Their count is written as the header's data count, and
        /// their sizes add up to the section size.
        /// </summary>
        private List<BaseRecord> children = new List<BaseRecord>();

       

        #region Constructors

        internal AlbumListItem(IPod iPod)
            : this()
        {
            _iPod = iPod;
        }
        internal AlbumListItem()
        {
            // set default length:
            _identifier = "mhia".ToCharArray();
            // With 88 bytes of header and 40 required, a new item pads 48 bytes through
            // _unusedHeader. The 40 bytes are 4 identifier, 4 header size, 4 section size, 4
            // count, 4 sort index, 8 pid, 4 type and 8 default track pid.
            _headerSize = 88;
            _requiredHeaderSize = 40;
            _unusedHeader = new byte[_headerSize - _requiredHeaderSize];
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Gets or sets the PID.
        /// </summary>
        /// <value>The PID.</value>
        public long Pid
        {
            get { return _pid; }
            set { _pid = value;}
        }

        /// <value>The default track pid.</value>
        public long DefaultTrackPid
        {
            set { _defaultTrackPid = value; }
        }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public int Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Sets the index of the sort.
        /// </summary>
        /// <value>Index of the sort.</value>
        public int SortIndex
        {
            set { _sortIndex = value; }
        }

        #endregion


        #region Propterties

        //albumname
        public string AlbumName
        {
            // Reads the string of the kind 200 child.
            get { return FindStringChild(children, 200); }
            set
            {
                // Reuses an existing kind 200 DataElement. If there is none, it creates one marked
                // Add and appends it.
                DataElement child = FindChild(200);
                if (child != null)
                    child.Data = value;
                else
                {
                    child = new DataElement(200);
                    child.Data = value;
                    child.Operation = OperationType.Add;
                    children.Add(child);
                }

                // Only an item that is not already Add becomes Mod, so new items keep Add.
                if (Operation != OperationType.Add)
                   Operation =  OperationType.Mod;
                _isDirty = true;
            }
        }

        //artistname
        public string ArtistName
        {
            get { return FindStringChild(children, 201); }
            set
            {
                DataElement child = FindChild(201);
                if (child != null)
                    child.Data = value;
                else
                {
                    child = new DataElement(201);
                    child.Data = value;
                    child.Operation = OperationType.Add;
                    children.Add(child);
                }

                if (Operation != OperationType.Add)
                    Operation = OperationType.Mod;
                _isDirty = true;
            }
        }

        //albumartisname
        public string AlbumArtistName
        {
            set
            {
                DataElement child = FindChild(202);
                if (child != null)
                    child.Data = value;
                else
                {
                    child = new DataElement(202);
                    child.Data = value;
                    child.Operation = OperationType.Add;
                    children.Add(child);
                }

                if (Operation != OperationType.Add)
                    Operation = OperationType.Mod;
                _isDirty = true;
            }
        }

        private DataElement FindChild(int type)
        {
            // Returns null when there is no match, which makes the setters create a new child.
            for (int pos = 0; pos < children.Count; pos++)
            {
                // Only DataElement children are matched, and the first match wins. Other
                // chunk kinds with the same type are ignored.
                if (children[pos] is DataElement && (children[pos]).GetElementKind() == type)
                    return (DataElement)children[pos];
            }
            return null;
        }

        #endregion 

        #region Read/Write

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            // The fields are read in the same order that Write emits them.
            base.Read (iPod,reader);
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhia");

            // The section size covers the header plus all child records.
            _sectionSize = reader.ReadInt32();
            int dataCount = reader.ReadInt32();

            _sortIndex = reader.ReadInt32();
            _pid = reader.ReadInt64();
            _type = reader.ReadInt32();
            _defaultTrackPid = reader.ReadInt64();
            
            ReadToHeaderEnd(reader);

            if (_sortIndex > _iPod.SortIndex)
                _iPod.SortIndex = _sortIndex;

            for (int pos = 0; pos < dataCount;pos++ )
            {
                // ElementFactory decides the concrete record type of each child from the stream.
                BaseRecord child = ElementFactory.Create(iPod, reader);
                children.Add(child);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // Recomputed so that it matches the current children. For example, an 88-byte header
            // and two 30-byte children give 148.
            _sectionSize = ComputeSize();

            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(_sectionSize);
            // Every child is written, whatever its Operation value.
            writer.Write(children.Count);

            writer.Write(_sortIndex);
            writer.Write(_pid);
            writer.Write(_type);
            writer.Write(_defaultTrackPid);
            writer.Write(_unusedHeader);

            for (int pos = 0; pos < children.Count; pos++)
            {
                children[pos].Write(writer);
            }
        }

        internal override int ComputeSize()
        {
            // The header size plus each child's own computed size.
            int calculatedTotalSize = _headerSize;
            foreach (BaseRecord child in children)
               calculatedTotalSize += child.ComputeSize();
            return calculatedTotalSize;
        }

        #endregion
    }
}
