/*
 * Reads the version 8 SQLite library: artwork records into _dictInfos and track rows into the
 * iPod's track collection. Get_Tracks picks one of two query variants by the device file system's
 * version number; both variants share the same per-row logic. While reading tracks they record
 * each item row id's sync id in mDictItemPID_SyncID, which later playlist loading uses to map
 * items to tracks. A track already known to the iPod is reused rather than rebuilt, but its path
 * gap and media type are still filled from the row.
 */
using System;
using System.Data;
using quameVik.CoreFoundation;
using SharePodLib.Parsers.iTunesDB;
using System.Collections.Generic;
using System.Data.SQLite3;
using SharePodLib.DataTypes;
using SharePodLib.Parsers.Artwork;
using Track = SharePodLib.Parsers.iTunesDB.Track;

namespace SharePodLib.Parsers.iTunesCDB
{
    public class SqliteMediaLibrary_8x : SqliteMediaLibrary_7x
    {
        public SqliteMediaLibrary_8x(IPod iPod)
            : base(iPod)
        {
            _iPod = iPod;
        }

        /// <summary>
        /// Builds one single-entry ArtworkInfo list per artwork_properties row, keyed by its
        /// artwork id; errors are logged, and entries stored before the failure remain.
        /// </summary>
        protected override void LoadInfo()
        {
            #region LoadInfo

            try
            {
                string sql = "select *  from artwork_properties";
                DataTable artworks = SQLiteClass3.ExecuteSQL(sql, _libraryConnection);

                if (artworks != null && artworks.Rows.Count > 0)
                {
                    foreach (DataRow theRow in artworks.Rows)
                    {
                        string rowid = theRow["artwork_id"].ToString();
                        string sFilePath = theRow["file_path"].ToString();

                        long rid = 0;
                        // TryParse leaves rid at 0 when artwork_id is not a number, so every
                        // unparseable row lands on key 0.
                        long.TryParse(rowid, out rid);

                        // For example, artwork_id "17" and file_path "F01/a.jpg" give CacheID 17
                        // and ImagePath "/Apple_iPod/iTunes/Artwork/Originals/F01/a.jpg".
                        var info = new ArtworkInfo
                        {
                            CacheID = rid,
                            ImagePath = string.Format("/Apple_iPod/iTunes/Artwork/Originals/{0}", sFilePath),
                            FormatID = FormatID.OriginImage
                        };

                        var infos = new List<ArtworkInfo>
                        {
                            info
                        };

                        // The indexer overwrites, so a later row with the same id replaces the
                        // earlier list instead of adding to it.
                        _dictInfos[info.CacheID] = infos;
                    }
                }


            }
            catch (Exception e)
            {
                Common.Log("SQLite file is corrupted:" + e.Message);
            }

            #endregion
        }

        protected override bool Get_Tracks()
        {
            // For example, a version number of 839 uses Get_Tracks_8X and 840 or higher uses
            // Get_Tracks_84.
            return _iPod.FileSystem.VersionNumber >= 840 ? Get_Tracks_84() : Get_Tracks_8X();
        }

