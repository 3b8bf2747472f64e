/*
 * Loads playlists and their member tracks from the SQLite library database and merges them into
 * the iPod's playlist collection, extending the version 8 reader. Tracks are matched through
 * mDictItemPID_SyncID, which the inherited track loaders fill, so Get_Tracks must run before
 * Get_Playlists or every item_pid is looked up unmapped. Loaded playlists replace any existing
 * playlists with the same Id, and all database errors are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite3;
using quameVik.CoreFoundation;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers.iTunesCDB
{
    public class SqliteMediaLibrary_10x : SqliteMediaLibrary_8x
    {
        public SqliteMediaLibrary_10x(IPod iPod)
            : base(iPod)
        {
            _iPod = iPod;
        }

        /// <summary>
        /// Returns true as soon as the query yields at least one row, even if no playlist or track
        /// is then built; if an exception is thrown after that point, the method still returns true
        /// after logging.
        /// </summary>
        protected override bool Get_Playlists()
        {
            bool ret = false;

            try
            {

                // The union has three branches over base_container_item: one row per container
                // item with media_kind -1, one keyed by base_container.item_pid for containers
                // with nonzero media_kind, and one limited to items present in item_store.
                // Ordering by pid then sort keeps each playlist's rows together and in their
                // stored order, which the grouping loop below depends on.
                string sql = "select pid,playlist_id,parent_id,name,item_pid,media_kind,(item_pid!=0 and media_kind!=0) as item_media_kind,is_src_remote,is_hidden from"
                             + " (select base_container_item.base_container_pid as pid,base_container_item.base_container_pid as playlist_id,parent_pid as parent_id,clean_all_metadata(trim(description)) as name,base_container_item.item_pid,-1 as media_kind,sort.base_container_item_sort as sort,0 as is_src_remote,0 as is_hidden from base_container_item "
                                        + " left outer join base_container on base_container.base_container_pid=base_container_item.base_container_pid"
                                        + " left outer join base_container_store on base_container_store.base_container_pid=base_container_item.base_container_pid"
                                        + " left outer join base_container_item_sort as sort on sort.base_container_item_pid=base_container_item.base_container_item_pid"
                                        + " union "
                                        + "select base_container_item.base_container_pid as pid,base_container.item_pid as playlist_id,base_container.parent_pid as parent_id,clean_all_metadata(trim(description)) as name,base_container_item.item_pid,item.media_kind,sort.base_container_item_sort as sort ,is_src_remote,is_hidden from base_container_item"
                                        + " inner join item_store as item on base_container_item.item_pid=item.item_pid"
                                        + " left outer join base_container on base_container.item_pid=base_container_item.base_container_pid"
                                        + " left outer join base_container_item_sort as sort on sort.base_container_item_pid=base_container_item.base_container_item_pid"
                                        + " where base_container.media_kind!=0"
                                        + " union "
                                        + "select base_container_item.base_container_pid as pid,base_container_item.base_container_pid as playlist_id,parent_pid as parent_id,clean_all_metadata(trim(description)) as name,base_container_item.item_pid,item.media_kind,sort.base_container_item_sort as sort,is_src_remote   as is_src_remote,is_hidden from base_container_item "
                                        + " left outer join base_container on base_container.base_container_pid=base_container_item.base_container_pid"
                                        + " left outer join base_container_store on base_container_store.base_container_pid=base_container_item.base_container_pid"
                                        + " left outer join base_container_item_sort as sort on sort.base_container_item_pid=base_container_item.base_container_item_pid"
                                        + " inner join item_store as item on base_container_item.item_pid=item.item_pid"
                                        + ") productdata order by pid, sort";

                List<Playlist> listTemp = new List<Playlist>();

                // A null or empty result skips straight to the merge step, which then does nothing
                // because listTemp stays empty.
                DataTable playlistResults = SQLiteClass3.ExecuteSQL(sql, _libraryConnection);
                if (playlistResults != null && playlistResults.Rows.Count > 0)
                {
                    ret = true;
                    Playlist p = null;
                    // A new playlist starts whenever playlist_id is nonzero and differs from the
                    // previous row's. A row with id 0 adds its track to the current playlist. If
                    // no playlist is open yet, the track is skipped.
                    long pre = 0;

                    foreach (DataRow p_row in playlistResults.Rows)
                    {
                        // For example, rows with playlist_id 5, 5, 0, 7 open playlist 5, add two
                        // tracks to it, add the id-0 row's track to it as well, then open playlist
                        // 7.
                        long playlist_id = quameVik.CoreFoundation.Common.GetValue<long>(p_row["playlist_id"]);

                        if (playlist_id != 0 && pre != playlist_id)
                        {
                            pre = playlist_id;
                            p = new Playlist(_iPod);
                            p.Name = quameVik.CoreFoundation.Common.GetValue<string>(p_row["name"], string.Empty);
                            p.Id = playlist_id;
                            p.IsPodcastPlaylist = false;
                            p.IsMaster = false;
                            p.Kind = (DistinguishedKind)quameVik.CoreFoundation.Common.GetValue<int>(p_row["parent_id"], 0);
                            // Only the exact value 1 counts as remote or hidden; null reads as 0,
                            // so the flag stays false.
                            p.Is_Src_Remote = quameVik.CoreFoundation.Common.GetValue<long>(p_row["is_src_remote"], 0) == 1 ? true : false; 

                            long is_hidden  = quameVik.CoreFoundation.Common.GetValue<long>(p_row["is_hidden"], 0);
                            if (is_hidden == 1)
                            {
                                p.IsHide = true;
                            }

                            listTemp.Add(p);
                        }

                        // When Get_Tracks recorded a nonzero sync id for this item, that sync id
                        // replaces item_pid, because tracks with a sync id were looked up and
                        // stored under it; an item_pid mapped to 0 or not in the map is used as
                        // is.
                        long item_pid = quameVik.CoreFoundation.Common.GetValue<long>(p_row["item_pid"]);
                        if (mDictItemPID_SyncID.ContainsKey(item_pid))
                        {
                            if (mDictItemPID_SyncID[item_pid] != 0)
                            {
                                item_pid = mDictItemPID_SyncID[item_pid];
                            }
                        }

                        // Rows whose item is not a known track, or that come before any playlist
                        // has been opened, add nothing.
                        SharePodLib.Parsers.iTunesDB.Track track = _iPod.Tracks.FindByDBId(item_pid);
                        if (track != null && p != null)
                        {
                            p.Add(track, -1, true);
                        }
                    }
                }

                if (listTemp != null && listTemp.Count > 0)
                {
                    // Matching old playlists are collected first and removed afterwards, so
                    // _iPod.Playlists is not changed while it is being enumerated.
                    List<Playlist> playlistToDel = new List<Playlist>();

                    foreach (var pl in _iPod.Playlists)
                    {
                        bool isExisting = false;
                        foreach (var p in listTemp)
                        {

                            // Matching is by Id only; existing playlists whose Id is not among the
                            // loaded ones stay untouched.
                            if (p.Id == pl.Id)
                            {
                                isExisting = true;
                                break;
                            }
                        }

                        if (isExisting)
                        {
                            playlistToDel.Add(pl);
                        }
                    }

                    foreach (var pl in playlistToDel)
                    {
                        _iPod.Playlists.Remove(pl, false, false, true);
                    }

                    // Each loaded playlist is added after the removals, so a playlist with the
                    // same Id is never held twice.
                    foreach (var p in listTemp)
                    {
                        _iPod.Playlists.Add(p, OperationType.None);
                    }
                }
            }
            catch (Exception e)
            {
                Common.Log("SQLite file is corrupted:" + e.Message);
            }

            return ret;
        }
    }
}
