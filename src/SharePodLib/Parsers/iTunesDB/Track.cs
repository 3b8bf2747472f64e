/*
 * Models one "mhit" track record of the iPod track database. Read parses a fixed binary header of
 * numeric fields and then the child records that follow it, and Write emits the same fields in the
 * same order followed by each child. Text values such as title, artist, album and file path are
 * not held in fields but in child DataElement records keyed by a type number, which the properties
 * reach through GetNullableString and SetNullableString. InitWithNewTrackData prepares a new track
 * from a file on the PC: it derives media type and flags, allocates the header byte arrays,
 * reserves a free file path on the device and registers ringtones and books in their plists. Most
 * setters raise invalidateTitleStrings, and Write clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.Artwork;
using SharePodLib.DataTypes;
using SharePodLib.Exceptions;
using BaseRecords;
using ElementFactories;

namespace SharePodLib.Parsers.iTunesDB
{
    /// <summary>
    /// Encapsulates infomation about track on the iPod
    /// </summary>
    public class Track : BaseDatabaseElement
    {
        #region Member Variables

        #region Misc
        /// <summary>
        /// Number of child records announced by the header; Read uses it to know how many children
        /// to parse, while Write emits childList.Count instead so that added or removed string
        /// records are counted correctly.
        /// </summary>
        private int elementCount;
        private int trackId;
        private int visible;
        private int extension;
        /// <summary>
        /// Two header bytes read and written back unchanged; new tracks get two zero bytes from the
        /// Init methods.
        /// </summary>
        private byte[] unknown1;
        private byte trackVp;
        #endregion

        #region Basic
        private IPodRating rating;
        private IPodDateTime dateLastModified;
        private IPodTrackSize fileSize;
        private IPodTrackLength length;
        #endregion

        #region Miscellaneous Track Numbers
        private int trackNumber;
        private int trackCount;
        private int year;
        private int bitrate;
        private int sampleRate;
        private int volume;
        private int startTime;
        private int stopTime;
        private int soundCheck;
        private int playCount;
        private int playCount2;
        private IPodDateTime lastPlayed;
        private int discNumber;
        private int discCount;
        private int userId;
        private IPodDateTime dateAdded;
        private int bookmarkTime;
        /// <summary>
        /// Besides being written to the header, dbId names the landing files built by
        /// ArworkOnAirlock and FilePathOnAirlock.
        /// </summary>
        private long dbId;
        private long guid;
        #endregion

        #region Checkmark Booleans
        private bool isChecked;
        private byte appRating;
        private short bpm;
        private short artworkCount;
        private byte[] visual;
        /// <summary>
        /// Only the value 1 counts as having artwork in HasArtwork; Read forces it to 1 when a
        /// non-zero artworkIdLink is found, and ArtworkIdLink and SetArtwork also set it.
        /// </summary>
        private byte artworkFlags;
        private bool skipWhenShuffling;
        private bool rememberPlaybackPosition; // bookmark
        private bool podcastFlag;
        private long dbId2;
        private bool hasLyrics;
        private bool isVideo;
        #endregion

        #region Top Unknown Booleans
        private byte[] visualExtended1;
        private byte[] visualExtended2;
        /// <summary>
        /// Kept as the raw integer from the header and exposed as the MediaType enum by a plain
        /// cast.
        /// </summary>
        private int mediaType;
        /// <summary>
        /// Not one of the sequential header fields: it sits at byte offset 0x160 from the record
        /// start and is read and written by seeking there, and only when the header is longer than
        /// 0x160 bytes.
        /// </summary>
        private uint artworkIdLink;
        private short unknown5;
        #endregion

        #region Video Specific Values
        /// <summary>
        /// Child records that follow the header, parsed ones in stream order and new ones appended;
        /// Write emits them in this order and ComputeSize sums their sizes, so any change here
        /// changes the section size.
        /// </summary>
        private List<BaseRecord> childList;
        #endregion

        #region iPod Specific Values
        /// <summary>
        /// Flag set whenever a value of the track changes; reset on writing
        /// </summary>
        private bool invalidateTitleStrings;

        /// <summary>
        /// Set when the track has been initialized for adding
        /// </summary>
        private bool pendingChanges;

        /// <summary>
        /// Cache for track index
        /// </summary>
        private int cachedTrackIndex;

        /// <summary>
        /// The image of the track
        /// </summary>
        private IPodImage coverImage;

        private bool track_is_modified;

        /// <summary>
        /// is the track uploaded
        /// </summary>
        private bool track_is_uploaded;

        /// <summary>
        /// Is the track copied to the cdb?
        /// </summary>
        private bool in_cdb;

        /// <summary>
        /// The original path on the pc
        /// </summary>
        private string file_path_on_pc;

        private bool isModified;
        
        /// <summary>
        /// The path to the artwork on the pc
        /// </summary>
        private string path_to_artwork;

        /// <summary>
        /// MobileDeviceLib-callpath to the Artwork
        /// </summary>
        private string artwork_on_ipod;

        /// <summary>
        /// MobileDeviceLib-callpath to the file
        /// </summary>
        private string filepath_on_ipod;

        /// <summary>
        /// Width and height are filled only by InitWithNewTrackData from the NewTrack; tracks
        /// parsed by Read keep zero.
        /// </summary>
        private int width;

        private int height;
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// Builds a track with no IPod; _iPod must be assigned later, as Create does, before any
        /// member that uses it.
        /// </summary>
        internal Track() : this(null)
        {
        }

        /// <summary>
        /// Sets defaults for a new record: header sizes, identifier, visible = 1, zero rating,
        /// size, length and last-played time, and the current time for the modified and added
        /// dates. The byte arrays that Write emits are not allocated here, so Read,
        /// InitWithNewTrackData or InitWithoutNewTrackData must run before Write.
        /// </summary>
        internal Track(IPod iPod)
        {
            // Default values
            track_is_modified = true;
            in_cdb = true;

            file_path_on_pc = String.Empty;
            path_to_artwork = String.Empty;
            artwork_on_ipod = String.Empty;
            filepath_on_ipod = String.Empty;

            // A null iPod leaves _iPod untouched, which is how the parameterless constructor
            // produces an unbound track.
            if (iPod != null)
                _iPod = iPod;

            // The fixed fields in Read and Write add up to exactly 0x102 (258) bytes; the full
            // header is 0x184 (388) bytes, and the Init methods size _unusedHeader as the
            // difference, 0x82 (130) bytes, to fill the rest.
            _requiredHeaderSize = 0x102;
            _headerSize = 0x184;
            _identifier = "mhit".ToCharArray();

            visible = 1;

            rating = new IPodRating(0);
            dateLastModified = new IPodDateTime(DateTime.Now);
            fileSize = new IPodTrackSize(0);
            length = new IPodTrackLength(0);

            lastPlayed = new IPodDateTime(0);
            dateAdded = new IPodDateTime(DateTime.Now);

            childList = new List<BaseRecord>();
        }
        #endregion

        #region Base methods

        /// <summary>
        /// Generates a new iPod Track
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="path"></param>
        /// <param name="title"></param>
        /// <param name="size"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static Track Create(IPod ipod, String path, String title, uint size, int length)
        {
            // FilePath is set before _iPod is assigned, which works because the FilePath setter
            // does not use _iPod; Title must be non-empty or its setter throws before the track is
            // returned.
            Track track = new Track();
            track.FilePath = path;
            track._iPod = ipod;
            track.Title = title;
            track.FileSize = new IPodTrackSize(size);
            track.Length = new IPodTrackLength(length);
            return track;
        }

        /// <summary>
        /// Gets a track from the iPod database
        /// </summary>  
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            // The base class reads first from the same reader, before the record start position is
            // captured.
            base.Read(iPod, reader);

            // pos remembers the record start so the artwork link can be read at the fixed offset
            // pos + 0x160 after sequential parsing.
            long pos = reader.BaseStream.Position;

            // Identifier and header size come first so the header size is known before validation
            // and before the artwork-link check below.
            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhit");
            _sectionSize = reader.ReadInt32();
            elementCount = reader.ReadInt32();
            trackId = reader.ReadInt32();
            visible = reader.ReadInt32();
            extension = reader.ReadInt32();
            // From here on, the field order and widths must stay identical to Write; the fields
            // from the identifier through unknown5 consume 258 bytes, matching _requiredHeaderSize
            // of 0x102.
            unknown1 = reader.ReadBytes(2);
            trackVp = reader.ReadByte();
            rating = new IPodRating(reader.ReadByte());
            dateLastModified = new IPodDateTime(reader.ReadUInt32());
            fileSize = new IPodTrackSize(reader.ReadUInt32());
            length = new IPodTrackLength(reader.ReadInt32());
            trackNumber = reader.ReadInt32();
            trackCount = reader.ReadInt32();
            year = reader.ReadInt32();
            bitrate = reader.ReadInt32();
            sampleRate = reader.ReadInt32();
            volume = reader.ReadInt32();
            startTime = reader.ReadInt32();
            stopTime = reader.ReadInt32();
            soundCheck = reader.ReadInt32();
            playCount = reader.ReadInt32();
            playCount2 = reader.ReadInt32();
            lastPlayed = new IPodDateTime(reader.ReadUInt32());
            discNumber = reader.ReadInt32();
            discCount = reader.ReadInt32();
            userId = reader.ReadInt32();
            dateAdded = new IPodDateTime(reader.ReadUInt32());
            bookmarkTime = reader.ReadInt32();
            dbId = reader.ReadInt64();
            isChecked = reader.ReadBoolean();
            appRating = reader.ReadByte();
            bpm = reader.ReadInt16();
            artworkCount = reader.ReadInt16();
            // Fixed-length raw blocks of 0x26, 0x1e and 0x2c bytes; the Init methods allocate
            // arrays of the same lengths so that Write reproduces this layout for new tracks.
            visual = reader.ReadBytes(0x26);
            artworkFlags = reader.ReadByte();
            skipWhenShuffling = reader.ReadBoolean();
            rememberPlaybackPosition = reader.ReadBoolean();
            podcastFlag = reader.ReadBoolean();
            dbId2 = reader.ReadInt64();
            hasLyrics = reader.ReadBoolean();
            isVideo = reader.ReadBoolean();
            visualExtended1 = reader.ReadBytes(0x1e);
            mediaType = reader.ReadInt32();
            visualExtended2 = reader.ReadBytes(0x2c);
            unknown5 = reader.ReadInt16();

            // Only headers longer than 0x160 bytes contain the artwork link. The reader jumps to
            // pos + 0x160, reads four bytes and returns to where sequential parsing stopped, so
            // the stream must be seekable. With the default 0x184 header, the link lies in the
            // trailing bytes after the 0x102 fixed fields.
            if (_headerSize > 0x160)
            {
                long currentPos = reader.BaseStream.Position;
                reader.BaseStream.Seek(pos + 0x160, SeekOrigin.Begin);
                artworkIdLink = reader.ReadUInt32();
                reader.BaseStream.Seek(currentPos, SeekOrigin.Begin);

                // A non-zero link means artwork is present, so the flag is normalised to 1, the
                // only value HasArtwork accepts.
                if (artworkIdLink > 0 && artworkFlags != 1)
                    artworkFlags = 1;
            }

            // Read any header trash
            ReadToHeaderEnd(reader);

            // Read all MHODs
            for (int j = 0; j < elementCount; j++)
            {
                // Each child is parsed by ElementFactory from the current position, so the reader
                // must already be at the header end; an elementCount of zero adds no children.
                BaseRecord element = ElementFactory.Create(iPod, reader);
                childList.Add(element);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // pos marks the record start so the artwork link can be patched at pos + 0x160 once
            // the whole header has been written.
            long pos = writer.BaseStream.Position;

            // Write headers
            _sectionSize = ComputeSize();
            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(_sectionSize);
            // The count comes from childList, not from the elementCount read earlier, so children
            // added or removed since reading are reflected.
            writer.Write(childList.Count);
            writer.Write(trackId);
            writer.Write(visible);
            writer.Write(extension);
            writer.Write(unknown1);
            writer.Write(trackVp);
            writer.Write(rating.ITunesRating);
            writer.Write(dateLastModified.TimeStamp);
            writer.Write(fileSize.ByteCount);
            writer.Write(length.MilliSeconds);
            writer.Write(trackNumber);
            writer.Write(trackCount);
            writer.Write(year);
            writer.Write(bitrate);
            writer.Write(sampleRate);
            writer.Write(volume);
            writer.Write(startTime);
            writer.Write(stopTime);
            writer.Write(soundCheck);
            writer.Write(playCount);
            writer.Write(playCount2);
            writer.Write(lastPlayed.TimeStamp);
            writer.Write(discNumber);
            writer.Write(discCount);
            writer.Write(userId);
            writer.Write(dateAdded.TimeStamp);
            writer.Write(bookmarkTime);
            writer.Write(dbId);
            writer.Write(isChecked);
            writer.Write(appRating);
            writer.Write(bpm);
            writer.Write(artworkCount);
            writer.Write(visual);
            writer.Write(artworkFlags);
            writer.Write(skipWhenShuffling);
            writer.Write(rememberPlaybackPosition);
            writer.Write(podcastFlag);
            writer.Write(dbId2);
            writer.Write(hasLyrics);
            writer.Write(isVideo);
            writer.Write(visualExtended1);
            writer.Write(mediaType);
            writer.Write(visualExtended2);
            writer.Write(unknown5);
            // _unusedHeader fills the header from 0x102 up to _headerSize; it must be exactly
            // _headerSize - 0x102 bytes long, or the children will not start where the declared
            // header size says.
            writer.Write(_unusedHeader);

            // Once the full header is written, the writer seeks back to pos + 0x160, overwrites
            // four of the trailing bytes with artworkIdLink and then returns to the end, so
            // whatever _unusedHeader held at index 94 to 97 is replaced. This needs a seekable
            // stream.
            if (_headerSize > 0x160)
            {
                long currentPos = writer.BaseStream.Position;
                writer.BaseStream.Seek(pos + 0x160, SeekOrigin.Begin);
                writer.Write(artworkIdLink);
                writer.BaseStream.Seek(currentPos, SeekOrigin.Begin);
            }

            // Write in childs
            for (int j = 0; j < childList.Count; j++)
                childList[j].Write(writer);

            // Clearing the flag marks all in-memory values as written.
            invalidateTitleStrings = false;
        }

        internal override int ComputeSize()
        {
            // The result is the header size plus the sum of each child's own ComputeSize; e.g. a
            // 0x184 header with children of 40 and 60 bytes gives 388 + 100 = 488.
            int size = _headerSize;

            for (int j = 0; j < childList.Count; ++j)
                size += childList[j].ComputeSize();

            return size;
        }
        #endregion

        #region Properties

        public bool IsUploaded
        {
            set { track_is_uploaded = value; }
        }

        /// <summary>
        /// Track title
        /// </summary>
        public String Title
        {
            // Title lives in child type 1; with no such child the getter returns String.Empty
            // rather than null.
            get { return GetNullableString(1); }
            set
            {
                // Null or empty titles are rejected before anything changes, so an existing title
                // record is never removed through this setter.
                if(String.IsNullOrEmpty(value))
                    throw new OperationNotAllowedException("Setting title to empty string is not allowed");

                SetNullableString(1, value);

                // A value starting with "#S" also stores its text after the first four characters
                // as type 27, and any other value starting with "#" stores its text after the
                // first two; e.g. "#S01Name" and "#1Name" both store "Name". Other titles leave
                // type 27 as it was.
                if (value.StartsWith("#S"))
                    SetNullableString(27, value.Substring(4));
                else if (value.StartsWith("#"))
                    SetNullableString(27, value.Substring(2));
            }
        }

        /// <summary>
        /// Artist (performing)
        /// </summary>
        public String Artist
        {
            get
            {
                return GetNullableString(4);
            }
            set
            {
                // The main record is set first, so an empty value still removes type 4; the early
                // return then skips only the type 23 update, and any stored type 23 value stays.
                SetNullableString(4, value);

                if (String.IsNullOrEmpty(value))
                    return;

                // Same prefix rule as Title, stored under type 23.
                if (value.StartsWith("#S"))
                    SetNullableString(23, value.Substring(4));
                else if (value.StartsWith("#"))
                    SetNullableString(23, value.Substring(2));
            }
        }

        /// <summary>
        /// Name of album containing track
        /// </summary>
        public String Album
        {
            get
            {
                string album = GetNullableString(3);

                // Trimming happens only on read; the stored record keeps any surrounding spaces.
                if (album != null)
                    album = album.Trim();

                return album;
            }
            set
            {
                SetNullableString(3, value);

                if (String.IsNullOrEmpty(value))
                    return;

                // Same prefix rule as Title, stored under type 28.
                if (value.StartsWith("#S"))
                    SetNullableString(28, value.Substring(4));
                else if (value.StartsWith("#"))
                    SetNullableString(28, value.Substring(2));
            }
        }

        /// <summary>
        /// Used for storing comments for track
        /// </summary>
        public String Comment
        {
            get { return GetNullableString(8); }
            set { SetNullableString(8, value); }
        }

        /// <summary>
        /// Name of track composer
        /// </summary>
        public String Composer
        {
            get { return GetNullableString(12); }
            set { SetNullableString(12, value); }
        }

        /// <summary>
        /// Artist (album)
        /// </summary>
        public String AlbumArtist
        {
            get
            {
                string value = GetNullableString(22);

                // A missing type 22 record yields String.Empty, and then the performing artist is
                // returned; setting this property to empty removes the record, so it also falls
                // back.
                if (value == String.Empty)
                    value = Artist;

                return value;
            }
            set { SetNullableString(22, value); }
        }

        /// <summary>
        /// Set the description of the track
        /// </summary>
        public String DescriptionText
        {
            set { SetNullableString(14, value); }
        }

        /// <summary>
        /// Name of file containing track
        /// </summary>
        public String FilePath
        {
            get
            {
                // On the iPod the path seperator is ":"
                String returnString = GetNullableString(2);
                // The stored value uses ':' separators and is converted back to the standard form
                // on every read.
                return Helpers.iPodPathToStandardPath(returnString);
            }
            internal set
            {
                // The converted path is forced to begin with ':', e.g. "a:b" becomes ":a:b".
                string temp = Helpers.StandardPathToiPodPath(value);

                if (!temp.StartsWith(":"))
                    temp = ":" + temp;

                SetNullableString(2, temp);

                // Update AudioVideo File
                DataElement filetype = GetChildNodeByType(2);
                // Because the stored path begins with ':' it is never empty, so SetNullableString
                // has just created or updated the type 2 record and this lookup finds it before
                // its encoding is set.
                filetype.SetStringEncoding(1);
            }
        }

        /// <summary>
        /// Set the file extension
        /// </summary>
        public int Extension
        {
            set { extension = value; }
        }

        /// <summary>
        /// Format of the file (.mp3 MPEG audio file, etc.)
        /// </summary>
        public String FileTypeDescription
        {
            get { return GetNullableString(6); }
            set { SetNullableString(6, value); }
        }
        
        /// <summary>
        /// Genre
        /// </summary>
        public String Genre
        {
            get 
            {
                return GetNullableString(5);
            }
            set
            {
                SetNullableString(5, value);
            }
        }

        /// <summary>
        /// Track id
        /// </summary>
        public int Id
        {
            // Read from the header, or for new tracks drawn from the new-track helper in
            // InitWithNewTrackData.
            get { return trackId; }
        }

        /// <summary>
        /// Unique database-id for iTunes
        /// </summary>
        public long DBId
        {
            get { return dbId; }
            internal set
            {
                dbId = value;
                invalidateTitleStrings = true; 
            }
        }

        /// <summary>
        /// Second database id
        /// </summary>
        internal long DBId2
        {
            set { dbId2 = value; }
        }

        /// <summary>
        /// A global unique id
        /// </summary>
        public long Guid
        {
            get { return guid; }
        }

        /// <summary>
        /// Get this track's rating
        /// </summary>
        public IPodRating Rating
        {
            get { return rating; }
        }

        /// <summary>
        /// Date this track's file was last modified
        /// </summary>
        public IPodDateTime DateLastModified
        {
            get { return dateLastModified; }
            set
            {
                dateLastModified = value;
                invalidateTitleStrings = true; 
            }
        }

        /// <summary>
        /// Size of track in bytes
        /// </summary>
        public IPodTrackSize FileSize
        {
            get { return fileSize; }
            // InitWithNewTrackData bypasses this setter and takes the size from the file on disk.
            internal set { fileSize = value; }
        }
        
        /// <summary>
        /// Length of track in milliseconds
        /// </summary>
        public IPodTrackLength Length
        {
            get { return length; }
            internal set { length = value; }
        }
        
        /// <summary>
        /// Number (position) of this track in album
        /// </summary>
        public int TrackNumber
        {
            get { return trackNumber; }
            set
            {
                trackNumber = value;
                invalidateTitleStrings = true; 
            }
        }

        /// <summary>
        /// Total number of tracks in album containing this track
        /// </summary>
        public int TrackCount
        {
            get { return trackCount; }
            set
            {
                trackCount = value;
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// Year in which track was recorded
        /// </summary>
        public int Year
        {
            get { return year; }
            set
            {
                year = value;
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// Bitrate in kiloBits per second
        /// </summary>
        public int Bitrate
        {
            get { return bitrate; }
            set
            {
                bitrate = value; 
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// Sample rate (used for audio-mhits)
        /// </summary>
        public int SampleRate
        {
            get { return sampleRate; }
            set
            {
                sampleRate = value; 
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// The volume-adjustment
        /// </summary>
        public int VolumeAdjustment
        {
            get { return volume; }
        }

        /// <summary>
        /// This disc's number in multiple disc-sets
        /// </summary>
        public int DiscNumber
        {
            get { return discNumber; }
            set
            {
                discNumber = value; 
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// Total number of discs in the disc-set
        /// </summary>
        public int DiscCount
        {
            get { return discCount; }
            set
            {
                discCount = value; 
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// BPM
        /// </summary>
        public short BPM
        {
            get { return bpm; }
            // Unlike most numeric setters, this one leaves invalidateTitleStrings unchanged.
            set { bpm = value; }
        }

        /// <summary>
        /// Date when this track was added to the database
        /// </summary>
        public IPodDateTime DateAdded
        {
            set { dateAdded = value; invalidateTitleStrings = true; }
        }
        /// <summary>
        /// The type of media the track is    
        /// </summary>
        public MediaType MediaType
        {
            // Integers outside the enum's defined values pass through the cast unchanged.
            get { return (MediaType)mediaType; }
            set
            {
                mediaType = (int)value;
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// If this filetype is able to remember playbackposition (bookmark)
        /// </summary>
        public bool RememberPlaybackPosition
        {
            get { return rememberPlaybackPosition; }
            set
            {
                rememberPlaybackPosition = value;
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// If true this track will be skipped when shuffling
        /// </summary>
        public bool SkipWhenShuffling
        {
            get { return skipWhenShuffling; }
            set
            {
                skipWhenShuffling = value;
                invalidateTitleStrings = true;
            }
        }

        /// <summary>
        /// If this track is a podcast
        /// </summary>
        public bool PodcastFlag
        {
            set { podcastFlag = value; }
        }

        /// <summary>
        /// Number linking this song to the entry in ArtworkDb
        /// </summary>        
        public uint ArtworkIdLink
        {
            get { return artworkIdLink; }
            set 
            { 
                // The flag follows the link: non-zero gives 1 and zero gives 0, so clearing the
                // link also makes HasArtwork false.
                artworkIdLink = value;

                // If the iTunesDB already contains Artwork, set artworkFlag
                if (artworkIdLink > 0)
                    artworkFlags = 1;
                else
                    artworkFlags = 0;
            }
        }

        /// <summary>
        /// The image of the track
        /// </summary>
        public SharePodLib.Parsers.Artwork.IPodImage Artwork
        {
            get { return coverImage; }
            set { coverImage = value; }
        }

        /// <summary>
        /// Set the artwork
        /// </summary>
        /// <param name="filename"></param>
        public void SetArtwork(String filename)
        {
            // The artwork database call comes first; if it throws, none of the track's artwork
            // fields change. _iPod must be set.
            _iPod.ArtworkDB.AddTrackArtwork(this, filename);

            this.path_to_artwork = filename;
            this.artworkFlags = 1;
            this.artworkCount = 1;
            invalidateTitleStrings = true;
        }

        #endregion

        #region Methods
        /// <summary>
        /// Returns an child (MHOD) element by type
        /// </summary>
        /// <param name="type">Type to search for</param>
        /// <returns></returns>
        internal DataElement GetChildNodeByType(int type)
        {
            // Linear scan returning the first DataElement whose kind matches; children of other
            // record classes are skipped even when their kind matches, and null means there is no
            // match. If two records share a type, the string properties read and update only the
            // first.
            for (int i = 0; i < childList.Count; i++)
            {
                if (childList[i] is DataElement && childList[i].GetElementKind() == type)
                    return (DataElement)childList[i];
            }

            return null;
        }

        /// <summary>
        /// Gets the data from the mhod as a string
        /// </summary>
        /// <param name="type">The data-type of the mhod to read</param>
        /// <returns>The dataelement from mhod. If it wasnt found returns an empty string</returns>
        private string GetNullableString(int type)
        {
            DataElement mhod = GetChildNodeByType(type);
            if (mhod != null)
                return mhod.Data;
            else
                return String.Empty;
        }

        /// <summary>
        /// Updates/Sets a hmod value or creates it if it doesnt exist
        /// </summary>
        /// <param name="type">Type of the mhod</param>
        /// <param name="data">Data to set</param>
        private void SetNullableString(int type, string data)
        {
            // Null or empty data removes an existing string and never creates one. New strings are
            // DataElement records with the given type.
            DataElement mhod = GetChildNodeByType(type);
            // Removing a record or ignoring an empty value returns early, so only updates and
            // insertions raise invalidateTitleStrings.
            if (mhod != null)
            {
                if (String.IsNullOrEmpty(data))
                {
                    childList.Remove(mhod);
                    return;
                }
                else
                    mhod.Data = data;
            }
            else
            {
                if (String.IsNullOrEmpty(data))
                    return;

                DataElement newMhod = new DataElement(type);
                newMhod.Data = data;
                childList.Add(newMhod);
            }

            invalidateTitleStrings = true;
        }

        /// <summary>
        /// Turns a NewTrack description into a record ready to write. NewTrack.FilePath must be
        /// set, otherwise OperationNotAllowedException is thrown; Title must be non-empty; and
        /// IsVideo must have a value because .Value is read. Identifiers, the device path, header
        /// arrays and plist entries are all set here, in an order the later steps rely on.
        /// </summary>
        internal void InitWithNewTrackData(IPod iPod, NewTrack track)
        {
            this._iPod = iPod;

            if (String.IsNullOrEmpty(track.FilePath))
                throw new OperationNotAllowedException("NewTrack.FilePath not set!");
            
            // The FileInfo supplies the real size, extension and type description; reading
            // fi.Length requires the file to exist on the PC.
            FileInfo fi = new FileInfo(track.FilePath);
            FilePathOnPC = track.FilePath;
            Title = track.Title;

            // Optional strings are copied only when non-empty, so no empty child records are
            // created and unset values stay absent.
            if (!String.IsNullOrEmpty(track.Album))
                this.Album = track.Album;

            if (!String.IsNullOrEmpty(track.Artist))
                this.Artist = track.Artist;

            if (!String.IsNullOrEmpty(track.Comments))
                this.Comment = track.Comments;

            if (!String.IsNullOrEmpty(track.Genre))
                this.Genre = track.Genre;

            if (!String.IsNullOrEmpty(track.Composer))
                this.Composer = track.Composer;

            if (!String.IsNullOrEmpty(track.AlbumArtist))
                this.AlbumArtist = track.AlbumArtist;

            if (!String.IsNullOrEmpty(track.DescriptionText))
                this.DescriptionText = track.DescriptionText;

            year = track.Year;
            bitrate = track.Bitrate;
            sampleRate = track.SampleRate;
            length = new IPodTrackLength(track.Length);
            // The size comes from the file on disk, not from NewTrack, cast to uint.
            fileSize = new IPodTrackSize((uint)fi.Length);
            trackNumber = track.TrackNumber;
            trackCount = track.AlbumTrackCount;
            discNumber = track.DiscNumber;
            discCount = track.TotalDiscCount;
            width = track.Width;
            height = track.Height;
            isVideo = track.IsVideo.Value;
            hasLyrics = track.HasLyrics;
            FileTypeDescription = Helpers.GetMediaFileType(fi);
            this.Extension = Helpers.GetFormatIdFromExtension(fi.Extension);

            // This test uses the caller's media type before any inference below, so a track
            // inferred as AudioBook from ".aa" is not marked to skip when shuffling, while an
            // explicit AudioBook is.
            if (track.MediaType == MediaType.iTunesU || track.MediaType == MediaType.Podcast || track.MediaType == MediaType.VideoPodcast || track.MediaType == MediaType.AudioBook)
                skipWhenShuffling = true;
                
            // An explicit type is kept; playback position is remembered for .mp4, .mov, .m4v and
            // .aa files, and two refinements below may replace the type.
            if (track.MediaType != MediaType.Unknown)
            {
                this.MediaType = track.MediaType;

                #region ResumePlaybackCheck
                // ToLower makes the match case-insensitive, so ".MOV" also turns on bookmarking.
                switch (fi.Extension.ToLower())
                {
                    case ".mp4":
                    case ".mov":
                    case ".m4v":
                    case ".aa":
                        RememberPlaybackPosition = true;
                        break;

                    default:
                        break;
                }
                #endregion

                #region Changebehaviour
                switch (this.MediaType)
                {
                    // Podcasts in .mp4 or .mov become VideoPodcast while an .m4v podcast stays
                    // Podcast; an EBook with a .pdf extension becomes PDF.
                    case SharePodLib.Parsers.iTunesDB.MediaType.Podcast:
                        if (String.Compare(fi.Extension, ".mp4", true) == 0 || String.Compare(fi.Extension, ".mov", true) == 0)
                            this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.VideoPodcast;
                        break;

                    case SharePodLib.Parsers.iTunesDB.MediaType.EBook:
                        if (fi.Extension.ToLower() == ".pdf")
                            this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.PDF;
                        break;
                }
                #endregion
            }
            else
            {
                // With no type given, the extension decides: .mp4, .mov and .m4v become Video with
                // bookmarking, .m4r Ringtone, .aa AudioBook with bookmarking, .epub EBook, .pdf
                // PDF, and anything else Audio.
                string ext = fi.Extension.ToLower();

                switch (ext)
                {
                    case ".mp4":
                    case ".mov":
                    case ".m4v":
                        this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.Video;
                        RememberPlaybackPosition = true;
                        break;

                    case ".m4r":
                        this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.Ringtone;
                        break;

                    case ".aa":
                        this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.AudioBook;
                        RememberPlaybackPosition = true;
                        break;

                    case ".epub":
                        this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.EBook;
                        break;

                    case ".pdf":
                        this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.PDF;
                        break;

                    default: this.MediaType = SharePodLib.Parsers.iTunesDB.MediaType.Audio;
                        break;
                }
            }

            // Two separate CreatePid calls supply the database id and the guid; dbId later names
            // the airlock landing files.
            dbId = ArtworkHelper.CreatePid();
            guid = ArtworkHelper.CreatePid();

            // Each pass takes a fresh track id and a candidate file path and retries until the
            // path does not exist on the device, so ids drawn in rejected passes are skipped.
            // GetNextNewFile receives this track, so the values set above are already in place.
            while (true)
            {
                trackId = _iPod.GetNewTrackHelper().GetNextNewTrackID();
                FilePath = _iPod.GetNewTrackHelper().GetNextNewFile(this, fi.Extension);

                if (!_iPod.FileSystem.Exists(_iPod.MobileAfcHandle, FilePath))
                    break;
            }

            #region AirlockFoldercheck
            // The parent directory of the chosen path is created on the device when missing.
            string dir = Helpers.GetiPhoneDirectory(FilePath);
            if (!_iPod.FileSystem.Exists(_iPod.MobileAfcHandle, dir))
                _iPod.FileSystem.CreateDirectory(_iPod.MobileAfcHandle, dir);
            #endregion

            // Create base
            visual = new byte[0x26];
            // Header blocks are sized exactly as Read consumes them; _unusedHeader becomes 0x184 -
            // 0x102 = 130 bytes for the default header, and unknown5 starts at 1.
            visualExtended1 = new byte[0x1e];
            visualExtended2 = new byte[0x2c];
            _unusedHeader = new byte[_headerSize - _requiredHeaderSize];
            unknown1 = new byte[2];
            unknown5 = 1;
            pendingChanges = true;
            invalidateTitleStrings = true;

            #region Ringtone Handling
            // FingerPrint writes into _unusedHeader, so this must come after that array is
            // allocated above; the value is computed from the file on the PC.
            if (this.MediaType == SharePodLib.Parsers.iTunesDB.MediaType.Ringtone)
                FingerPrint = FingerHelper.CalcFingerPrint(FilePathOnPC);

            #region Create ringtone.plist
            switch (this.MediaType)
            {
                case SharePodLib.Parsers.iTunesDB.MediaType.Ringtone:
                    // Devices whose file-system version number is 500 or more are keyed by Guid in
                    // the ringtone plist, and older ones by FingerPrint; only the file name is
                    // passed, taken after backslashes are replaced with '/'.
                    if (_iPod.FileSystem.VersionNumber >= 500)
                        iPod.RingtonePlist.Add(Guid, Path.GetFileName(FilePath.Replace('\\', '/')), Title, Artist, Album, Length.MilliSeconds, DBId);
                    else
                        iPod.RingtonePlist.Add(FingerPrint, Path.GetFileName(FilePath.Replace('\\', '/')), Title, Artist, Album, Length.MilliSeconds, DBId);
                    break;
                case SharePodLib.Parsers.iTunesDB.MediaType.EBook:
                case SharePodLib.Parsers.iTunesDB.MediaType.PDF:
                    // EBook and PDF tracks, including those refined from EBook to PDF above, are
                    // registered in the book plist; other types add no plist entry.
                    iPod.BookPlist.Add(this);
                    break;
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// Performs the same header allocation as InitWithNewTrackData without touching files, ids,
        /// media type or plists, so trackId, dbId and guid keep their current values.
        /// </summary>
        internal void InitWithoutNewTrackData(IPod iPod)
        { 
            this._iPod = iPod;

            // Create base
            visual = new byte[0x26];
            visualExtended1 = new byte[0x1e];
            visualExtended2 = new byte[0x2c];
            _unusedHeader = new byte[_headerSize - _requiredHeaderSize];
            unknown1 = new byte[2];
            unknown5 = 1;
            pendingChanges = true;
            invalidateTitleStrings = true;
        }       

        public override string ToString()
        {
            // Rating is formatted through its own ToString.
            return String.Format("Title: {0}, Artist: {1}, Album: {2}, Genre: {3}, Rating: {4}", Title, Artist, Album, Genre, Rating);
        }
        #endregion
        #region iPod-Related Methods
        /// <summary>
        /// Stores the index of this track in the cache
        /// </summary>
        internal void UpdateTrackCache()
        {
            // The index is taken from the iPod's track list at call time and recomputed only when
            // this method runs again.
            cachedTrackIndex = _iPod.Tracks.GetTrackIndex(this);
        }
        #endregion
        #region iPod-Only Properties
        /// <summary>
        /// Is the track a video
        /// </summary>
        public Boolean IsVideo
        {
            // Taken from the header by Read, or from NewTrack.IsVideo in InitWithNewTrackData.
            get { return isVideo; }
        }

        /// <summary>
        /// Track has lyrics?
        /// </summary>
        public Boolean HasLyrics
        {
            set { hasLyrics = value; }
        }

        /// <summary>
        /// Track has artwork?
        /// </summary>
        public Boolean HasArtwork
        {
            // Only a flag value of exactly 1 counts; any other value reads as false.
            get { return (artworkFlags == 1 ? true : false); }
        }

        /// <summary>
        /// The path to the track on the PC
        /// </summary>
        public String FilePathOnPC
        {
            get { return file_path_on_pc; }
            set { file_path_on_pc = value; }
        }

        public bool IsModify
        {
            set { isModified = value; }
        }

        /// <summary>
        /// Fingerprint
        /// <remarks>
        /// Is only used for ringtones.
        /// </remarks>
        /// </summary>
        public long FingerPrint
        {
            get
            {
                // Eight bytes at index 86 of _unusedHeader, i.e. header bytes 0x158 to 0x15F
                // (0x102 + 86 = 344), right before the artwork link at 0x160. _unusedHeader must
                // be allocated and at least 94 bytes long, and the bytes follow BitConverter's
                // machine byte order.
                return BitConverter.ToInt64(_unusedHeader, 86);
            }
            set
            {
                Array.Copy(BitConverter.GetBytes(value), 0, _unusedHeader, 86, 8);
            }
        }

        /// <summary>
        /// The path to the artwork which belongts to the track, on the pc
        /// </summary>
        public String ArworkOnPC
        {
            get { return path_to_artwork; }
            set { path_to_artwork = value; }
        }

        /// <summary>
        /// The MobileDevice-landing-point on the iPod for the Artwork-file
        /// </summary>
        public String ArworkOnAirlock
        {
            get 
            {
                // Rebuilt on every read as "<artwork folder>/<dbId>" from the device paths; _iPod
                // must be set.
                artwork_on_ipod = String.Format("{0}/{1}", _iPod.FileSystem.iPath.AirlockMediaArtwork, this.dbId);
                return artwork_on_ipod;
            }
        }

        /// <summary>
        /// The MobileDevice-landing-point on the iPod for the Track-file
        /// </summary>
        public String FilePathOnAirlock
        {
            get 
            {
                // Ringtones land in the ringtone folder and every other type in the media folder,
                // both named by dbId and rebuilt on each read.
                if (this.MediaType == SharePodLib.Parsers.iTunesDB.MediaType.Ringtone)
                    filepath_on_ipod = String.Format("{0}/{1}", _iPod.FileSystem.iPath.AirlockRingtone, this.dbId);
                else
                    filepath_on_ipod = String.Format("{0}/{1}", _iPod.FileSystem.iPath.AirlockMedia, this.dbId);

                return filepath_on_ipod;
            }
        }

        /// <summary>
        /// Width of the Video
        /// </summary>
        public Int32 Width
        {
            // Zero unless set by InitWithNewTrackData.
            get { return width; }
        }

        /// <summary>
        /// Height of the video
        /// </summary>
        public Int32 Height
        {
            get { return height; }
        }

        /// <summary>
        /// Is copied to the cdb?
        /// </summary>
        public bool InCDB
        {
            set { in_cdb = value; }
        }
        #endregion
    }
}
