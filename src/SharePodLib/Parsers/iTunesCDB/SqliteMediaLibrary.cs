/*
 * Copies an iOS device's SQLite media library to a local temp file and loads its tracks, playlists
 * and artwork rows into the in-memory IPod model. Reload downloads the database and its -shm and
 * -wal companions through DownFromPhoneByAFC, opens one connection and registers a function on it.
 * It can then push values from the library table into ITunesDB, and it runs Get_Tracks,
 * Get_Playlists and LoadInfo in that order before closing the connection. Get_Playlists depends on
 * Get_Tracks having run first, because it resolves playlist members by looking up ids in
 * _iPod.Tracks. LoadInfo fills _dictInfos and _maxOffset, and ArtworkInfo holds the location and
 * format of one artwork row.
 */
#region Using Directives

using System;
using System.Collections.Generic;

using System.Data;
using System.Data.SQLite3;

using quameVik.CoreFoundation;

using SharePodLib.Parsers.Artwork;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib.DataTypes;

#endregion

namespace SharePodLib.Parsers.iTunesCDB
{
	public partial class SqliteMediaLibrary
	{
		// The IPod that contains this media library.
		protected IPod _iPod;

		/// <summary>
		/// Path of the local temp copy of the database and its path on the device. Reload sets both
		/// before anything reads them.
		/// </summary>
		protected string _localMediaLibrary;
		protected string _phoneMediaLibrary;

		/// <summary>
		/// SQLite finds the shared-memory and write-ahead-log files by appending -shm and -wal to
		/// the database path, so each local companion name must be derived from the exact local
		/// database name.
		/// </summary>
		protected string _localMediaLibrary_SHW;
		protected string _phoneMediaLibrary_SHW;

		protected string _localMediaLibrary_WAL;
		protected string _phoneMediaLibrary_WAL;


		/// <summary>
		/// Device path of the Artwork/ArtworkData folder under the iTunes control folder, built in
		/// Reload.
		/// </summary>
		protected string _phoneArtworkData;
		// The boolean which indicates whether the library is loaded or not.
		protected bool _isLoad;

		/// <summary>
		/// Highest end position (Offset + Length + ExtraLength) over all artwork rows loaded. It
		/// starts at 0, LoadInfo only ever raises it, and Reload does not reset it.
		/// </summary>
		protected long _maxOffset;

		/// <summary>
		/// Groups artwork rows by cache id, since one cache id can have several rows, each with its
		/// own format, offset and length.
		/// </summary>
		protected Dictionary<long, List<ArtworkInfo>> _dictInfos;


		protected Dictionary<long, long> mDictItemPID_SyncID;


		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="iPod">The IPod that the media library belongs to.</param>
		public SqliteMediaLibrary(IPod iPod)
		{
			// Both dictionaries are created here, so LoadInfo can add to _dictInfos without a null
			// check.
			_dictInfos = new Dictionary<long, List<ArtworkInfo>>();
			mDictItemPID_SyncID = new Dictionary<long, long>();
			_iPod = iPod;
		}


		/// <summary>
		/// Closes the connection only when it exists and is open. Any exception is swallowed so
		/// that Reload's catch block can call this without throwing again.
		/// </summary>
		private void CloseConnection()
		{
			try
			{
				if (_libraryConnection != null && _libraryConnection.State == System.Data.ConnectionState.Open)
				{
					_libraryConnection.Close();
				}
			}
			catch
			{

			}
		}


