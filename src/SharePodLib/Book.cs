/*
 * Book holds one e-book entry: its display and sort metadata, its publisher identifiers, the file
 * name it has on the device and the path of a cover extracted to the PC. BookManager fills Book
 * instances from device plists or from a local PDF or ePub, writes them back to plists, and copies
 * their fields onto Track objects.
 */
namespace SharePodLib
{
    public class Book
    {
        /// <summary>
        /// Selects which of the two device plists and folders the entry belongs to: BookManager
        /// reads, writes and locates purchased and non-purchased books separately.
        /// </summary>
        private bool _purchased;
        private string _name;
        private string _artist;
        private string _album;
        private string _genre;
        /// <summary>
        /// Kept as text; BookManager trims it and converts it with int.TryParse, so text that is
        /// not a plain number becomes year 0.
        /// </summary>
        private string _year;
        private string _sortName;
        private string _sortArtist;
        private string _sortAlbum;
        private string _persistentID;
        private bool _hasArtwork;
        private string _itemID;
        private string _packageHash;
        private string _publisherUniqueID;
        private string _uniqueID;
        /// <summary>
        /// Only a file name, such as "a.epub", with no folder; BookManager joins it to the
        /// purchases or books folder on the device.
        /// </summary>
        private string _path;
        /// <summary>
        /// A local extracted file, set when a png or jpg cover is found inside an ePub.
        /// </summary>
        private string _coverPath;

        /// <summary>
        /// Every string field starts empty rather than null, so the Trim, Contains and EndsWith
        /// calls that BookManager makes on Year and Path work even when a plist or ePub never
        /// supplies those fields.
        /// </summary>
        public Book()
        {
            _name = string.Empty;
            _artist = string.Empty;
            _album = string.Empty;
            _genre = string.Empty;
            _year = string.Empty;
            _sortName = string.Empty;
            _sortAlbum = string.Empty;
            _sortArtist = string.Empty;
            _persistentID = string.Empty;
            _itemID = string.Empty;
            _packageHash = string.Empty;
            _publisherUniqueID = string.Empty;
            _uniqueID = string.Empty;
            _path = string.Empty;
            _coverPath = string.Empty;
        }

        #region properties
        public bool Purchased
        {
            get { return _purchased; }
            set { _purchased = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }

        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }

        public string Genre
        {
            get { return _genre; }
            set { _genre = value; }
        }

        public string Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public string SortName
        {
            get { return _sortName; }
            set { _sortName = value; }
        }

        public string SortArtist
        {
            get { return _sortArtist; }
            set { _sortArtist = value; }
        }
        public string SortAlbum
        {
            get { return _sortAlbum; }
            set { _sortAlbum = value; }
        }

        public string PersistentID
        {
            get { return _persistentID; }
            set { _persistentID = value; }
        }

        /// <summary>
        /// Set from the plist's HasArtwork value, or set to true when a cover image is found in an
        /// extracted ePub; it is written back to the plist as a boolean.
        /// </summary>
        public bool HasArtwork
        {
            get { return _hasArtwork; }
            set { _hasArtwork = value; }
        }

        public string ItemID
        {
            get { return _itemID; }
            set { _itemID = value; }
        }

        public string PackageHash
        {
            get { return _packageHash; }
            set { _packageHash = value; }
        }

        public string PublisherUniqueID
        {
            get { return _publisherUniqueID; }
            set { _publisherUniqueID = value; }
        }

        public string UniqueID
        {
            get { return _uniqueID; }
            set { _uniqueID = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Empty unless a cover image was extracted, and then copied onto the track's artwork path.
        /// </summary>
        public string CoverPath
        {
            get { return _coverPath; }
            set { _coverPath = value; }
        }
        #endregion
    }
}
