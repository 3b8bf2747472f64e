/*
 * Keeps the device's e-book catalogue as a list of Book entries, with a matching list of Track
 * objects for the books it can use. LoadBookPlist downloads the regular and purchased plists into
 * temp files and parses their "tracks" arrays into Books. ImportEBook then keeps only the books
 * whose file exists on the device and builds a Track for each. Add takes metadata from a local
 * PDF's file name or from an ePub's extracted appledata.xml, and adds both a Book and its Track.
 * SaveEBookPlist writes each group back to its temp file and queues that file for upload.
 * LoadBookPlist clears both lists, so anything added earlier is lost unless it was saved first.
 */
using System;
using System.Collections.Generic;
using SharePodLib;
using SharePodLib.Parsers;
using System.Windows.Forms;
using quameVik;
using quameVik.Device;
using System.IO;
using quameVik.CoreFoundation;
using SharePodLib.Parsers.iTunesDB;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace SharePodLib
{
    public class BookManager 
    {
        #region - Member variables
        private IPod _iPod;
        private string _bookPlistPath;
        private string _eBookPurchasesPlistPath;
        private List<Book> _bookList;
        /// <summary>
        /// Set to true by Add and ImportEBook and never cleared in this class; callers reset it
        /// through IsDirty.
        /// </summary>
        private bool _dirty = false;
        private List<Track> _ebookTrackList = new List<Track>();

        #endregion

        #region constructor
        public BookManager(IPod ipod)
        {
            _iPod = ipod;
            _bookPlistPath = string.Empty;
            _eBookPurchasesPlistPath = string.Empty;
            _bookList = new List<Book>();
            _ebookTrackList = new List<Track>();

            // Each temp path is created once per manager, so every load and save reuses the same
            // two local files.
            _bookPlistPath = _iPod.CreateTempPath();
            _eBookPurchasesPlistPath = _iPod.CreateTempPath();
        }
        #endregion

        #region properties
        public bool IsDirty
        {
            get { return _dirty; }
            set { _dirty = value; }
        }
        #endregion

        /// <summary>
        /// Add an EBook (ePub or PDF)
        /// </summary>
        /// <param name="track">Track object holding information about the EBook and its file</param>
        public void Add(Track track)
        {
            // A missing local file returns quietly, and nothing is added.
            if (!File.Exists(track.FilePathOnPC))
                return;

            // Any exception from extraction or parsing is swallowed. The two list additions are
            // the last steps, so a failure leaves both lists unchanged, although the track may
            // already have some fields changed.
            try
            {
                Book book = null;
                // The extension is compared in lower case, and anything other than ".pdf" is
                // handled as an ePub.
                string ext = Path.GetExtension(track.FilePathOnPC).ToLower();

                // pdf
                if (ext == ".pdf")
                {
                    book = new Book();
                    // A PDF gets only a Name, taken from its file name; every other field,
                    // PersistentID included, stays empty.
                    book.Name = Path.GetFileNameWithoutExtension(track.FilePathOnPC);
                }
                else
                {
                    // Unzip ePub
                    string tempExtractDir = Folder.TempFolder + Guid.NewGuid().ToString() + ".epub";
                    // Only these entries are extracted. ReadPlist later looks for the two cover
                    // images, checking the png before the jpg.
                    string[] zipPath = new string[]{"OPS/appledata.xml", "images/cover.png", "OPS/images/cover.jpg"};
                    Utility.unzip(track.FilePathOnPC, tempExtractDir, zipPath, true, true);

                    // The file name without its extension is passed along as the fallback name.
                    book = ReadAppleData(tempExtractDir, Path.GetFileNameWithoutExtension(track.FilePathOnPC));
                }

                // Backslashes become slashes before the last segment is taken, e.g.
                // "Books\\a.epub" becomes "a.epub".
                book.Path = Path.GetFileName(track.FilePath.Replace('\\', '/'));

                track.Title = book.Name;
                track.Artist = book.Artist;
                track.Album = book.Album;
                track.Genre = book.Genre;
                track.ArworkOnPC =  book.CoverPath;

                int year = 0;

                // Trim lets " 2010 " parse to 2010, while "2010-05-01" fails and leaves year at 0.
                int.TryParse(book.Year.Trim(), out year);

                track.Year = year;
                _ebookTrackList.Add(track);

                _bookList.Add(book);
                _dirty = true;
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Missing books are collected and removed after the loop, because removing from _bookList
        /// while the foreach is enumerating it would throw.
        /// </summary>
        private void ImportEBook()
        {
            List<Book> removeBooks = new List<Book>();

            foreach (Book book in _bookList)
            {
                // Check if EBook exists on the device
                string path = (book.Purchased ? _iPod.FileSystem.iPath.BooksPurchasesFolder : _iPod.FileSystem.iPath.BooksFolder) + "/" + book.Path;
                if (_iPod.FileSystem.Exists(_iPod.MobileAfcHandle, path))
                {
                    Track track = new Track(_iPod);
                    track.FilePath = path;
                    track.Title = book.Name;
                    track.Artist = book.Artist;
                    track.Album = book.Album;
                    track.Genre = book.Genre;

                    int year = 0;
                    int.TryParse(book.Year.Trim(), out year);
                    track.Year = year;

                    // The media type comes from the extension, compared without case: ".epub"
                    // gives EBook, and anything else gives PDF.
                    if (track.FilePath.ToLower().EndsWith(".epub"))
                        track.MediaType = MediaType.EBook;
                    else
                        track.MediaType = MediaType.PDF;

                    _ebookTrackList.Add(track);
                }
                else
                    removeBooks.Add(book);
            }

            // Remove missing media entries from the list
            foreach (Book book in removeBooks)
            {
                _bookList.Remove(book);
            }
            // Marked dirty even when no entry was removed.
            _dirty = true;
        }

        /// <summary>
        /// Regular entries are parsed before purchased ones, so _bookList holds them in that order.
        /// </summary>
        public void LoadBookPlist()
        {
            _bookList.Clear();
            _ebookTrackList.Clear();

            DownloadAndParseBook(false, _iPod.FileSystem.iPath.BooksPlist, _bookPlistPath);
            DownloadAndParseBook(true, _iPod.FileSystem.iPath.BooksPurchasesPlist, _eBookPurchasesPlistPath);

            ImportEBook();
        }

        /// <summary>
        /// If the download fails, the method returns. A parse error is swallowed, and any books
        /// added before the failure stay in the list.
        /// </summary>
        private void DownloadAndParseBook(bool purchased, string path, string localPath)
        {
            try
            {
                if (!_iPod.FileSystem.DownFromPhone(_iPod.MobileAfcHandle, path, localPath))
                    return;

                // A plist whose root is not a dictionary yields null and is skipped.
                Dictionary<object, object> dictPlist = quameVik.Device.CoreFoundation.ManagedPropertyListFromXMLData(localPath) as Dictionary<object, object>;

                if (dictPlist != null && dictPlist.ContainsKey("tracks"))
                {
                    Array tracks = (Array)dictPlist["tracks"];

                    for (int i = 0; i < tracks.Length; i++)
                    {
                        Book book = new Book();
                        book.Purchased = purchased;

                        // Keys are matched in lower case, so "PersistentID" and "persistentid"
                        // both match. Unknown keys are ignored, and Year and SortAlbum are not
                        // read here, so ImportEBook gives these tracks year 0.
                        foreach (KeyValuePair<object, object> item in tracks.GetValue(i) as Dictionary<object, object>)
                        {
                            switch (item.Key.ToString().ToLower())
                            {
                                case "album": book.Album = item.Value.ToString(); break;
                                case "artist": book.Artist = item.Value.ToString(); break;
                                case "genre": book.Genre = item.Value.ToString(); break;
                                // The value is cast directly. A value that is not a bool throws
                                // InvalidCastException, which the outer catch handles, and that
                                // ends parsing of every remaining entry.
                                case "hasartwork": book.HasArtwork = (bool)item.Value; break;
                                case "itemid": book.ItemID = item.Value.ToString(); break;
                                case "name": book.Name = item.Value.ToString(); break;
                                case "packagehash": book.PackageHash = item.Value.ToString(); break;
                                case "path": book.Path = item.Value.ToString(); break;
                                case "persistentid": book.PersistentID = item.Value.ToString(); break;
                                case "publisheruniqueid": book.PublisherUniqueID = item.Value.ToString(); break;
                                case "sortartist": book.SortArtist = item.Value.ToString(); break;
                                case "sortname": book.SortName = item.Value.ToString(); break;
                                case "uniqueid": book.UniqueID = item.Value.ToString(); break;
                            }
                        }

                        // Non-purchased entries whose Path contains "Cloud Icons/" are dropped, so
                        // they are also left out of the plist that is saved later.
                        if (!book.Purchased && book.Path.Contains("Cloud Icons/"))
                            continue;

                        _bookList.Add(book);
                    }
                }
            }
            catch (Exception)
            { }
        }

        public void SaveEBookPlist()
        {
            CreateBookPlist(false, _iPod.FileSystem.iPath.BooksPlist, _bookPlistPath);
            CreateBookPlist(true, _iPod.FileSystem.iPath.BooksPurchasesPlist, _eBookPurchasesPlistPath);
        }

        /// <summary>
        /// Writes the entries whose Purchased flag matches. Every entry gets Name, Path,
        /// PersistentID and HasArtwork. ePub entries also get Album, Artist and Genre, and
        /// purchased ePubs add the four identifiers and two sort keys, so a PDF entry has only four
        /// keys.
        /// </summary>
        private void CreateBookPlist(bool purchased, string devicePath, string localPath)
        {
            List<object> entries = new List<object>();
            Dictionary<object, object> dictPlist;

            foreach (Book book in _bookList)
            {
                if (purchased != book.Purchased)
                    continue;

                Dictionary<object, object> dictEntry = new Dictionary<object, object>();
                dictEntry.Add("Name", book.Name);
                dictEntry.Add("Path", book.Path);
                dictEntry.Add("PersistentID", book.PersistentID);
                dictEntry.Add("HasArtwork", book.HasArtwork);

                if(book.Path.EndsWith(".epub", StringComparison.OrdinalIgnoreCase))
                {
                    dictEntry.Add("Album", book.Album);
                    dictEntry.Add("Artist", book.Artist);
                    dictEntry.Add("Genre", book.Genre);

                    if (purchased)
                    {
                        dictEntry.Add("ItemID", book.ItemID);
                        dictEntry.Add("PackageHash", book.PackageHash);
                        dictEntry.Add("PublisherUniqueID", book.PublisherUniqueID);
                        dictEntry.Add("SortArtist", book.SortArtist);
                        dictEntry.Add("SortName", book.SortName);
                        dictEntry.Add("UniqueID", book.UniqueID);
                    }
                }
                entries.Add(dictEntry);
            }
            dictPlist = new Dictionary<object, object>();
            // When no book matches, the plist is still written, with an empty "tracks" array.
            dictPlist.Add("tracks", entries);
            quameVik.Device.CoreFoundation.WritePlist(dictPlist, localPath);

            // Update Files to write
            if (File.Exists(_bookPlistPath))
                _iPod.DicUploadFiles[devicePath] = localPath;
        }

        /// <summary>
        /// If appledata.xml is missing, ReadPlist receives null and uses the file-name fallbacks.
        /// If it throws, the blank Book made here, with an empty Name, is returned.
        /// </summary>
        private Book ReadAppleData(string epubTempFolder, string fileName)
        {
            Book book = new Book();
            string appleDataPath = Path.Combine(epubTempFolder, "OPS/appledata.xml");

            try
            {
                Dictionary<object, object> dictPlist = null;

                if(File.Exists(appleDataPath))
                    dictPlist = quameVik.Device.CoreFoundation.ManagedPropertyListFromXMLData(appleDataPath) as Dictionary<object, object>;
 
                book = ReadPlist(dictPlist, epubTempFolder, fileName);
            }
            catch(Exception)
            { }
            return book;
        }

        private Book ReadPlist(Dictionary<object, object> dictPlist, string epubTempFolder, string fileName)
        {
            Book book = new Book();

            // Takes the first 16 characters of the upper-case GUID, including the hyphens at
            // positions 8 and 13, e.g. "3F2504E0-4F89-11".
            book.PersistentID = Guid.NewGuid().ToString().ToUpper().Substring(0, 16);

            // Without metadata, one new GUID fills all three identifiers and the file name fills
            // every text field. The cover check below is skipped, so HasArtwork stays false.
            if (dictPlist == null)
            {
                string hash = Guid.NewGuid().ToString();
                book.PackageHash = hash;
                book.PublisherUniqueID = hash;
                book.UniqueID = hash;
                book.Album = fileName;
                book.Artist = fileName;
                book.Genre = fileName;
                book.Name = fileName;
                book.SortArtist = fileName;
                book.SortName = fileName;
            }
            else
            {   
                foreach (KeyValuePair<object, object> item in dictPlist)
                {
                    switch (item.Key.ToString().ToLower())
                    {
                        case "title": book.Name = item.Value.ToString(); break;
                        case "creator": book.Artist = item.Value.ToString(); break;
                        case "album": book.Album = item.Value.ToString(); break;
                        case "genre": book.Genre = item.Value.ToString(); break;
                        case "date": book.Year = item.Value.ToString(); break;
                        case "sortname": book.SortName = item.Value.ToString(); break;
                        case "sortcreator": book.SortArtist = item.Value.ToString(); break;
                        case "sortalbum": book.SortAlbum = item.Value.ToString(); break;
                        // The value must be a nested dictionary. Otherwise foreach over null
                        // throws, and ReadAppleData returns a blank Book.
                        case "ibooks:specialization": //Special Tag for Publisher ID's
                            foreach (KeyValuePair<object, object> itemChild in item.Value as Dictionary<object, object>)
                            {
                                switch (itemChild.Key.ToString().ToLower())
                                {
                                    case "package-hash": book.PackageHash = itemChild.Value.ToString(); break;
                                    case "publisher-unique-id": book.PublisherUniqueID = itemChild.Value.ToString(); break;
                                    case "unique-id": book.UniqueID = itemChild.Value.ToString(); break;
                                }
                            }
                            break;
                    }
                }

                // fileName already has no extension, so a name with a dot loses more, e.g.
                // "My.Book" becomes "My".
                if (string.IsNullOrEmpty(book.Name))
                    book.Name = Path.GetFileNameWithoutExtension(fileName);

                //Cover
                string coverPath1 = Path.Combine(epubTempFolder, "images/cover.png");
                string coverPath2 = Path.Combine(epubTempFolder, "OPS/images/cover.jpg");

                // The png is checked first, so an ePub that contains both images uses the png.
                if (File.Exists(coverPath1))
                {
                    book.CoverPath = coverPath1;
                    book.HasArtwork = true;
                }
                else if (File.Exists(coverPath2))
                {
                    book.CoverPath = coverPath2;
                    book.HasArtwork = true;
                }
            }
            return book;
        }
    }
}