		/// <summary>
		/// Returns true only when the main database was copied and every step returned without
		/// throwing. Get_Tracks has no handler of its own, so an exception there ends here,
		/// closes the connection and yields false. Rows already added to _iPod stay added.
		/// </summary>
		public bool Reload(bool blnUpdate)
		{
			// Stays false unless the main database downloads and every later step in the try block
			// completes.
			bool retVal = false;

			try
			{
				// Set before the download, so it is true even when the download fails and Reload
				// returns false.
				_isLoad = true;
				// The Guid "N" format gives 32 hex digits with no hyphens, so each Reload writes a
				// fresh file name such as tempfile0a1b…sqlitedb inside TempFolder instead of
				// overwriting an earlier copy.
				_localMediaLibrary = string.Format(@"{0}/tempfile{1}.sqlitedb",
												   _iPod.TempFolder, Guid.NewGuid().ToString("N"));

				_localMediaLibrary_SHW = string.Format(@"{0}-shm", _localMediaLibrary);
				_localMediaLibrary_WAL = string.Format(@"{0}-wal", _localMediaLibrary);

				_phoneArtworkData = string.Format(@"{0}/Artwork/ArtworkData", _iPod.FileSystem.iPath.iTunesControlFolder);

				_phoneMediaLibrary = string.Format(@"{0}/MediaLibrary.sqlitedb", _iPod.FileSystem.iPath.iTunesControlFolder);

				_phoneMediaLibrary_SHW = string.Format(@"{0}-shm", _phoneMediaLibrary);
				_phoneMediaLibrary_WAL = string.Format(@"{0}-wal", _phoneMediaLibrary);
				// Only the main file's download decides whether loading goes on. The return values
				// of the two companion downloads are ignored, so a missing -shm or -wal file does
				// not stop the load.
				if (_iPod.FileSystem.DownFromPhoneByAFC(_phoneMediaLibrary, _localMediaLibrary))
				{
					_iPod.FileSystem.DownFromPhoneByAFC(_phoneMediaLibrary_SHW, _localMediaLibrary_SHW);
					_iPod.FileSystem.DownFromPhoneByAFC(_phoneMediaLibrary_WAL, _localMediaLibrary_WAL);
					_libraryConnection = SQLiteClass3.CreateConnectionFromFile(_localMediaLibrary);
					// Registered right after the connection opens, so it is in place for every
					// statement that later runs on this connection.
					CleanAllMetadataFunction.Register(_libraryConnection);
					// When blnUpdate is true, values from the library table reach ITunesDB before
					// any track or playlist is loaded.
					if (blnUpdate)
					{
						UpdateDatabase();
					}
					// Tracks must load before playlists, because playlist members are found
					// through _iPod.Tracks.FindByDBId. The connection is closed before retVal is
					// set to true.
					this.Get_Tracks();
					this.Get_Playlists();
					LoadInfo();
					CloseConnection();
					retVal = true;
				}
			}
			catch
			{
				CloseConnection();
			}
			return retVal;
		}



