/*
 * Reads tracks and playlists from an iPod's SQLite media library and merges them into the device's
 * in-memory track and playlist collections. Get_Tracks picks one of two near-identical track
 * queries by file system version. Each row becomes a new Track only when no track with its id is
 * already loaded, and gets a MediaType from the category column. While reading tracks, the code
 * fills mDictItemPID_SyncID with item_pid-to-rowid pairs. Get_Playlists uses that map to resolve
 * the packed item ids in playlist rows, so tracks must be loaded first for those ids to resolve.
 */
using System;
using System.Data;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using System.Data.SQLite3;
using SharePodLib.DataTypes;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers.iTunesCDB
{
	/// <summary>
	/// Reads a version 7 library through the connection in _libraryConnection and writes its
	/// results into the collections of the IPod held in _iPod.
	/// </summary>
	public class SqliteMediaLibrary_7x : SqliteMediaLibrary
	{
		/// <summary>
		/// Stores the device in _iPod, which every method here reads for the version number, the
		/// track list and the playlist list.
		/// </summary>
		public SqliteMediaLibrary_7x(IPod iPod) : base(iPod)
		{
			_iPod = iPod;
		}

		/// <summary>
		/// Version 710 or higher uses the 71X query; for example, 709 falls to Get_Tracks_7X. Both
		/// return true only when their query yields at least one row, even if every row is then
		/// skipped.
		/// </summary>
		protected override bool Get_Tracks()
		{
			if (_iPod.FileSystem.VersionNumber >= 710)
			{
				return Get_Tracks_71X();
			}
			return Get_Tracks_7X();
		}

		protected bool Get_Tracks_71X()
		{
			bool result = false;
			// Left joins keep items that lack meta, stats, album or media rows; those columns come
			// back null and fall to the GetValue defaults below. tv_show is 2 when a
			// ge_ext_specific_data row exists, otherwise 1 when a ti_ext row has a non-empty
			// tv_show, otherwise null. The ORDER BY sets the order in which new tracks are added.
			string cmdText = @"select 
				data.item_pid,
                data.rowid as track_id,
                disc_number,
                track_number,
                title,
                album_artist,
                tracksCount,
                disksCount,
                data.album_pid,
                artwork_cache_id,
                artist,
                album,
                extername,
                bpm,
                track_number > 0 as hasTimeTag,
                date_added,
                extendtype,
                file_size,
                date_modified,
                album_artist,
                year,
                total_time_ms,
                start_time_ms,
                genre,
                remember_bookmark,
                exclude_from_shuffle,
                stop_time_ms,
                description,
                lyrics,
                comments,
                sample_rate,
                bitrate,
                composer,
                season_number,
                episode_id,
                in_itunes_u,
                file_folder_name as folder_name,
                file_name,
                k.rating,
                category,
                host_extendtype,
                ifnull( (select 2 as level from ext_specific_data where pid = l.ge_ext_specific_data_pid) ,(select 1 as level from ext_specific_data where pid = l.ti_ext_specific_data_pid and tv_show != '' and tv_show is not null)) as tv_show,
                0 as shuffle_skip,
                0 as shuffle_play_count,
                0 as lyrics_flag   ,0 as hds_flag
                from item data
                    left join mhit_meta h on data.item_pid = h.item_pid
                    left join mhit_item_stats k on data.item_pid = k.item_pid
                    left join album al on data.album_pid = al.album_pid
                    left join media_meta l on k.media_meta_pid = l.pid
                    order by year , album_artist ,album , track_number , disc_number";
			DataTable tracksTable = SQLiteClass3.ExecuteSQL(cmdText, _libraryConnection);
			
			if (tracksTable != null && tracksTable.Rows.Count > 0)
			{
				result = true;
				foreach (DataRow dr in tracksTable.Rows)
				{
					long itemDBID = Common.GetValue<long>(dr["item_pid"], 0);
					long rowId = Common.GetValue<long>(dr["track_id"], 0);
					
					string fileFolderName = Common.GetValue<string>(dr["folder_name"], string.Empty);
					string fileName = Common.GetValue<string>(dr["file_name"], string.Empty);
					int category = Common.GetValue<int>(dr["category"],-1);
					

					Track t = null;

					// Records item_pid to rowid before itemDBID is replaced, including a rowid of
					// 0, which Get_Playlists ignores; a later row with the same item_pid
					// overwrites the entry.
					mDictItemPID_SyncID[itemDBID] = rowId;
					// Tracks are keyed by rowid when it is non-zero: item_pid 9000 with rowid 42
					// looks up and stores DBId 42, and item_pid is used only when rowid is 0.
					if (rowId!=0)
					{
						itemDBID = rowId;
					}

					// A track already in the collection only gets DBId2 set, and its media type is
					// still re-derived from category below.
					t = _iPod.Tracks.FindByDBId( itemDBID);
					if (t != null)
					{
						t.DBId2 = itemDBID;
					}
					else
					{
						t = _iPod.Tracks.FindByDBId(itemDBID);
							
						// Only a miss builds a new Track; the continue branch skips the media-type
						// assignment for that row.
						if (t == null)
						{
							t = new Track();
							t.InitWithoutNewTrackData(_iPod);
							t.InCDB = false;
							// Leading slashes are stripped so the path has single separators:
							// folder "/F01" and file "ABCD.mp3" give
							// "/iTunes_Control/Music/F01/ABCD.mp3".
							t.FilePath = string.Format(@"/iTunes_Control/Music/{0}/{1}", fileFolderName.TrimStart('/'), fileName.TrimStart('/'));


							t.DBId = itemDBID;
							t.DiscNumber = Common.GetValue<int>(dr["disc_number"], 0);
							t.TrackNumber = Common.GetValue<int>(dr["track_number"], 0);
							t.Title = Common.GetValue<string>(dr["title"], string.Empty);
							t.DiscCount = Common.GetValue<int>(dr["disksCount"], 0);
							t.TrackCount = Common.GetValue<int>(dr["tracksCount"], 0);
							t.ArtworkIdLink = Common.GetValue<uint>(dr["artwork_cache_id"], 0);

							// Raw unsigned column values are wrapped as they are, so a null date
							// or size becomes the wrapper of 0.
							t.DateAdded = new IPodDateTime(Common.GetValue<uint>(dr["date_added"], 0U));
							t.FileSize = new IPodTrackSize(Common.GetValue<uint>(dr["file_size"], 0U));
							t.DateLastModified = new IPodDateTime(Common.GetValue<uint>(dr["date_modified"], 0U));
							t.Year = Common.GetValue<int>(dr["year"], 0);
							t.Length = new IPodTrackLength(Common.GetValue<int>(dr["total_time_ms"], 0));

							t.BPM = Common.GetValue<short>(dr["bpm"], 0);
							t.DescriptionText = Common.GetValue<string>(dr["description"], string.Empty);
							t.Comment = Common.GetValue<string>(dr["comments"], string.Empty);
							t.SampleRate = Common.GetValue<int>(dr["sample_rate"], 0);
							t.Bitrate = Common.GetValue<int>(dr["bitrate"], 0);

							t.Artist = Common.GetValue<string>(dr["artist"], string.Empty);
							t.Album = Common.GetValue<string>(dr["album"], string.Empty);
							t.AlbumArtist = Common.GetValue<string>(dr["album_artist"], string.Empty);
							t.Composer = Common.GetValue<string>(dr["composer"], string.Empty);
							t.Genre = Common.GetValue<string>(dr["genre"], string.Empty);

							string lyrics = Common.GetValue<string>(dr["lyrics"], string.Empty);
							// Only the presence of lyrics is kept; the lyric text itself is not
							// stored on the track.
							t.HasLyrics = !string.IsNullOrEmpty(lyrics);

							// A row with neither a folder nor a file name is still added, but
							// marked with OperationType.Del rather than None.
							if (string.IsNullOrEmpty(fileFolderName + fileName))
							{
								_iPod.Tracks.Add(t, OperationType.Del);
							}
							else
							{
								_iPod.Tracks.Add(t, OperationType.None);
							}
						}
						else
						{
							continue;
						}
					}

					// Any category not listed, including the -1 default for a null category, is
					// cast straight to MediaType.
					switch (category)
					{
						case 2:
							//AudiBook
							t.MediaType = MediaType.AudioBook;
							break;
						case 4:
							{//Podcast
								t.MediaType = MediaType.Podcast;
							}
							break;

						// For example, a folder named "Audiobook" gives AudioBook and "F12" gives
						// Audio; the match ignores case.
						case 8:
							//看file类型决定，是audiobook还是audio
							if (fileFolderName.EndsWith("book",StringComparison.OrdinalIgnoreCase))
							{
								t.MediaType = MediaType.AudioBook;
							}
							else
							{
								t.MediaType = MediaType.Audio;
							}		
					
							break;
							
						case 256:
							//VideoPodcast
							t.MediaType = MediaType.VideoPodcast;
							break;
						case 512:
							t.MediaType = MediaType.TVShow;
							break;
						case 1032:
							t.MediaType = MediaType.MusicVideo;
							break;
						case 2048:
							t.MediaType = MediaType.Video;
							break;
						// Categories 6144, 4352 and 4096 all map to iTunesU in this method.
						case 6144:
							t.MediaType = MediaType.iTunesU;
							break;
						case 4352:
						//iTunesu
						t.MediaType = MediaType.iTunesU;
						break;
						case 4096: 
							t.MediaType = MediaType.iTunesU; 
						break;
						default:
							t.MediaType = (MediaType)category;
							break;
					}

					// PodcastFlag is only ever set to true here, never cleared, so a track found
					// earlier keeps any flag it already had.
					if (t.MediaType == MediaType.Podcast || t.MediaType == MediaType.VideoPodcast)
					{
						t.PodcastFlag = true;
					}
				}
			}

			return result;
		}


	
		/// <summary>
		/// Differs from Get_Tracks_71X in adding an artwork join and the hidden and podcast
		/// columns. It has no 4096 case, so that category reaches the default cast. After the
		/// category mapping, it applies overrides from in_itunes_u, podcast and remember_bookmark.
		/// </summary>
		protected bool Get_Tracks_7X()
		{ //track info
			bool result = false;

			// The podcast column is the constant 0, so podcastFlag reads false for every row. Of
			// the later overrides, only the in_itunes_u branch and the remember_bookmark-to-Video
			// branch can then change MediaType.
			string cmdText = @"select
				data.item_pid,
				data.rowid as track_id,
				disc_number,
				track_number,
				title,
				album_artist,
				tracksCount,
				disksCount,
				data.album_pid,
				artwork_cache_id,
				artist,
				album,
				extername,
				bpm,
				track_number > 0 as hasTimeTag,
				date_added,
				extendtype,
				file_size,
				date_modified,
				album_artist,
				year,
				total_time_ms,
				start_time_ms,
				genre,
				remember_bookmark,
				exclude_from_shuffle,
				stop_time_ms,
				description,
				lyrics,
				comments,
				sample_rate,
				bitrate,
				composer,
				season_number,
				episode_id,
				in_itunes_u,
				file_folder_name AS folder_name,
				file_name,
				k.rating,
				category,
				host_extendtype,
				ifnull((SELECT 2 AS level FROM ext_specific_data WHERE pid = l.ge_ext_specific_data_pid), (SELECT 1 AS level FROM ext_specific_data WHERE pid = l.ti_ext_specific_data_pid AND tv_show NOT LIKE '' AND tv_show IS NOT NULL)) AS tv_show,
				5 AS shuffle_skip,
				7 AS shuffle_play_count,
				0 AS lyrics_flag,
				0 AS hds_flag,
				0 AS hidden,
				0 AS podcast

				FROM item data
				LEFT JOIN mhit_meta h ON data.item_pid = h.item_pid
				LEFT JOIN mhit_item_stats k ON data.item_pid = k.item_pid
				LEFT JOIN album al ON data.album_pid = al.album_pid
				LEFT JOIN media_meta l ON k.media_meta_pid = l.pid
				LEFT JOIN artwork i ON data.item_pid = i.item_pid
				--LEFT JOIN hcvideo m ON data.item_pid = m.item_pid
				--LEFT JOIN audible a ON data.item_pid = a.item_pid
				ORDER BY year , album_artist ,album , track_number , disc_number";

			DataTable tracksTable = SQLiteClass3.ExecuteSQL(cmdText, _libraryConnection);

			if (tracksTable != null && tracksTable.Rows.Count > 0)
			{
				result = true;
				foreach (DataRow dr in tracksTable.Rows)
				{
					long itemDBID = Common.GetValue<long>(dr["item_pid"], 0);
					long rowId = Common.GetValue<long>(dr["track_id"], 0);

					string fileFolderName = Common.GetValue<string>(dr["folder_name"], string.Empty);
					string fileName = Common.GetValue<string>(dr["file_name"], string.Empty);

					bool rememberbookmark = Common.GetValue<bool>(dr["remember_bookmark"], false);
					bool inItunesU = Common.GetValue<bool>(dr["in_itunes_u"], false);
					bool podcastFlag = Common.GetValue<bool>(dr["podcast"], false);

					int category = Common.GetValue<int>(dr["category"], -1);

					Track t = null;

					// Same mapping as in the 71X path; Get_Playlists reads it to translate
					// playlist item ids into the ids tracks are stored under.
					mDictItemPID_SyncID[itemDBID] = rowId;
					if (rowId != 0)
					{
						itemDBID = rowId;
					}

					t = _iPod.Tracks.FindByDBId(itemDBID);
					if (t != null)
					{
						t.DBId2 = itemDBID;
					}
					else
					{
						t = _iPod.Tracks.FindByDBId(itemDBID);

						if (t == null)
						{
							t = new Track();
							t.InitWithoutNewTrackData(_iPod);
							t.InCDB = false;
							t.FilePath = string.Format(@"/iTunes_Control/Music/{0}/{1}", fileFolderName.TrimStart('/'), fileName.TrimStart('/'));


							t.DBId = itemDBID;
							t.DiscNumber = Common.GetValue<int>(dr["disc_number"], 0);
							t.TrackNumber = Common.GetValue<int>(dr["track_number"], 0);
							t.Title = Common.GetValue<string>(dr["title"], string.Empty);
							t.DiscCount = Common.GetValue<int>(dr["disksCount"], 0);
							t.TrackCount = Common.GetValue<int>(dr["tracksCount"], 0);
							t.ArtworkIdLink = Common.GetValue<uint>(dr["artwork_cache_id"], 0);

							t.DateAdded = new IPodDateTime(Common.GetValue<uint>(dr["date_added"], 0U));
							t.FileSize = new IPodTrackSize(Common.GetValue<uint>(dr["file_size"], 0U));
							t.DateLastModified = new IPodDateTime(Common.GetValue<uint>(dr["date_modified"], 0U));
							t.Year = Common.GetValue<int>(dr["year"], 0);
							t.Length = new IPodTrackLength(Common.GetValue<int>(dr["total_time_ms"], 0));

							t.BPM = Common.GetValue<short>(dr["bpm"], 0);
							t.DescriptionText = Common.GetValue<string>(dr["description"], string.Empty);
							t.Comment = Common.GetValue<string>(dr["comments"], string.Empty);
							// Assigned before the category mapping, so a Podcast or VideoPodcast
							// category still sets the flag to true afterwards.
							t.PodcastFlag = podcastFlag;
							t.SampleRate = Common.GetValue<int>(dr["sample_rate"], 0);
							t.Bitrate = Common.GetValue<int>(dr["bitrate"], 0);

							t.Artist = Common.GetValue<string>(dr["artist"], string.Empty);
							t.Album = Common.GetValue<string>(dr["album"], string.Empty);
							t.AlbumArtist = Common.GetValue<string>(dr["album_artist"], string.Empty);
							t.Composer = Common.GetValue<string>(dr["composer"], string.Empty);
							t.Genre = Common.GetValue<string>(dr["genre"], string.Empty);

							string lyrics = Common.GetValue<string>(dr["lyrics"], string.Empty);
							t.HasLyrics = !string.IsNullOrEmpty(lyrics);

							if (string.IsNullOrEmpty(fileFolderName + fileName))
							{
								_iPod.Tracks.Add(t, OperationType.Del);
							}
							else
							{
								_iPod.Tracks.Add(t, OperationType.None);
							}
						}
						else
						{
							continue;
						}
					}

					switch (category)
					{
						case 2:
							//AudiBook
							t.MediaType = MediaType.AudioBook;
							break;
						case 4:
							{//Podcast
								t.MediaType = MediaType.Podcast;
							}
							break;

						case 8:
							//看file类型决定，是audiobook还是audio
							if (fileFolderName.EndsWith("book", StringComparison.OrdinalIgnoreCase))
							{
								t.MediaType = MediaType.AudioBook;
							}
							else
							{
								t.MediaType = MediaType.Audio;
							}

							break;

						case 256:
							//VideoPodcast
							t.MediaType = MediaType.VideoPodcast;
							break;
						case 512:
							t.MediaType = MediaType.TVShow;
							break;
						case 1032:
							t.MediaType = MediaType.MusicVideo;
							break;
						case 2048:
							t.MediaType = MediaType.Video;
							break;
						case 6144:
							t.MediaType = MediaType.iTunesU;
							break;
						case 4352:
							//iTunesu
							t.MediaType = MediaType.iTunesU;
							break;
						default:
							t.MediaType = (MediaType)category;
							break;
					}

					if (t.MediaType == MediaType.Podcast || t.MediaType == MediaType.VideoPodcast)
					{
						t.PodcastFlag = true;
					}

					// The overrides run in order. A true in_itunes_u wins over every category.
					// Otherwise, remember_bookmark turns any type but TVShow and MusicVideo into
					// Video. For example, category 4 with a bookmark ends as Video, while
					// PodcastFlag stays true from the step above.
					if (inItunesU)
					{
						t.MediaType = MediaType.iTunesU;
					}
					else if (podcastFlag && rememberbookmark)
					{
						t.MediaType = MediaType.VideoPodcast;
					}
					else if (!podcastFlag)
					{

						if (rememberbookmark && !inItunesU && t.MediaType != MediaType.TVShow && t.MediaType != MediaType.MusicVideo)
						{
							t.MediaType = MediaType.Video;
						}

					}
				}
			}
			return result;
		}		


		/// <summary>
		/// Returns true when the query yields rows. Grouping into playlists relies on rows of one
		/// list being adjacent, which the ORDER BY on n.pid provides. A list_id that reappears
		/// after a different one starts a second Playlist with the same Id.
		/// </summary>
		protected override bool Get_Playlists()
		{
			bool result = false;
			try
			{
				// The WHERE on m.item_pid drops rows the right joins would otherwise add without
				// any list items.
				string cmdText = @"select 
                        list_id,
		                list_name,		                
		                list_user_data,
		                visibility ,
                        item_pid,
                        island_id,
                        distinguished_kind
 
                    from 
                        list_item m
                        right join island_list_ref n on m.list_group_pid = n.target_pid
                        left join island_list o on n.island_list_pid = o.pid
						right join island_user p on p.island_list_pid_ref = o.pid
                    where
						m.item_pid is not null 
                    order by n.pid";
				List<Playlist> ls = new List<Playlist>();
				DataTable playListTable = SQLiteClass3.ExecuteSQL(cmdText, _libraryConnection);

				if (playListTable != null && playListTable.Rows.Count > 0)
				{
					result = true;
					Playlist pl = null;
					long lastListID = 0;
					foreach (DataRow dr in playListTable.Rows)
					{						
						long listID = Common.GetValue<long>(dr["list_id"], 0);

						// A row with list_id 0, or one repeating the previous list_id, adds its
						// items to the current playlist, if any, instead of starting a new one.
						if (listID!=0 && lastListID != listID)
						{
							lastListID = listID;
							pl = new Playlist(_iPod);
							pl.Name = Common.GetValue<string>(dr["list_name"], string.Empty);
							pl.Id = listID;
							pl.IsPodcastPlaylist = false;
							pl.IsMaster = false;
							pl.Kind = (DistinguishedKind)Common.GetValue<int>(dr["distinguished_kind"], 0);
							long island_id = Common.GetValue<long>(dr["island_id"], 0);

							// Only island_id 1 marks the playlist hidden; every other value,
							// including the 0 default, leaves IsHide unset.
							if (island_id == 1)
							{
								pl.IsHide= true;
							}
							ls.Add(pl);
						}

						// item_pid holds packed 8-byte ids read in the platform's byte order, so a
						// 16-byte blob yields two ids at offsets 0 and 8. A blob whose length is
						// not a multiple of 8 is skipped whole, as is any row before the first
						// playlist.
						byte[] data = Common.GetValue<byte[]>(dr["item_pid"], null);
						if (pl != null && data != null && data.Length % 8 == 0)
						{
							for (int offset = 0; offset < data.Length; offset += 8)
							{
								long id = BitConverter.ToInt64(data, offset);
								// Translates an item_pid to the rowid its track was stored under.
								// Ids without a non-zero mapping are looked up as they are, and
								// ids with no matching track are dropped without notice.
								if (mDictItemPID_SyncID.ContainsKey(id) && mDictItemPID_SyncID[id] != 0)
								{
									id = mDictItemPID_SyncID[id];
								}

								var t = _iPod.Tracks.FindByDBId(id);
								if (t != null)
								{
									pl.AddTrack(t);
									continue;
								}

								t = _iPod.Tracks.FindByDBId(id);
								if (t != null)
								{
									pl.AddTrack(t);
								}
							}
						}
					}
				}

				// Playlists read here replace any existing ones with the same Id. Matches are
				// gathered first so the removals happen outside the loop over _iPod.Playlists.
				if (ls != null && ls.Count > 0)
				{
					List<Playlist> tmpLs = new List<Playlist>();
					foreach (Playlist item in _iPod.Playlists)
					{
						bool found = false;
						foreach (Playlist item2 in ls)
						{							
							if (item2.Id == item.Id)
							{
								found = true;
								break;
							}
						}
						if (found)
						{
							tmpLs.Add(item);
						}
					}
					foreach (Playlist item in tmpLs)
					{
						_iPod.Playlists.Remove(item, false, false, true);
					}
					foreach (Playlist p in ls)
					{
						// The new playlists are appended in query order, after the removals.
						_iPod.Playlists.Add(p, OperationType.None);//添加到当前歌单列表
					}
				}

			}
			catch (Exception ex)
			{
				// Only the message is logged. result keeps the value it had when the exception was
				// thrown, so a failure after rows were read still returns true with a partial
				// load.
				Common.Log("SqliteMediaLibrary_7x\tGet_Playlists\terrorMessage=" + ex.Message);
			}
			return result;
		}
	}
}
