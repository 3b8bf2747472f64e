/*
 * Reads playlists and their members from the library database's container table and builds
 * Playlist objects, resolving tracks through the sync-id map and the iPod's track list. It then
 * swaps them into the iPod's playlist collection: existing playlists with a matching Id are
 * removed and the parsed ones are appended in row order, while the rest are kept. Errors are
 * logged rather than thrown.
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
        public SqliteMediaLibrary_10x(IPod iPod) : base(iPod)
        {
            _iPod = iPod;
        }

        protected override bool Get_Playlists()
        {
            // Becomes true once the query returns any row, and stays true even if a later step
            // throws.
            bool ret = false;
            try
            {
                string sql = "select * from container;";
                List<Playlist> PlaylistsDB = new List<Playlist>();
                DataTable playlistResults = SQLiteClass3.ExecuteSQL(sql, _libraryConnection);

                if (playlistResults != null && playlistResults.Rows.Count > 0)
                {
                    ret = true;
                    Playlist plist = null;

                    // Id of the playlist being filled. Rows for one playlist must be consecutive:
                    // ids 5,5,7,5 produce three playlists, the last being another 5.
                    long playlistPid = 0;

                    foreach (DataRow r in playlistResults.Rows)
                    {
                        long PlaylistPID = Common.GetValue<long>(r[ColumnName_ContainerPersidInt64], 0);

                        // Rows with a zero id start no playlist and add their member to the
                        // current one, if any.
                        if (PlaylistPID != 0 && playlistPid != PlaylistPID)
                        {
                            playlistPid = PlaylistPID;
                            plist = new Playlist(_iPod);

                            plist.Name = Common.GetValue<string>(r[ColumnName_Title], string.Empty);
                            plist.Id = PlaylistPID;
                            plist.IsPodcastPlaylist = false;
                            plist.IsMaster = false;
                            // Missing values read as 0, so Kind falls back to kind 0, and
                            // Is_Src_Remote is true only for the value 1.
                            plist.Kind = (DistinguishedKind)Common.GetValue<int>(r[ColumnName_ContainerSystemType], 0);
                            plist.Is_Src_Remote = Common.GetValue<long>(r[ColumnName_ContainerIsSrcRemote], 0) == 1;
                            long IsPlaylistHide = Common.GetValue<long>(r[ColumnName_ContainerIsHidden], 0);
                            // IsHide is set only for the value 1; any other value leaves the
                            // Playlist default.
                            if (IsPlaylistHide == 1)
                            {
                                plist.IsHide = true;
                            }

                            PlaylistsDB.Add(plist);
                        }

                        long MemberItemPID = Common.GetValue<long>(r[ColumnName_MemberPersistentItemID], 0);
                        // A member id that maps to a non-zero sync id is replaced by that sync id
                        // before the track lookup; otherwise the raw id is used.
                        if (mDictItemPID_SyncID.ContainsKey(MemberItemPID) && mDictItemPID_SyncID[MemberItemPID] != 0)
                        {
                            MemberItemPID = mDictItemPID_SyncID[MemberItemPID];
                        }
                        Track mt = this._iPod.Tracks.FindByDBId(MemberItemPID);
                        // Members whose track is not found, or that come before any playlist has
                        // started, are skipped.
                        if (mt != null && plist != null)
                        {
                            plist.Add(mt, -1, true);
                        }
                    }
                }

                //keep same playlist order as iTunes
                if (PlaylistsDB != null && PlaylistsDB.Count > 0)
                {
                    // Matches are collected first so the iPod's playlist collection is not changed
                    // while it is being enumerated.
                    List<Playlist> OldPlaylistList = new List<Playlist>();
                    foreach (Playlist ipodPlaylist in _iPod.Playlists)
                    {
                        bool NeedRemove = false;
                        foreach (Playlist dbPlaylist in PlaylistsDB)
                        {
                            if (dbPlaylist.Id == ipodPlaylist.Id)
                            {
                                NeedRemove = true;
                                break;
                            }
                        }
                        if (NeedRemove)
                        {
                            OldPlaylistList.Add(ipodPlaylist);
                        }
                    }

                    foreach (Playlist oldPlaylist in OldPlaylistList)
                    {
                        this._iPod.Playlists.Remove(oldPlaylist, false, false, true);
                    }

                    // Parsed playlists go to the end in row order, and unmatched existing
                    // playlists keep their places ahead of them.
                    foreach (Playlist dbPlaylist in PlaylistsDB)
                    {
                        _iPod.Playlists.Add(dbPlaylist, OperationType.None);
                    }
                }

            }
            catch (Exception e)
            {
                // Failures are only logged, and the method then returns whatever ret already held.
                Common.Log("GetPlaylistsFromDB error: " + e.Message);
            }
            return ret;
        }
    }
}