		/// <summary>
		/// Reads every artwork row, turns each into an ArtworkInfo, groups them by cache id and
		/// raises _maxOffset. An exception is logged and stops the loop, and rows added before it
		/// stay in _dictInfos.
		/// </summary>
		protected virtual void LoadInfo()
		{
			try
			{
				string aStrSQL = @"select * from artwork;";

				using (DataTable dataTable = SQLiteClass3.ExecuteSQL(aStrSQL, _libraryConnection))
				{
					if (dataTable != null)
					{
						if (dataTable.Rows.Count > 0)
						{
							foreach (DataRow dr in dataTable.Rows)
							{
								// A null cache_id turns into an empty string here. TryParse then
								// fails and leaves cacheId at 0, so such rows, and any non-numeric
								// ones, are grouped under key 0.
								string strKey = dr["cache_id"].ToString();

								long cacheId = 0;

								Int64.TryParse(strKey, out cacheId);


								ArtworkInfo artworkfileinfo = new ArtworkInfo();

								artworkfileinfo.CacheID = cacheId;

								// The album_id column is cast straight to the FormatID enum, so
								// any stored number becomes a FormatID value even if no named
								// member matches it.
								artworkfileinfo.FormatID = (FormatID)Common.GetValue<long>(dr["album_id"], 0);
								artworkfileinfo.Length = Common.GetValue<long>(dr["data_length"], 0);
								artworkfileinfo.Offset = Common.GetValue<long>(dr["data_offset"], 0);
								artworkfileinfo.ExtraLength = Common.GetValue<long>(dr["extra_data_length"], 0);

								// The cache id is written in lowercase hex and the offset and
								// format in decimal. For example, cache id 255, offset 4096 and
								// format 3 give "Fff_4096_3.ithmb". A negative cache id is written
								// as 16 hex digits in two's complement.
								artworkfileinfo.ImagePath = string.Format(@"F{0}_{1}_{2}.ithmb", 
																		  Convert.ToString(artworkfileinfo.CacheID, 16), 
																		  artworkfileinfo.Offset, 
																		  (int)artworkfileinfo.FormatID);

								// Size and padding columns are read only below version 600. From
								// 600 up, these fields keep their default of 0.
								if (_iPod.FileSystem.VersionNumber < 600)
								{
									artworkfileinfo.Width = Common.GetValue<int>(dr["width"], 0);
									artworkfileinfo.Height = Common.GetValue<int>(dr["height"], 0);
									artworkfileinfo.OriginX = Common.GetValue<int>(dr["vertical_padding"], 0);
									artworkfileinfo.OriginY = Common.GetValue<int>(dr["horizontal_padding"], 0);
								}

								// The highest end is kept. Offset 1000, Length 200 and ExtraLength
								// 24 end at 1224; a later row at offset 1100 ending at 1400 raises it.
								if (artworkfileinfo.Offset + artworkfileinfo.Length + artworkfileinfo.ExtraLength > _maxOffset)
								{
									_maxOffset = artworkfileinfo.Offset + artworkfileinfo.Length + artworkfileinfo.ExtraLength;
								}

								// A repeated cache id adds to the existing list, so rows keep the
								// order in which the query returned them.
								if (_dictInfos.ContainsKey(artworkfileinfo.CacheID))
								{
									_dictInfos[artworkfileinfo.CacheID].Add(artworkfileinfo);
								}
								else
								{
									List<ArtworkInfo> lstFileInfo = new List<ArtworkInfo>();
									lstFileInfo.Add(artworkfileinfo);
									_dictInfos.Add(artworkfileinfo.CacheID, lstFileInfo);
								}


							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.Log(@"Load Info From Database failed : " + ex.Message);
			}
		}


		/// <summary>
		/// Returns true as soon as the query yields any row. If a later step throws, the exception
		/// is logged and true is still returned.
		/// </summary>
		protected virtual bool Get_Playlists()
		{
			bool retVal = false;
			try
			{
				// p.item_pid is a packed list of ids (see below), so the joins on it find no row;
				// disabled tracks are left out where each id is looked up among the loaded tracks.
				string aStrSQL = @"select 
		r.ROWID, r.title, r.description, r.master_flag, 
		r.smart_info, r.represented_pid, r.container_pid, r.repaired, 
		r.distinguished_type_id, r.storage_version, r.sync_id, r.play_count_user, 
		r.play_count_recent, r.skip_count_user, r.skip_count_recent, r.play_date_utc, 
		r.skip_date, r.last_played_date_for_bookmark, p.item_playlist_items_id, p.item_playlist_id, 
		p.representative_item_pid, p.shuffle_item_order, p.item_playlist_master_id, p.item_playlist_master_id2, 
		p.item_pid, p.container_pos
	from item_playlist_items p 
	left join item_playlist_master r on p.item_playlist_master_id=r.ROWID 
	left join item_container i on p.item_pid=i.item_pid 
	left join item_global_flags l on p.item_pid=l.item_global_id 
	left join item l1 on p.item_pid=l1.item_pid 
	order by r.title, p.item_playlist_master_id;";

				// Playlists are built here first and merged into _iPod.Playlists only after every
				// row has been read.
				List<Playlist> lstPlaylists = new List<Playlist>();

				using (DataTable dataTable = SQLiteClass3.ExecuteSQL(aStrSQL, _libraryConnection))
				{
					if (dataTable != null)
					{
						if (dataTable.Rows.Count > 0)
						{
							retVal = true;
							Playlist playlist = null;
							// 0 means no playlist has been opened yet. While it is 0, rows with a
							// master id of 0 are skipped because playlist is still null.
							long masterid = 0;
							// Rows arrive ordered by title and then master id, so all rows of one
							// master id are adjacent. A new Playlist starts only when the id
							// changes, which gives one Playlist per id. Rows whose master id is 0
							// join the playlist currently open, if any.
							foreach (DataRow dr in dataTable.Rows)
							{
								long pMasterId = Common.GetValue<long>(dr["item_playlist_master_id"], 0);
								if (pMasterId != 0 && masterid != pMasterId)
								{
									masterid = pMasterId;
									playlist = new Playlist(_iPod);
									playlist.Name = Common.GetValue<string>(dr["title"], string.Empty);
									playlist.Id = pMasterId;
									playlist.IsPodcastPlaylist = false;
									playlist.IsMaster = false;
									playlist.Kind = (DistinguishedKind)Common.GetValue<int>(dr["distinguished_type_id"], 0);




									// Only a storage_version of exactly 1 marks the playlist as
									// hidden. Other values leave IsHide unchanged.
									long hidden = Common.GetValue<long>(dr["storage_version"], 0);
									if (hidden == 1)
									{
										playlist.IsHide = true;
									}
									lstPlaylists.Add(playlist);
								}

								// The blob is read as consecutive 8-byte ids. BitConverter uses
								// the machine's byte order, which is little-endian on common
								// platforms. A 16-byte blob gives two ids, read at offsets 0 and
								// 8.
								byte[] bytItemPid = Common.GetValue<byte[]>(dr["item_pid"], null);

								// A blob whose length is not a multiple of 8 is skipped whole, for
								// example 12 bytes, so no id from that row is added.
								if (playlist != null && bytItemPid != null && (bytItemPid.Length % 8 == 0))
								{
									for (int i = 0; i < bytItemPid.Length; i += 8)
									{
										long id = BitConverter.ToInt64(bytItemPid, i);
										Track track = _iPod.Tracks.FindByDBId(id);
										// Ids that do not match a loaded track are dropped
										// silently, so the playlist can have fewer tracks than
										// ids.
										if (track != null)
										{
											playlist.AddTrack(track);
										}
									}
								}
							}
						}
					}
				}
				// Playlists from the database replace any existing playlist with the same Id.
				// Existing playlists whose Id does not appear in the database stay in
				// _iPod.Playlists.
				if (lstPlaylists != null && lstPlaylists.Count > 0)
				{
					// Matches are collected first and removed afterwards, so _iPod.Playlists is
					// not changed while it is being enumerated.
					List<Playlist> checklist = new List<Playlist>();
					foreach (Playlist offlineList in _iPod.Playlists)
					{
						bool blnExist = false;
						foreach (Playlist pl in lstPlaylists)
						{
							if (pl.Id == offlineList.Id)
							{
								blnExist = true;
								break;
							}
						}

						if (blnExist)
						{
							checklist.Add(offlineList);
						}
					}

					foreach (Playlist pl in checklist)
					{
						_iPod.Playlists.Remove(pl, false, false, true);
					}

					// Each new playlist is added with OperationType.None, after every matching old
					// one has been removed.
					foreach (Playlist p in lstPlaylists)
					{
						_iPod.Playlists.Add(p, OperationType.None);
					}
				}
			}
			catch (Exception ex)
			{
				Common.Log(@"Load Playlists From Database failed : " + ex.Message);
			}
			return retVal;
		}

		/// <summary>
		/// There is no try/catch here, so an exception from the query or a row reaches Reload,
		/// which then returns false. Returns true when the query yields at least one row.
		/// </summary>
		protected virtual bool Get_Tracks()
		{
			bool retVal = false;

			// g.disabled!=1 drops tracks with no item_global_flags row (NULL != 1 is never true).
			// media_type & 42 = 0 rejects any row with bit value 2, 8 or 32 set (42 = 2 + 8 + 32).
			string aStrSQL = @"SELECT p.ROWID, p.pid, p.url, 
		p.artwork_count, p.avg_bit_rate, p.bit_rate, 
		p.bpm, p.category_id, p.checked, 
		p.comment, p.copyright, p.date_added, 
		p.date_modified, p.disc_number, p.disabled, 
		p.drm_version_number, p.episode_number_string, p. 
			episode_sort_id, p.explicit_flag, p.extended_content_rating, p.file_type, 
		p.genius_id, p.genre_id, p.has_lyrics, p.item_user_category_id, 
		p.last_played_time_for_bookmark, p.location_kind_id, p.location, p.media_kind, p.movie_flag, p.part_of_gapless_album, 
		p.mhii_link, p.package_pid, p.pending_purge, p.pending_reset, p.play_count_recent, p.play_count_user, p.remember_bookmark, p.
		remote_media_server_id, p.remote_service_id, p.remote_url_hash, p.sample_rate, p.sample_rate_2, p.sb_no_generate, p.sb_pid, p.series_id, p.show_composer_now, p.size, p.sort_album, p.sort_album_artist, p.sort_artist, p.sort_composer, p.sort_genre, p.sort_name, p.sort_series_name, p.start_time_ms, p.stop_time_ms, p.season_number, p.sb_no_generate_exp_date, p.sort_name_fallback, p.sync_in_my_library, p.date_released, p.keep_local, p.disable_podcast_icon_caching, p.store_extra_data, p.exclude_from_shuffle, p.download_complete, p.explicit_choice, p.explicit_choice_user_identifier, p.bookmarkable, p.audible_aax_id, p.audible_codec_info, p.audible_journal_id, p.audible_quality_setting, p.audible_time_at_cancel, p.explicit_choice_date_utc, p.upgrading_to_lower_quality_version, p.is_current_video, p.season_recommendation_type, p.needs_player_attention, p.computed_rating, p.mpeg4_frame_rate, p.mpeg4_profile_level, p.visual_width, p.visual_height, p.external_audit, p.store_item_cost, p.store_item_description, p.store_item_cost_type_id, p.store_item_cost_type_classification, p.device_store_item_cost, p.device_store_item_cost_type_id, p.device_store_item_cost_type_classification, p.store_item_treatment_type_id, p.can_be_searched_by_device, p.adam_id_quality_tier, p.has_artwork, p.derived_from_lossless_format, p.universal_pid, p.purchased_file_type, p.artwork_dominant_color, p.artwork_dominant_color_2, p.artwork_dominant_color_3, p.artwork_dominant_color_4, p.thumbnail_exists, p.voice_memo_is_raw_audio, p.group_id, p.track_count, p.db_index, CAST(p.user_rating as integer) user_rating, z.data_offset, z.PID, l.disabled disabled1, CAST(i.album_id as integer) album_id, i.artwork_count artwork_count1, i.can_be_downsampled, i.checked checked1, i.disabled disabled2, i.has_artwork has_artwork1, i.sort_album_artist sort_album_artist1, i.track_number, i.date_played, i.download_date, i.download_request_time, i.download_task_identifier, i.download_task_state, i.download_task_stop_date, i.external_guid, i.feed_url, i.file_size, i.has_been_played, i.is_compilation_id, i.is_music_show, i.keep_local_require_wifi, i.keep_local_temp, i.keep_local_user_selection, i.liked_state, i.num_times_downsampled, i.playback_position, i.playback_position_sync_id, i.playback_position_utc, i.purchase_history_token, i.residence_server_url, i.resolution, i.skip_count, i.store_item_id, i.sync_id, a1.description_text, a1.extended_data, a1.itunes_extended_data, a1.lyrics, 
		a1.item_pid, l.title, l.year, l.length, l.is_podcast, l.composer, l.extension, ii.external_image_url, ii.thumbnail_size, ii.video_frame_at_time_ms, al.album_artist, al.album_id album_id1, al.album, al.all_compilations, al.has_album_artwork, al.item_album_id, al.season_number album_season_number, al.sort_album album_sort_album, CAST(al.sort_album_artist as integer) album_sort_album_artist, CAST(al.sort_artist as integer) album_sort_artist, CAST(an.default_synopsis as integer) default_synopsis, CAST(an.synopses_key as integer) synopses_key, an.item_pid item_pid1, A.ROWID ROWID1, A.artist_id, A.artist, A.all_compilations all_compilations1, A.album_artist_id, A.album_artist, A.always_skip_during_shuffle, A.artist_name_order, A.content_rating, A.content_rating_level, A.copyright copyright1, A.country_of_origin, A.description, A.description_escape_key, A.description_is_bad, A.display_channel_icon, A.eligible_for_new_download, A.exclude_from_iWAA, A.external_copyright, A.external_publisher_identifier, A.external_publisher_owned, A.external_studio_video, A.external_subscrn_price, A.external_url, A.fan_club_url, A.feed_url feed_url1, A.grouping_key, A.has_image, A.has_video, A.homepage_url, A.is_compilation, A.is_component, A.keep_local, A.keep_local_wifi, A.kind, A.original_release_date, A.raw_order, A.release_date, A.season_pass, A.season_support, A.season_count_server, A.subscribe, A.subscription_id, A.track_count track_count1, ar.display_version, CAST(ar.platform as integer), ar.pricing_type, ar.subscription_store_sync_status, ar.trial_duration, ar.version_string, al2.item_album_id item_album_id1, CAST(al2.subscription_store_sync_status as integer), al2.upsell_offers, au.artist artist1, au.artist_id artist_id1, au.artist_sort_name, au.copyright copyright2, au.display_version display_version1, au.eligible_for_new_download eligible_for_new_download1, au.exclude_from_iWAA exclude_from_iWAA1, au.external_copyright external_copyright2, au.external_studio_video external_studio_video1, au.external_subscrn_price external_subscrn_price1, au.external_url external_url1, au.feed_url feed_url2, au.is_compilation is_compilation1, au.keep_local keep_local1, au.keep_local_wifi keep_local_wifi1, g.category_id category_id1, g.category_id_2, g.disabled disabled3, g.genius_id genius_id1, g.genre, g.in_my_library, g.item_global_id, g.media_kind media_kind1, g.parental_advisory, g.parental_advisory_id, g.store_matched_status, g.store_matched_status_creation_tick_count, g.store_matched_status_mask, g.store_matched_status_version, g.store_saga_id, g.store_sort_index, g.subscription_saga_id, g.subscription_sort_index, CAST(ge.genius_identifier as integer), CAST(ge.genius_release_blob as integer), ge.genius_resource_version, g1.copyright copyright3, g1.store_item_id store_item_id1, g1.sync_id sync_id1, gic.data_length icon_data_length, gic.drm_key_id, gic.file_offset, gic.format_version, gic.media_type_for_display, gic.play_cost_bonus, gic.rental_play_cost_bonus, gic.resolution resolution1, gic.sensitive_content, gic.size size1, gic.status status4, hls.key_type, hls.sub_group_id, hls.variant_id, CAST(l3.disabled as integer), CAST(si.height as integer), CAST(si.offset_x_percent as integer), CAST(si.offset_y_percent as integer), CAST(si.play_cost_bonus as integer), CAST(si.rental_play_cost_bonus as integer), CAST(si.scale_factor as integer), CAST(si.size as integer), CAST(si.status as integer), CAST(si.width as integer), s.derived_kind, s.disabled disabled4, s.download_protected
	FROM item_store p left join base_location z on p.base_location_id=CAST(z.ROWID as integer) left join item l on p.item_pid=CAST(l.item_pid as integer) left join item_album i on l.item_album_id=CAST(i.item_album_id as integer) left join item_extra a1 on l.extra_id=CAST(a1.id as integer) left join item_image ii on l.artwork_image_id=CAST(ii.item_image_id as integer) left join item_album al on l.item_album_id=CAST(al.item_album_id as integer) left join item_artist an on l.item_artist_id=CAST(an.item_artist_id as integer)  left join best_artist_sort A on l.base_item_artist_id=CAST(A.ROWID as integer) left join item_store_pending_attributes ar on p.item_pid=CAST(ar.item_pid as integer) left join item_store_album al2 on l.item_album_id=CAST(al2.item_album_id as integer) left join item_store_artist au on l.item_artist_id=CAST(au.item_artist_id as integer) left join item_global_flags g on l.item_global_id=CAST(g.item_global_id as integer) left join item_extra_genius ge on l.extra_id=CAST(ge.id as integer) left join item_gapless_info g1 on l.extra_id=CAST(g1.extra_id as integer) left join item_image_chunk gic on l.artwork_image_id=CAST(gic.item_image_id as integer) left join item_hls_info hls on l.extra_id=CAST(hls.extra_id as integer) left join item_global_flags l3 on l.item_global_id=CAST(l3.item_global_id as integer) left join item_store_si si on p.item_pid=CAST(si.item_pid as integer) left join item_derived s  on p.item_pid=s.item_pid  WHERE g.disabled!=1 AND l.disabled!=1  AND l.base_location_id!=37 AND l.media_type & 42 = 0  ORDER BY (CASE WHEN A.ROWID IS NOT NULL THEN A.artist_name_order ELSE 1 END), LOWER(CASE WHEN A.ROWID IS NOT NULL THEN A.sort_name ELSE CASE WHEN LOWER(l.title) GLOB '[a-z]*' THEN l.title ELSE ifnull(a1.location_escape_key, x'ffffffff') END END), CASE WHEN A.ROWID IS NOT NULL THEN A.sort_name ELSE CASE WHEN LOWER(l.title) GLOB '[a-z]*' THEN l.title ELSE ifnull(a1.location_escape_key, x'ffffffff') END END, p.size;";

			// From version 600 up, the three item_image columns are removed from the select list,
			// but the item_image join stays. The search text must match the query exactly,
			// including the leading comma and single spaces; otherwise Replace changes nothing and
			// the columns stay in the query.
			if (_iPod.FileSystem.VersionNumber >= 600)
			{
				aStrSQL = aStrSQL.Replace(", ii.external_image_url, ii.thumbnail_size, ii.video_frame_at_time_ms", string.Empty);
			}

			using (DataTable dataTable = SQLiteClass3.ExecuteSQL(aStrSQL, _libraryConnection))
			{
				if (dataTable != null)
				{
					if (dataTable.Rows.Count > 0)
					{
						retVal = true;

						// Left joins can return several rows for one pid, for example when more
						// than one joined row matches. Only the first row builds a Track, and a
						// pid already present from an earlier load is skipped too.
						foreach (DataRow dr in dataTable.Rows)
						{
							long id = 0;
							// -1 is the fallback when media_kind is null. It reaches the default
							// branch of the switch below and is cast to MediaType.
							int categoryType = -1;
							id = Common.GetValue<long>(dr["pid"], 0);
							categoryType = Common.GetValue<int>(dr["media_kind"], -1);

							Track track = _iPod.Tracks.FindByDBId(id);

							if (track != null)
							{
								continue;
							}

							track = new Track();
							track.InitWithoutNewTrackData(_iPod);

							track.DBId = id;

							track.DiscNumber = Common.GetValue<int>(dr["disc_number"], 0);
							track.TrackNumber = Common.GetValue<int>(dr["track_number"], 0);

							// Set the track properties.
							track.Title = Common.GetValue<string>(dr["title"], string.Empty);

							track.DiscCount = Common.GetValue<int>(dr["track_count1"], 0);
							track.TrackCount = Common.GetValue<int>(dr["track_count"], 0);

							track.ArtworkIdLink = Common.GetValue<uint>(dr["album_id"], 0);

							// Set the track properties.
							track.DateAdded = new IPodDateTime(Common.GetValue<uint>(dr["date_added"], 0));

							track.FileSize = new IPodTrackSize(Common.GetValue<uint>(dr["file_size"], 0));

							track.DateLastModified = new IPodDateTime(Common.GetValue<uint>(dr["date_modified"], 0));
							track.Year = Common.GetValue<int>(dr["year"], 0);

							// Read from the remember_bookmark column of item_store.
							track.RememberPlaybackPosition = Common.GetValue<bool>(dr["remember_bookmark"], false);


							// exclude_from_shuffle is read only below version 600. From 600 up,
							// SkipWhenShuffling is left as the new Track has it.
							if (_iPod.FileSystem.VersionNumber < 600)
							{
								track.SkipWhenShuffling = Common.GetValue<bool>(dr["exclude_from_shuffle"], false);
							}

							track.Length = new IPodTrackLength(Common.GetValue<int>(dr["length"], 0));

							track.BPM = Common.GetValue<short>(dr["bpm"], 0);

							track.DescriptionText = Common.GetValue<string>(dr["description_text"], string.Empty);

							track.Comment = Common.GetValue<string>(dr["comment"], string.Empty);

							track.PodcastFlag = Common.GetValue<bool>(dr["is_podcast"], false);

							track.SampleRate = Common.GetValue<int>(dr["sample_rate"], 0);

							track.Bitrate = Common.GetValue<int>(dr["bit_rate"], 0);

							track.Artist = Common.GetValue<string>(dr["artist"], string.Empty);
							track.Album = Common.GetValue<string>(dr["album"], string.Empty);
							track.AlbumArtist = Common.GetValue<string>(dr["album_artist"], string.Empty);
							track.Composer = Common.GetValue<string>(dr["composer"], string.Empty);
							track.Genre = Common.GetValue<string>(dr["genre"], string.Empty);

							// The lyrics text is not stored on the track. It only decides
							// HasLyrics: any non-empty text makes it true.
							string lyrics = Common.GetValue<string>(dr["lyrics"], string.Empty);
							track.HasLyrics = !string.IsNullOrEmpty(lyrics);

							string extension = Common.GetValue<string>(dr["extension"], string.Empty);
							string location = Common.GetValue<string>(dr["location"], string.Empty);

							// Leading slashes are trimmed from each part, and the two parts are
							// joined with a colon. For example, location "/F12" and extension
							// "XYZW.m4a" give "F12:XYZW.m4a".
							track.FilePath = string.Format(@"{0}:{1}", location.TrimStart(new char[] { '/' }), extension.TrimStart(new char[] { '/' }));

							// The listed media_kind values are mapped to named types. Any other
							// value is cast straight to MediaType, so media_kind 1 becomes
							// (MediaType)1.
							switch (categoryType)
							{
								case 2:
									track.MediaType = MediaType.AudioBook;
									break;

								case 4:
									track.MediaType = MediaType.Podcast;
									break;

								// For media_kind 8, the extension decides the type: one ending in
								// m4p, in any letter case, gives AudioBook, and any other gives
								// Audio.
								case 8:
									if (!extension.EndsWith(@"m4p", StringComparison.OrdinalIgnoreCase))
									{
										track.MediaType = MediaType.Audio;
									}
									else
									{
										track.MediaType = MediaType.AudioBook;
									}
									break;

								case 256:
									track.MediaType = MediaType.VideoPodcast;
									break;
								case 512:
									track.MediaType = MediaType.TVShow;
									break;
								case 1032:
									track.MediaType = MediaType.MusicVideo;
									break;
								case 2048:
									track.MediaType = MediaType.Video;
									break;

								// Two different media_kind values, 6144 and 4352, both map to
								// iTunesU.
								case 6144:
									track.MediaType = MediaType.iTunesU;
									break;

								case 4352:
									track.MediaType = MediaType.iTunesU;
									break;
								default:
									track.MediaType = (MediaType)categoryType;
									break;
							}

							// Podcast types force PodcastFlag to true, overriding is_podcast.
							// Other types keep the is_podcast value set earlier.
							if (track.MediaType == MediaType.Podcast || track.MediaType == MediaType.VideoPodcast)
							{
								track.PodcastFlag = true;
							}

							// The check uses the untrimmed strings, and only when location and
							// extension are both empty is the track added with OperationType.Del.
							// A location of just "/" counts as non-empty.
							if (string.IsNullOrEmpty(location + extension))
							{
								_iPod.Tracks.Add(track, OperationType.Del);
							}
							else
							{
								_iPod.Tracks.Add(track, OperationType.None);
							}
						}
					}
				}
			}
			return retVal;
		}




		/// <summary>
		/// Runs only when Reload is given blnUpdate = true. Of the ten columns selected, four are
		/// copied into ITunesDB: pid_base goes to SetDatabaseVersion, and two values are narrowed
		/// to short. Exceptions are logged and do not stop Reload.
		/// </summary>
		private void UpdateDatabase()
		{
			try
			{
				string aStrSQL = "select last_uid, pid_base, target_track_position, target_track_pid, model_id, crossfade_gain_offset, volume_normalization_energy, default_volume_normalization, track_count_for_shuffle, jump_table_entries from library;";

				using (DataTable dataTable = SQLiteClass3.ExecuteSQL(aStrSQL, _libraryConnection))
				{
					if (dataTable != null)
					{
						// Only the first row is used. If the table has more rows, the rest are
						// ignored, and an empty table leaves ITunesDB unchanged.
						if (dataTable.Rows.Count >= 1)
						{
							DataRow dr = dataTable.Rows[0];

							_iPod.ITunesDB.SetDatabaseVersion(Common.GetValue<long>(dr["pid_base"], 0));
							_iPod.ITunesDB.SetFirstTargetTrackPosition(Common.GetValue<long>(dr["target_track_position"], 0));
							_iPod.ITunesDB.SetNumberOfTrackForShuffle(Common.GetValue<short>(dr["track_count_for_shuffle"], 0));

							_iPod.ITunesDB.SetPlaycountID(Common.GetValue<short>(dr["jump_table_entries"], 0));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.Log(@"Load Playlists From Database failed : " + ex.Message);
			}
		}
	}

	/// <summary>
	/// A store of information about an artwork file and wher in the file the artwork is stored. This class is used to
	/// map an ArtworkID to a file name and wher in that file the artwork is.
	/// </summary>
	public class ArtworkInfo
	{

		/// <summary>
		/// Shared variables.
		/// </summary>
		private long _cacheID; //the artwork id.

		// The width of the artwork.
		private int _width;

		// The height of the artwork.
		private int _height;

		// The originX of the artwork.
		private int _originX;

		// The originY of the artwork.
		private int _originY;

		// The ArtworkFormat that is associated with the image.
		private SharePodLib.Parsers.Artwork.FormatID _formatId;

		// The length of the image in bytes
		private long _length;

		//  The offset of the image in the container file
		private long _offset;

		/// <summary>
		/// Bytes stored after the image. LoadInfo adds this to Offset and Length to get the row's
		/// end position for _maxOffset.
		/// </summary>
		private long _extraLength;

		// the path to the image.
		private string _imagePath = string.Empty;

		/// <summary>
		/// Class constructor.
		/// </summary>
		public ArtworkInfo()
		{
		}

		/// <summary>
		/// The ArtworkID.
		/// </summary>
		public long CacheID
		{
			// Used as the _dictInfos key and, in hex, as the first part of ImagePath.
			get { return _cacheID; }
			set { _cacheID = value; }
		}

		/// <summary>
		/// The width of the artwork.
		/// </summary>
		public int Width
		{
			// Width, Height, OriginX and OriginY can only be set. LoadInfo sets them only for
			// version numbers below 600.
			set { _width = value; }
		}

		/// <summary>
		/// The height of the artwork.
		/// </summary>
		public int Height
		{
			set { _height = value; }
		}

		/// <summary>
		/// The originX of the artwork.
		/// </summary>
		public int OriginX
		{
			set { _originX = value; }
		}

		/// <summary>
		/// The OriginY of the artwork.
		/// </summary>
		public int OriginY
		{
			set { _originY = value; }
		}

		/// <summary>
		/// Sets the ArtworkFormat that is associated with the image.
		/// </summary>
		public FormatID FormatID
		{
			// LoadInfo stores the album_id column here, and its int value is the last part of
			// ImagePath.
			get { return _formatId; }

			set
			{
				_formatId = value;
			}
		}

		/// <summary>
		/// Gets the length of the image in bytes
		/// </summary>
		public long Length
		{
			get { return _length; }
			set { _length = value; }
		}

		/// <summary>
		/// Gets the offset of the image in the container file
		/// </summary>
		public long Offset
		{
			// Position of the image's first byte in its container. LoadInfo uses it both in
			// ImagePath and in the end-position sum.
			get { return _offset; }
			set { _offset = value; }
		}

		/// <summary>
		/// Gets the length of the extra data stored after the image.
		/// </summary>
		public long ExtraLength
		{
			get { return _extraLength; }
			set { _extraLength = value; }
		}

		/// <summary>
		/// Sets the path to the image.
		/// </summary>
		public string ImagePath
		{
			// Write-only. LoadInfo builds the value in the form F{hex cache
			// id}_{offset}_{format}.ithmb.
			set { _imagePath = value; }
		}

	}
}
