/*
 * Loads iTunes library data from the SQLite databases on the device into the in-memory iPod model.
 * The library and locations databases are copied to temp paths and opened, and then Reload runs
 * its steps in a fixed order: the optional sync metadata, then the file-type descriptions, the
 * tracks, their locations, and last the playlists. Tracks created in this run are kept in
 * _trackDic, and file-type descriptions in _fileDic, so that ParseLocations can fill in size, date
 * and path. ParsePlaylists finds its tracks through _iPod.Tracks, so ParseTracks must run before
 * it. Dispose clears both dictionaries and closes the connections at the end of each Reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.Data.SQLite;
using System.Data.SQLite3;
using quameVik.CoreFoundation;
using SharePodLib;
using SharePodLib.Parsers;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib.Parsers.Artwork;
using SharePodLib.DataTypes;

namespace SharePodLib.Parsers.iTunesCDB
{
    public class SqliteMedia
    {
        /// <summary>
        /// Device whose file system supplies the database files and whose Tracks, Playlists and
        /// ITunesDB receive the parsed data.
        /// </summary>
        private IPod _iPod;
       
        /// <summary>
        /// Opened on the temp copy of iTunesLibrary and queried by ParseFileTable, ParseTracks,
        /// ParsePlaylists and ParseSync.
        /// </summary>
        protected SQLiteConnection _libraryConnection;
        /// <summary>
        /// Opened on the temp copy of iTunesLibraryLocations and read only by ParseLocations.
        /// </summary>
        protected SQLiteConnection _locationsConnection;
        protected SQLiteConnection _dynamicConnection;

        /// <summary>
        /// Maps item_pid to each Track created by ParseTracks in the current run. Tracks that were
        /// already on the device are not entered here, so ParseLocations leaves them unchanged.
        /// </summary>
        private Dictionary<long, Track> _trackDic = new Dictionary<long, Track>();
        /// <summary>
        /// Maps the s_pk of file_type_m to its description, for lookup by kind_id in
        /// ParseLocations.
        /// </summary>
        private Dictionary<long, string> _fileDic = new Dictionary<long, string>();

        /// <summary>
        /// Only stores the device; no file is read until Reload runs.
        /// </summary>
        internal SqliteMedia(IPod iPod )
        {
            _iPod = iPod;
        }

        /// <summary>
        /// download the library sqlite file to a temp path
        /// </summary>
        /// <returns></returns>
        private bool DownloadSqliteFiles()
        {
            bool r = false;
            try
            {
                // Each call gets a new temp path. The connection is assigned only when the copy
                // succeeds. Any exception is swallowed and false is returned, and
                // _libraryConnection keeps its previous value.
                string tmppath = _iPod.CreateTempPath();
                string source = string.Format("{0}/iTunesLibrary", _iPod.FileSystem.iPath.iTunesControlFolder);
                if (ArtworkHelper.DownloadFile(_iPod, source, tmppath))
                {
                    _libraryConnection = SQLiteClass3.CreateConnectionFromFile(tmppath);
                    r = true;
                }
            }
            catch
            {            
            }
            return r;
        }

        private bool DownloadSqliteLocationFile()
        {
            bool r = false;
            try
            {
                // Same pattern as DownloadSqliteFiles, but for the locations database: the
                // connection is set only after a successful copy, and exceptions give false.
                string tmppath = _iPod.CreateTempPath();
                string source = string.Format("{0}/iTunesLibraryLocations", _iPod.FileSystem.iPath.iTunesControlFolder);
                if (ArtworkHelper.DownloadFile(_iPod, source, tmppath))
                {
                    _locationsConnection = SQLiteClass3.CreateConnectionFromFile(tmppath);
                    r = true;
                }
            }
            catch
            {
            }
            return r;
        }

        /// <summary>
        /// parse the type description
        /// </summary>
        private void ParseFileTable()
        {
            // Must run before ParseLocations, which resolves kind_id through _fileDic.
            string sqlFileType = "SELECT * from file_type_m";

            DataTable dt = SQLiteClass3.ExecuteSQL(sqlFileType, this._libraryConnection);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    long pk = Common.GetValue<long>(row["s_pk"], 0);
                    string descr = Common.GetValue<string>(row["description"], string.Empty);
                    // The indexer assignment means that a repeated s_pk overwrites the earlier
                    // description instead of throwing.
                    _fileDic[pk] = descr;
                }
            }
        }

        /// <summary>
        /// parse playlist information
        /// </summary>
        private void ParsePlaylists()
        {
            try
            {
                // The LEFT OUTER JOIN gives one row per playlist item. An empty playlist still
                // gives one row with a null item_pid, so it is created with no tracks.
                string sqlPlaylists = 
                    "SELECT s.s_pk, s.name, s.master_flag, s.special_playlist_kind, f.item_pid FROM container s "+
                    "LEFT OUTER JOIN container_item_item f ON s.s_pk = f.s_pk ";

                List<Playlist> playLists = new List<Playlist>();

              
                DataTable dt = SQLiteClass3.ExecuteSQL(sqlPlaylists, _libraryConnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    Playlist pl = null;
                    // 0 stands for "no playlist yet". Rows are grouped by comparing against it.
                    long playlinstID = 0;

                    foreach (DataRow row in dt.Rows)
                    {
                        //playlist
                        long pk = Common.GetValue<long>(row["s_pk"], 0);

                        // A new playlist starts whenever s_pk differs from the previous row, so
                        // the rows of one playlist must arrive together. Rows with s_pk 0 are
                        // added to the playlist before them, if any.
                        if (pk != 0 && playlinstID != pk)
                        {
                            playlinstID = pk;

                            pl = new Playlist(_iPod);
                            pl.Name = Common.GetValue<string>(row["name"], string.Empty);
                            pl.Id = pk;
                            pl.IsPodcastPlaylist = false;
                            pl.IsMaster = false;
                            // special_playlist_kind is cast directly to DistinguishedKind, and
                            // falls back to 0 when the column is empty.
                            pl.Kind = (DistinguishedKind)Common.GetValue<int>(row["special_playlist_kind"], 0);
                    
                            playLists.Add(pl);
                        }

                        //playlist item
                        long trackid = Common.GetValue<long>(row["item_pid"], 0);
                        // Items are looked up in _iPod.Tracks and skipped when not found, so
                        // ParseTracks must already have added the new tracks.
                        Track trk = _iPod.Tracks.FindByDBId(trackid);
                        if (trk != null && pl != null)
                        {
                            pl.AddTrack(trk);
                        }
                    }
                }

                //remove existing playlists that are present in the sqlite file
                if (playLists != null && playLists.Count > 0)
                {
                    // Device playlists whose Id matches a parsed one are collected first and
                    // removed in a separate loop, so _iPod.Playlists is not changed while it is
                    // being enumerated.
                    List<Playlist> deleteLists = new List<Playlist>();

                    foreach (Playlist pl in _iPod.Playlists)
                    {
                        bool hasfound = false;
                        foreach (Playlist findpl in playLists)
                        {
                            if (findpl.Id == pl.Id)
                            {
                                hasfound = true;
                                break;
                            }
                        }
                        if (hasfound)
                        {
                            deleteLists.Add(pl);
                        }
                    }

                    foreach (Playlist del in deleteLists)
                    {
                        _iPod.Playlists.Remove(del, false, false, true);
                    }


                    //add new playlists
                    foreach(Playlist addpl in playLists)
                    {
                        // The parsed playlists replace the removed ones; OperationType.None passes
                        // no pending operation with them.
                        _iPod.Playlists.Add(addpl, OperationType.None);

                    }

                }

              

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so Reload still continues and reports
                // success.
                Common.Log("parse playlists sqlite failed:" + ex.Message);
            }
        }

        /// <summary>
        /// parse track stuff
        /// </summary>
        private void ParseTracks()
        {
          
            // Because every join is an INNER JOIN, an item is loaded only if it has rows in all
            // eight tables. An item with two genre_map rows comes back twice; the second row is
            // skipped by the FindByDBId check, because the first row already added the track.
            string sqlMedia = "SELECT * FROM item_stats t INNER JOIN item_extra u ON t.item_pid = u.item_pid "+
                                 "INNER JOIN item im ON t.item_pid = im.item_pid " +
                                 "INNER JOIN item_artist ia ON t.item_artist_pid = ia.item_artist_pid " +
                                 "INNER JOIN album al ON t.album_pid = al.album_pid " +
                                 "INNER JOIN genre_map gm ON t.item_pid = gm.item_pid " +
                                 "INNER JOIN genre gg ON gm.genre_id = gg.genre_id " +
                                 "INNER JOIN series s ON s.series_pid = t.series_pid";
          

            //get media items
            DataTable dt = SQLiteClass3.ExecuteSQL(sqlMedia, _libraryConnection);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    //get the track or create one
                    long itempid = Common.GetValue<long>(row["item_pid"], 0);

                    // Existing tracks are left untouched. They are also kept out of _trackDic, so
                    // their location fields are not refreshed.
                    Track trk = _iPod.Tracks.FindByDBId(itempid);
                    if(trk != null)
                    {
                        //already present
                        continue;
                    }

                    trk = new Track();
                    trk.InitWithoutNewTrackData(_iPod);
                    
                    //istunes version specific to ensure the type is a podcast
                    MediaType mt = (MediaType)Common.GetValue<int>(row["media_type"],-1);
                    if(mt == MediaType.Podcast || mt == MediaType.VideoPodcast)
                    {
                        trk.PodcastFlag = true;
                    }
                 
                    //media type
                    trk.MediaType = mt;

                    //pid
                    trk.DBId = itempid;
  
                    //date modified
                    trk.DateLastModified = new IPodDateTime(Common.GetValue<uint>(row["date_modified"], 0));

                    //year
                    trk.Year = Common.GetValue<int>(row["year"],0);

                    //track length
                    trk.Length = new IPodTrackLength(Common.GetValue<int>(row["total_time_ms"], 0));

                    //title
                    trk.Title = Common.GetValue<string>(row["title"], string.Empty);

                    //genre
                    trk.Genre = Common.GetValue<string>(row["genre"], string.Empty);

                    //artist
                    trk.Artist = Common.GetValue<string>(row["artist"], string.Empty);

                    //album
                    trk.Album = Common.GetValue<string>(row["album"], string.Empty);

                    //album artist
                    trk.AlbumArtist = Common.GetValue<string>(row["album_artist"], string.Empty);

                    //comment
                    trk.Comment = Common.GetValue<string>(row["comment"], string.Empty);

                    //description
                    trk.DescriptionText = Common.GetValue<string>(row["description_long"], string.Empty);

                    //composer
                    trk.Composer = Common.GetValue<string>(row["composer"], string.Empty);
                    
                    //album id link, artwork
                    trk.ArtworkIdLink = Common.GetValue<uint>(row["artwork_pid"], 0);

                    //bitrate
                    trk.Bitrate = Common.GetValue<int>(row["bitrate"], 0);
 
                    //sample rate
                    trk.SampleRate = Common.GetValue<int>(row["sample_rate"], 0);

                    //trackcount
                    trk.TrackCount = Common.GetValue<int>(row["track_count"], 0);

                    //track number
                    trk.TrackNumber = Common.GetValue<int>(row["track_number"], 0);

                    //disc count
                    trk.DiscCount = Common.GetValue<int>(row["disc_count"], 0);

                    //disc number
                    trk.DiscNumber = Common.GetValue<int>(row["disc_number"], 0);

                    //BPM
                    trk.BPM = Common.GetValue<short>(row["bpm"], 0);

                    // Recorded so that ParseLocations can attach the date added, size, type and
                    // path from the second database.
                    _trackDic[itempid] = trk;

                    // Added with OperationType.None, the same as the playlists added in
                    // ParsePlaylists.
                    _iPod.Tracks.Add(trk,OperationType.None);

                }
            }


        }

        /// <summary>
        /// get locations and dates
        /// </summary>
        private void ParseLocations()
        {
            // Read from the locations connection, not the library connection.
            string lcsql = "SELECT item_pid,extension,kind_id,date_added,file_size,location FROM location";

            DataTable dt2 = SQLiteClass3.ExecuteSQL(lcsql, _locationsConnection);
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                foreach (DataRow row2 in dt2.Rows)
                {
                    long itempid = Common.GetValue<long>(row2["item_pid"], 0);
                    // Skips rows for items that ParseTracks did not create in this run, including
                    // tracks that were already on the device.
                    if (!_trackDic.ContainsKey(itempid))
                    {
                        continue;
                    }
                    Track trk=  _trackDic[itempid];
                    //add
                    trk.DateAdded = new IPodDateTime(Common.GetValue<uint>(row2["date_added"], 0));

                    //filesize
                    trk.FileSize = new IPodTrackSize(Common.GetValue<uint>(row2["file_size"], 0));

                    //filetype
                    long fileid = Common.GetValue<long>(row2["kind_id"], 0);
                    // A kind_id that ParseFileTable did not load leaves the description unset, so
                    // that table must be parsed first.
                    string fileDescr;
                    if (_fileDic.TryGetValue(fileid, out fileDescr))
                    {
                        trk.FileTypeDescription = fileDescr;
                    }

                    //file path
                    string ext = Common.GetValue<string>(row2["extension"], string.Empty);
                    string path = Common.GetValue<string>(row2["location"], string.Empty);
                    // Leading slashes are stripped from both parts before they are joined. For
                    // example, location "/a/b" and extension "/c" give "a/b/c", and two empty
                    // values give "/".
                    trk.FilePath = string.Format("{0}/{1}", path.TrimStart('/'), ext.TrimStart('/'));

                }
            }
         
        }

        /// <summary>
        /// get sync related data
        /// </summary>
        private void ParseSync()
        {
            try
            {
                string lcsql = "SELECT * FROM _iTunes_Library";

                DataTable dt2 =SQLiteClass3.ExecuteSQL(lcsql, _libraryConnection);
                // The values are applied only when _iTunes_Library has exactly one row; with zero
                // or several rows nothing is set.
                if (dt2 != null && dt2.Rows.Count == 1)
                {
                    DataRow row2 = dt2.Rows[0];

                    // The library pid, operation id and version numbers are copied into the
                    // ITunesDB.
                    _iPod.ITunesDB.SetLibraryPid(Common.GetValue<long>(row2["pid"], 0));
                    
                    _iPod.ITunesDB.SetOperationId( Common.GetValue<long>(row2["operation_id"], 0));

                    _iPod.ITunesDB.SetMajorVersion(Common.GetValue<short>(row2["major_ver"], 0));
                    _iPod.ITunesDB.SetMinorVersion(Common.GetValue<short>(row2["minor_ver"], 0));
                }
            }
            catch (Exception ex)
            {
                Common.Log("parse playlists sqlite failed:" + ex.Message);
            }
          
        }


        /// <summary>
        /// Reload
        /// reads tracks, locations and playlists from the sqlite files
        /// </summary>
        public bool Reload(bool blnUpdate)
        {
            // Reload returns true only if every step finished without an unhandled exception.
            bool r = false;
            try
            {

                // Both databases are fetched before any parsing, because ParseLocations needs the
                // locations connection.
                DownloadSqliteFiles();
                DownloadSqliteLocationFile();
                // ParseSync runs only when blnUpdate is true. In that case the sync fields come
                // before anything else.
                if (blnUpdate)
                {
                    ParseSync();
                }

                // The order matters: file types and tracks must both be loaded before
                // ParseLocations, and tracks before ParsePlaylists.
                ParseFileTable();

                ParseTracks();

                ParseLocations();

                ParsePlaylists();
                
            
                // ParseFileTable, ParseTracks and ParseLocations have no handler of their own. An
                // exception there reaches the catch below, which skips the remaining steps, runs
                // Dispose and returns false.
                Dispose();
                // Reached only after Dispose, so the dictionaries are already empty when true is
                // returned.
                r = true;
            }
            catch
            {
                // Dispose also runs on failure, so a later Reload starts with empty dictionaries.
                Dispose();
            }
            return r;
        }


        /// <summary>
        /// Clears both lookup dictionaries and closes any open connection, swallowing errors.
        /// Tracks and playlists already handed to _iPod stay in place.
        /// </summary>
        private void Dispose()
        {
          
            try
            {
                _trackDic.Clear();
                _fileDic.Clear();
                if (_libraryConnection != null && _libraryConnection.State == ConnectionState.Open)
                    _libraryConnection.Close();

                if (_locationsConnection != null && _locationsConnection.State == ConnectionState.Open)
                    _locationsConnection.Close();

                if (_dynamicConnection != null && _dynamicConnection.State == ConnectionState.Open)
                    _dynamicConnection.Close();
            }
            catch
            {
            }
        }

        
    
    }
}