        /// <summary>
        /// Reads tracks from item_store, reusing tracks already in _iPod.Tracks and adding the
        /// rest; it returns true when the query returns any rows, and has no try/catch, so a query
        /// or conversion exception reaches the caller.
        /// </summary>
        protected bool Get_Tracks_8X()
        {
            bool ret = false;

            // Every join is a left outer join, so an item lacking a location, artist, album, stats
            // or lyrics row still appears, with nulls that the GetValue defaults below turn into 0
            // or empty strings.
            string sql = "select item.rowid,item.media_type,lyrics,due_date,composer_sort,"
                        + "album_sort,album_artist_sort,sort_artist,sort_name,"
                        + "clean_all_metadata(trim(title)) as title,clean_all_metadata(trim(artwork_cache_id)) as artwork_cache_id,item_stats.sync_id,"
                        + "item.disc_count,item.disc_number,comment,description_long,"
                        + "item.date_modified,item.relative_volume,sample_rate,"
                        + "year,item.rating,copyright,"
                        + "bitrate,file_size,item.remember_bookmark,date_added,track_number,track_count,"
                        + "clean_all_metadata(trim(artist)) as artist,clean_all_metadata(trim(album)) as album,clean_all_metadata(trim(album_artist)) as album_artist,clean_all_metadata(trim(composer)) as composer,clean_all_metadata(trim(genre)) as genre,clean_all_metadata(trim(base_location.path)) as folder_path, "
                        + "clean_all_metadata(trim(location.path)) as file_path, "
                        + "item.bpm "
                        + "from item_store as item "
                        + "left outer join location on item.item_pid=location.item_pid "
                        + "left outer join base_location on base_location.base_location_id=location.base_location_id "
                        + "left outer join item_artist as artist on artist.item_artist_pid=item.item_artist_pid "
                        + "left outer join item_stats on item_stats.item_pid=item.item_pid "
                        + "left outer join album on album.album_pid=item.album_pid "
                        + "left outer join artwork on artwork.entity_pid=item.item_pid "
                        + "left outer join album_artist on album_artist.album_artist_pid=item.album_artist_pid "
                        + "left outer join genre on genre.genre_id=item.genre_id "
                        + "left outer join lyrics on lyrics.item_pid=item.item_pid";

            DataTable tracks = SQLiteClass3.ExecuteSQL(sql, _libraryConnection);

            // A null or empty result returns false without touching the track collection.
            if (tracks != null && tracks.Rows.Count > 0)
            {
                ret = true;

                foreach (DataRow theRow in tracks.Rows)
                {
                    long rowId = quameVik.CoreFoundation.Common.GetValue<long>(theRow["rowid"]);
                    long syncID = quameVik.CoreFoundation.Common.GetValue<long>(theRow["sync_id"]);
                    string FilePath = quameVik.CoreFoundation.Common.GetValue<string>(theRow["file_path"], string.Empty);
                    string folderPath = quameVik.CoreFoundation.Common.GetValue<string>(theRow["folder_path"], string.Empty);
                    int mediaType = quameVik.CoreFoundation.Common.GetValue<int>(theRow["media_type"], -1);

                    Track T = null;

                    // The map is keyed by the original row id before any replacement below, so
                    // playlist items can be translated from row id to sync id later.
                    mDictItemPID_SyncID[rowId] = syncID;

                    // With sync_id 0 or null the row id itself is the lookup key; for example row
                    // 12 with sync_id 9000 is looked up, and if new, created, under 9000.
                    if (syncID != 0)
                    {
                        //find the track record with rowid.
                        rowId = syncID;
                    }

                    T = _iPod.Tracks.FindByDBId(rowId);

                    if (T != null)
                    {
                        // rowId already holds the sync id when that was nonzero, so DBId2 receives
                        // the same id that found the track.
                        T.DBId2 = rowId;
                        //already in database
                    }
                    else
                    {
                        //add
                        T = new Track(_iPod);
                        // New tracks are marked InCDB false and given DBId equal to the lookup id,
                        // so a later row with the same id can find them.
                        T.InCDB = false;
                        // Leading slashes are stripped from both parts before joining with one
                        // slash; for example "/F00" and "/ABCD.mp3" become "F00/ABCD.mp3".
                        T.FilePath = string.Format("{0}/{1}",
                            folderPath.TrimStart(new char[] { '/' }),
                            FilePath.TrimStart(new char[] { '/' }));
                        T.DBId = rowId;

                        T.DiscNumber = quameVik.CoreFoundation.Common.GetValue<int>(theRow["disc_number"], 0);
                        T.TrackNumber = quameVik.CoreFoundation.Common.GetValue<int>(theRow["track_number"], 0);
                        T.Title = quameVik.CoreFoundation.Common.GetValue<string>(theRow["title"], string.Empty);

                        T.DiscCount = quameVik.CoreFoundation.Common.GetValue<int>(theRow["disc_count"], 0);
                        T.TrackCount = quameVik.CoreFoundation.Common.GetValue<int>(theRow["track_count"], 0);

                        string cid = quameVik.CoreFoundation.Common.GetValue<string>(theRow["artwork_cache_id"], string.Empty);
                        // The value from GetDigit is cast through long to uint, which in the
                        // default unchecked context keeps only its low 32 bits.
                        T.ArtworkIdLink = (uint)(long)quameVik.CoreFoundation.Common.GetDigit(cid);
                        T.DateAdded = new IPodDateTime(quameVik.CoreFoundation.Common.GetValue<uint>(theRow["date_added"], 0));
                        T.FileSize = new IPodTrackSize(quameVik.CoreFoundation.Common.GetValue<uint>(theRow["file_size"], 0));

                        T.DateLastModified = new IPodDateTime(quameVik.CoreFoundation.Common.GetValue<uint>(theRow["date_modified"], 0));
                        T.Year = quameVik.CoreFoundation.Common.GetValue<int>(theRow["year"], 0);
                        T.Length = new IPodTrackLength(quameVik.CoreFoundation.Common.GetValue<int>(theRow["due_date"], 0));

                        T.BPM = quameVik.CoreFoundation.Common.GetValue<short>(theRow["bpm"], 0);
                        T.DescriptionText = quameVik.CoreFoundation.Common.GetValue<string>(theRow["description_long"], string.Empty);
                        T.Comment = quameVik.CoreFoundation.Common.GetValue<string>(theRow["comment"], string.Empty);
                        T.SampleRate = quameVik.CoreFoundation.Common.GetValue<int>(theRow["sample_rate"],  0);
                        T.Bitrate = quameVik.CoreFoundation.Common.GetValue<int>(theRow["bitrate"], 0);

                        T.Artist = quameVik.CoreFoundation.Common.GetValue<string>(theRow["artist"], string.Empty);
                        T.Album = quameVik.CoreFoundation.Common.GetValue<string>(theRow["album"],string.Empty);
                        T.AlbumArtist = quameVik.CoreFoundation.Common.GetValue<string>(theRow["album_artist"], string.Empty);
                        T.Composer = quameVik.CoreFoundation.Common.GetValue<string>(theRow["composer"], string.Empty);
                        T.Genre = quameVik.CoreFoundation.Common.GetValue<string>(theRow["genre"], string.Empty);

                        string theLyrics = quameVik.CoreFoundation.Common.GetValue<string>(theRow["lyrics"], string.Empty);
                        T.HasLyrics = string.IsNullOrEmpty(theLyrics) ? false : true;

                        // When both path columns are empty the new track is never added and the
                        // rest of the loop, including media type, is skipped for it; the map entry
                        // above is still recorded.
                        if (string.IsNullOrEmpty(FilePath + folderPath))
                            continue;

                        _iPod.Tracks.Add(T, OperationType.None);
                    }
                    // New tracks always have at least "/" here, so this only fills an empty path
                    // on a track that was already in the collection.
                    if (string.IsNullOrEmpty(T.FilePath))
                    {
                        T.FilePath = string.Format("{0}/{1}",
                            folderPath.TrimStart(new char[] { '/' }),
                            FilePath.TrimStart(new char[] { '/' }));
                    }
                    // Cases match exact values, not bits, so for example 0x408 maps to MusicVideo
                    // rather than falling into the 0x08 case; the media type is set on existing
                    // tracks too, overwriting their previous value.
                    switch (mediaType)
                    {
                        case 0x02:
                            T.MediaType = MediaType.AudioBook;
                            break;
                        case 0x04:
                            T.MediaType = MediaType.Podcast;
                            break;
                        case 0x08:
                            // The extension test ignores case, so "book.M4B" with type 0x08
                            // becomes AudioBook.
                            if (!FilePath.EndsWith(".m4b", StringComparison.OrdinalIgnoreCase))
                            {
                                T.MediaType = MediaType.Audio;
                            }
                            else
                            {
                                T.MediaType = MediaType.AudioBook;
                            }

                            break;
                        case 0x100:
                            T.MediaType = MediaType.VideoPodcast;
                            break;
                        case 0x200:
                            T.MediaType = MediaType.TVShow;
                            break;
                        case 0x408:
                            T.MediaType = MediaType.MusicVideo;
                            break;
                        case 0x800:
                            T.MediaType = MediaType.Video;
                            break;
                        case 0x20:
                        case 0x1000:
                        case 0x1100:
                        case 0x1800:
                            T.MediaType = MediaType.iTunesU;
                            break;
                        case 0x2000:
                            T.MediaType = MediaType.Video;
                            break;
                        // Unlisted codes are cast straight to MediaType, including -1 when
                        // media_type is null.
                        default:
                            T.MediaType = (MediaType)mediaType;
                            break;
                    }
                    // PodcastFlag is only ever set to true here, never cleared, so an existing
                    // track keeps a true flag even if its type is no longer a podcast.
                    if(T.MediaType == MediaType.Podcast || T.MediaType == MediaType.VideoPodcast)
                    {
                        T.PodcastFlag = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same flow as Get_Tracks_8X, used for file system version 840 and above; the query reads
        /// from item and joins item_extra instead of item_store and artwork, and existing tracks do
        /// not get DBId2 set.
        /// </summary>
        protected bool Get_Tracks_84()
        {
            bool ret = false;

            // The selected columns and their aliases match the other variant exactly, so the
            // per-row code below reads the same names.
            string sql = "select item.rowid,item.media_type,lyrics,due_date,composer_sort,"
                        + "album_sort,album_artist_sort,sort_artist,sort_name,"
                        + "clean_all_metadata(trim(title)) as title,clean_all_metadata(trim(artwork_cache_id)) as artwork_cache_id,item_stats.sync_id,"
                        + "item.disc_count,item.disc_number,comment,description_long,"
                        + "item.date_modified,item.relative_volume,sample_rate,"
                        + "year,item.rating,copyright,"
                        + "bitrate,file_size,item.remember_bookmark,date_added,track_number,track_count,"
                        + "clean_all_metadata(trim(artist)) as artist,clean_all_metadata(trim(album)) as album,clean_all_metadata(trim(album_artist)) as album_artist,clean_all_metadata(trim(composer)) as composer,clean_all_metadata(trim(genre)) as genre,clean_all_metadata(trim(base_location.path)) as folder_path, "
                        + "clean_all_metadata(trim(location.path)) as file_path, "
                        + "item.bpm "
                        + "from item "
                        + "left outer join location on item.item_pid=location.item_pid "
                        + "left outer join base_location on base_location.base_location_id=location.base_location_id "
                        + "left outer join item_artist as artist on artist.item_artist_pid=item.item_artist_pid "
                        + "left outer join item_stats on item_stats.item_pid=item.item_pid "
                        + "left outer join album on album.album_pid=item.album_pid "
                        + "left outer join item_extra on item_extra.item_pid=item.item_pid "
                        + "left outer join album_artist on album_artist.album_artist_pid=item.album_artist_pid "
                        + "left outer join genre on genre.genre_id=item.genre_id "
                        + "left outer join lyrics on lyrics.item_pid=item.item_pid";

            DataTable tracks = SQLiteClass3.ExecuteSQL(sql, _libraryConnection);

            if (tracks != null && tracks.Rows.Count > 0)
            {
                ret = true;

                foreach (DataRow theRow in tracks.Rows)
                {
                    long rowId = quameVik.CoreFoundation.Common.GetValue<long>(theRow["rowid"]);
                    long syncID = quameVik.CoreFoundation.Common.GetValue<long>(theRow["sync_id"]);
                    string FilePath = quameVik.CoreFoundation.Common.GetValue<string>(theRow["file_path"], string.Empty);
                    string folderPath = quameVik.CoreFoundation.Common.GetValue<string>(theRow["folder_path"], string.Empty);
                    int mediaType = quameVik.CoreFoundation.Common.GetValue<int>(theRow["media_type"], -1);

                    Track T = null;

                    // Recorded before the sync id replacement, as in the other variant, so
                    // playlist loading can map row ids to sync ids.
                    mDictItemPID_SyncID[rowId] = syncID;

                    if (syncID != 0)
                    {
                        //find the track record with rowid.
                        rowId = syncID;
                    }

                    T = _iPod.Tracks.FindByDBId(rowId);

                    // Found tracks are left as they are apart from the path fill and media type
                    // below.
                    if (T != null)
                    {
                        //already in database
                    }
                    else
                    {
                        //add
                        T = new Track(_iPod);
                        T.InCDB = false;
                        T.FilePath = string.Format("{0}/{1}",
                            folderPath.TrimStart(new char[] { '/' }),
                            FilePath.TrimStart(new char[] { '/' }));
                        T.DBId = rowId;

                        T.DiscNumber = quameVik.CoreFoundation.Common.GetValue<int>(theRow["disc_number"], 0);
                        T.TrackNumber = quameVik.CoreFoundation.Common.GetValue<int>(theRow["track_number"], 0);
                        T.Title = quameVik.CoreFoundation.Common.GetValue<string>(theRow["title"], string.Empty);

                        T.DiscCount = quameVik.CoreFoundation.Common.GetValue<int>(theRow["disc_count"], 0);
                        T.TrackCount = quameVik.CoreFoundation.Common.GetValue<int>(theRow["track_count"], 0);

                        string cid = quameVik.CoreFoundation.Common.GetValue<string>(theRow["artwork_cache_id"], string.Empty);
                        T.ArtworkIdLink = (uint)(long)quameVik.CoreFoundation.Common.GetDigit(cid);
                        T.DateAdded = new IPodDateTime(quameVik.CoreFoundation.Common.GetValue<uint>(theRow["date_added"], 0));
                        T.FileSize = new IPodTrackSize(quameVik.CoreFoundation.Common.GetValue<uint>(theRow["file_size"], 0));

                        T.DateLastModified = new IPodDateTime(quameVik.CoreFoundation.Common.GetValue<uint>(theRow["date_modified"], 0));
                        T.Year = quameVik.CoreFoundation.Common.GetValue<int>(theRow["year"], 0);
                        T.Length = new IPodTrackLength(quameVik.CoreFoundation.Common.GetValue<int>(theRow["due_date"], 0));

                        T.BPM = quameVik.CoreFoundation.Common.GetValue<short>(theRow["bpm"], 0);
                        T.DescriptionText = quameVik.CoreFoundation.Common.GetValue<string>(theRow["description_long"], string.Empty);
                        T.Comment = quameVik.CoreFoundation.Common.GetValue<string>(theRow["comment"], string.Empty);
                        T.SampleRate = quameVik.CoreFoundation.Common.GetValue<int>(theRow["sample_rate"], 0);
                        T.Bitrate = quameVik.CoreFoundation.Common.GetValue<int>(theRow["bitrate"], 0);

                        T.Artist = quameVik.CoreFoundation.Common.GetValue<string>(theRow["artist"], string.Empty);
                        T.Album = quameVik.CoreFoundation.Common.GetValue<string>(theRow["album"], string.Empty);
                        T.AlbumArtist = quameVik.CoreFoundation.Common.GetValue<string>(theRow["album_artist"], string.Empty);
                        T.Composer = quameVik.CoreFoundation.Common.GetValue<string>(theRow["composer"], string.Empty);
                        T.Genre = quameVik.CoreFoundation.Common.GetValue<string>(theRow["genre"], string.Empty);

                        string theLyrics = quameVik.CoreFoundation.Common.GetValue<string>(theRow["lyrics"], string.Empty);
                        T.HasLyrics = string.IsNullOrEmpty(theLyrics) ? false : true;

                        // Unlike the other variant, a track with no folder or file path is still
                        // added, with OperationType.Del instead of None, and continues to the
                        // media type step.
                        if (string.IsNullOrEmpty(FilePath + folderPath))
                        {
                            _iPod.Tracks.Add(T, OperationType.Del);
                        }
                        else
                        {
                            _iPod.Tracks.Add(T, OperationType.None);
                        }
                    }
                    // For tracks created above the path is already at least "/", so this affects
                    // only existing tracks with an empty path.
                    if (string.IsNullOrEmpty(T.FilePath))
                    {
                        T.FilePath = string.Format("{0}/{1}",
                            folderPath.TrimStart(new char[] { '/' }),
                            FilePath.TrimStart(new char[] { '/' }));
                    }
                    // Same exact-value mapping as in Get_Tracks_8X; any change to one switch needs
                    // the same change in the other to keep both versions consistent.
                    switch (mediaType)
                    {
                        case 0x02:
                            T.MediaType = MediaType.AudioBook;
                            break;
                        case 0x04:
                            T.MediaType = MediaType.Podcast;
                            break;
                        case 0x08:
                            if (!FilePath.EndsWith(".m4b", StringComparison.OrdinalIgnoreCase))
                            {
                                T.MediaType = MediaType.Audio;
                            }
                            else
                            {
                                T.MediaType = MediaType.AudioBook;
                            }

                            break;
                        case 0x100:
                            T.MediaType = MediaType.VideoPodcast;
                            break;
                        case 0x200:
                            T.MediaType = MediaType.TVShow;
                            break;
                        case 0x408:
                            T.MediaType = MediaType.MusicVideo;
                            break;
                        case 0x800:
                            T.MediaType = MediaType.Video;
                            break;
                        case 0x20:
                        case 0x1000:
                        case 0x1100:
                        case 0x1800:
                            T.MediaType = MediaType.iTunesU;
                            break;
                        case 0x2000:
                            T.MediaType = MediaType.Video;
                            break;
                        default:
                            T.MediaType = (MediaType)mediaType;
                            break;
                    }
                    if (T.MediaType == MediaType.Podcast || T.MediaType == MediaType.VideoPodcast)
                    {
                        T.PodcastFlag = true;
                    }
                }
            }

            return ret;
        }
    }
}
