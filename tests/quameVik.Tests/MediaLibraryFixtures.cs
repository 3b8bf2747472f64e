/*
 * Creates SQLite media library files for each reader version from one set of fixture tracks and
 * one playlist. Build chooses the writer by version and returns the file paths, and Write empties
 * the target, opens a System.Data.SQLite connection and hands it to that writer. Each writer
 * declares tables with "table: columns" specs through Tables and fills them with Insert, which
 * binds values as numbered parameters in the order the column names are given. Track pids double
 * as album, artist and other keys, so rows join one-to-one; playlist members are stored as link
 * rows or as blobs of packed 8-byte ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;

/// <summary>
/// The phone's SQLite media library as each reader reads it: for a VersionNumber, Build writes a
/// small library with the tables and columns that the reader's own SQL reads (three tracks, the
/// playlist "Road Trip" holding the first and the third, and one row the reader checks and
/// skips), under the phone's media folder at the path the reader downloads it from.
/// 400-499 SqliteMedia: iTunes_Control/iTunesLibrary and iTunes_Control/iTunesLibraryLocations.
/// 500 and up: iTunes_Control/MediaLibrary.sqlitedb (SqliteMediaLibrary below 700, _7x below 800
/// (Get_Tracks_7X below 710, Get_Tracks_71X from 710), then _10x, whose 8x tracks come from
/// item_store below 840 and from item from 840).
/// </summary>
public static class MediaLibraryFixtures
{
    /// <summary>
    /// One track's values, reused by every writer; the skipped rows set only Pid and sometimes
    /// Title, so their other fields are null or zero and are written as NULL or 0.
    /// </summary>
    public class FixtureTrack
    {
        public long Pid;
        public string Title, Artist, Album;
        public int LengthMs;
        public uint Size;
    }

    /// <summary>
    /// Pids 101 to 103; the writers use Pid − 100 as the track number, numbering them 1, 2 and 3
    /// out of a track count of 3.
    /// </summary>
    public static readonly FixtureTrack[] Tracks =
    {
        new FixtureTrack { Pid = 101, Title = "Morning Light", Artist = "Anna Berg", Album = "First Light", LengthMs = 215000, Size = 4300000 },
        new FixtureTrack { Pid = 102, Title = "Blue Harbour", Artist = "Anna Berg", Album = "First Light", LengthMs = 187000, Size = 3800000 },
        new FixtureTrack { Pid = 103, Title = "Night Train", Artist = "Carl Dahl", Album = "Late Lines", LengthMs = 242000, Size = 5100000 },
    };

    public const string PlaylistName = "Road Trip";
    /// <summary>
    /// The playlist's key in each layout: container s_pk, item_playlist_master rowid, island_list
    /// list_id or base_container_pid.
    /// </summary>
    public const long PlaylistId = 501;
    /// <summary>Pids of the playlist's tracks, in order.</summary>
    public static readonly long[] PlaylistPids = { 101, 103 };

    /// <summary>
    /// The row each reader checks and skips: below 500 a location row of no track; 500-699 a
    /// disabled track; 700-799 a playlist entry whose packed ids are not whole 8-byte ids; 800-839
    /// a track with no location (not added); from 840 that track is added as deleted (see also
    /// NoTrackPid).
    /// </summary>
    public const long SkippedPid = 109;
    /// <summary>From 800, a playlist entry (base_container_item) whose pid names no track.</summary>
    public const long NoTrackPid = 1109;

    /// <summary>
    /// Writes the library files for this version; returns their paths. mediaFolder is the local
    /// folder that stands for the root of the phone paths iPath builds ("/Media" from firmware 113,
    /// "/ROOT" below), so the readers' {iTunesControlFolder}/... is mediaFolder/iTunes_Control/...
    /// </summary>
    public static string[] Build(string mediaFolder, int versionNumber)
    {
        // CreateDirectory does nothing when the folder exists, so Build can run again on the same
        // media folder.
        string control = Path.Combine(mediaFolder, "iTunes_Control");
        Directory.CreateDirectory(control);
        // Below 500 the library is two files, tracks and playlists in one and file locations in
        // the other; from 500 a single file holds everything.
        if (versionNumber < 500)
        {
            string library = Path.Combine(control, "iTunesLibrary");
            string locations = Path.Combine(control, "iTunesLibraryLocations");
            Write(library, Library4x);
            Write(locations, Locations4x);
            return new[] { library, locations };
        }
        string mediaLibrary = Path.Combine(control, "MediaLibrary.sqlitedb");
        // For example 650 gives Library5x, 705 and 710 both give Library7x with different artwork
        // tables, 839 gives Library8x on item_store and 840 gives it on item.
        if (versionNumber < 700)
            Write(mediaLibrary, Library5x);
        else if (versionNumber < 800)
            Write(mediaLibrary, conn => Library7x(conn, versionNumber));
        else
            Write(mediaLibrary, conn => Library8x(conn, versionNumber));
        return new[] { mediaLibrary };
    }

    private static void Write(string path, Action<SQLiteConnection> fill)
    {
        // Deleting first lets the writer run CREATE TABLE on an empty file; on an old file it
        // would fail on tables that already exist.
        File.Delete(path);
        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + path))
        {
            conn.Open();
            // Disposing the connection once the writer returns closes the file.
            fill(conn);
        }
    }

    /// <summary>"table: column column ..." each; columns without a type, as the readers take any.</summary>
    private static void Tables(SQLiteConnection conn, params string[] specs)
    {
        // For "genre: genre_id genre" this runs CREATE TABLE genre (genre_id, genre); SQLite
        // accepts columns without a type. Only parts[1] is read after the colon, so a spec needs
        // exactly one colon.
        foreach (string spec in specs)
        {
            string[] parts = spec.Split(':');
            Execute(conn, "CREATE TABLE " + parts[0] + " (" + string.Join(", ", Columns(parts[1])) + ")");
        }
    }

    private static void Insert(SQLiteConnection conn, string table, string columns, params object[] values)
    {
        // Parameters are named @p0, @p1 and on by position, so there is one value per column name,
        // in the same order; the names need not follow the table's declared order.
        string[] names = Columns(columns);
        Execute(conn, "INSERT INTO " + table + " (" + string.Join(", ", names) + ") VALUES ("
            + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", values);
    }

    private static string[] Columns(string columns)
    {
        // Splitting on spaces with RemoveEmptyEntries drops the blank left after the colon and any
        // doubled spaces.
        return columns.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static void Execute(SQLiteConnection conn, string sql, params object[] values)
    {
        using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
        {
            // Names match the @p placeholders; null is bound as DBNull.Value so SQLite stores
            // NULL, as happens for the skipped tracks' unset fields.
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Pids packed as 8-byte little-endian ids, as the playlist blobs hold them.</summary>
    private static byte[] Packed(params long[] pids)
    {
        // BitConverter writes each long in the machine's byte order; on a little-endian machine
        // Packed(101, 103) gives 16 bytes, 101 as 0x65 followed by seven zero bytes, then 103 in
        // the same way.
        return pids.SelectMany(BitConverter.GetBytes).ToArray();
    }

    private static void Library4x(SQLiteConnection conn)
    {
        // Every track gets one row in each per-track table, keyed by its own pid, so stats,
        // extras, artist and album join one-to-one.
        Tables(conn,
            "_iTunes_Library: pid operation_id major_ver minor_ver",
            "file_type_m: s_pk description",
            "item_stats: item_pid item_artist_pid album_pid series_pid date_modified year bpm",
            "item_extra: item_pid title total_time_ms comment description_long composer bitrate sample_rate track_count track_number disc_count disc_number",
            "item: item_pid media_type artwork_pid",
            "item_artist: item_artist_pid artist",
            "album: album_pid album album_artist",
            "genre_map: item_pid genre_id",
            "genre: genre_id genre",
            "series: series_pid",
            "container: s_pk name master_flag special_playlist_kind",
            "container_item_item: s_pk item_pid");
        Insert(conn, "_iTunes_Library", "pid operation_id major_ver minor_ver", 7001L, 12L, 1, 2);
        Insert(conn, "file_type_m", "s_pk description", 1L, "MPEG audio file");
        Insert(conn, "genre", "genre_id genre", 1L, "Pop");
        // Each track points at series_pid 0 below, so this one row meets that link.
        Insert(conn, "series", "series_pid", 0L);
        foreach (FixtureTrack t in Tracks)
        {
            // 3500000000 is written as uint because it exceeds int.MaxValue; the same value fills
            // the date columns in every writer.
            Insert(conn, "item_stats", "item_pid item_artist_pid album_pid series_pid date_modified year bpm", t.Pid, t.Pid, t.Pid, 0L, 3500000000u, 2010, 120);
            // Track number Pid − 100 and a track count of 3; comment, composer, bitrate and
            // sample_rate stay NULL.
            Insert(conn, "item_extra", "item_pid title total_time_ms track_number track_count disc_number disc_count", t.Pid, t.Title, t.LengthMs, (int)(t.Pid - 100), 3, 1, 1);
            Insert(conn, "item", "item_pid media_type artwork_pid", t.Pid, 1, 0L);
            Insert(conn, "item_artist", "item_artist_pid artist", t.Pid, t.Artist);
            Insert(conn, "album", "album_pid album album_artist", t.Pid, t.Album, t.Artist);
            // All tracks share genre 1, the single Pop row.
            Insert(conn, "genre_map", "item_pid genre_id", t.Pid, 1L);
        }
        // One container for the playlist, then one link row per member in PlaylistPids order, 101
        // then 103.
        Insert(conn, "container", "s_pk name master_flag special_playlist_kind", PlaylistId, PlaylistName, 0, 0);
        foreach (long pid in PlaylistPids)
            Insert(conn, "container_item_item", "s_pk item_pid", PlaylistId, pid);
    }

    private static void Locations4x(SQLiteConnection conn)
    {
        Tables(conn, "location: item_pid extension kind_id date_added file_size location");
        // The extra FixtureTrack has only SkippedPid set, so its location row has file size 0 and
        // no item rows in the other file.
        foreach (FixtureTrack t in Tracks.Concat(new[] { new FixtureTrack { Pid = SkippedPid } }))
            Insert(conn, "location", "item_pid extension kind_id date_added file_size location",
                t.Pid, "F" + t.Pid + ".mp3", 1L, 3500000000u, t.Size, "/iTunes_Control/Music/F00");
    }

    /// <summary>
    /// title, year, length, is_podcast, composer and extension are read by Get_Tracks but not
    /// selected by its query; they stand in item (alias l), which its ORDER BY reads title from.
    /// </summary>
    /// <remarks>item.media_type is 1: the query keeps only rows whose media_type has none of the bits 42.</remarks>
    private static void Library5x(SQLiteConnection conn)
    {
        Tables(conn,
            "item_store: pid url artwork_count avg_bit_rate bit_rate bpm category_id checked comment copyright date_added date_modified disc_number disabled drm_version_number episode_number_string episode_sort_id explicit_flag extended_content_rating file_type genius_id genre_id has_lyrics item_user_category_id last_played_time_for_bookmark location_kind_id location media_kind movie_flag part_of_gapless_album mhii_link package_pid pending_purge pending_reset play_count_recent play_count_user remember_bookmark remote_media_server_id remote_service_id remote_url_hash sample_rate sample_rate_2 sb_no_generate sb_pid series_id show_composer_now size sort_album sort_album_artist sort_artist sort_composer sort_genre sort_name sort_series_name start_time_ms stop_time_ms season_number sb_no_generate_exp_date sort_name_fallback sync_in_my_library date_released keep_local disable_podcast_icon_caching store_extra_data exclude_from_shuffle download_complete explicit_choice explicit_choice_user_identifier bookmarkable audible_aax_id audible_codec_info audible_journal_id audible_quality_setting audible_time_at_cancel explicit_choice_date_utc upgrading_to_lower_quality_version is_current_video season_recommendation_type needs_player_attention computed_rating mpeg4_frame_rate mpeg4_profile_level visual_width visual_height external_audit store_item_cost store_item_description store_item_cost_type_id store_item_cost_type_classification device_store_item_cost device_store_item_cost_type_id device_store_item_cost_type_classification store_item_treatment_type_id can_be_searched_by_device adam_id_quality_tier has_artwork derived_from_lossless_format universal_pid purchased_file_type artwork_dominant_color artwork_dominant_color_2 artwork_dominant_color_3 artwork_dominant_color_4 thumbnail_exists voice_memo_is_raw_audio group_id track_count db_index user_rating base_location_id item_pid",
            "base_location: data_offset PID",
            "item: item_pid disabled item_album_id extra_id artwork_image_id item_artist_id base_item_artist_id item_global_id base_location_id media_type in_my_library title year length is_podcast composer extension",
            "item_album: item_album_id album_id artwork_count can_be_downsampled checked disabled has_artwork sort_album_artist track_number date_played download_date download_request_time download_task_identifier download_task_state download_task_stop_date external_guid feed_url file_size has_been_played is_compilation_id is_music_show keep_local_require_wifi keep_local_temp keep_local_user_selection liked_state num_times_downsampled playback_position playback_position_sync_id playback_position_utc purchase_history_token residence_server_url resolution skip_count store_item_id sync_id album_artist album all_compilations has_album_artwork season_number sort_album sort_artist",
            "item_extra: id item_pid description_text extended_data itunes_extended_data lyrics location_escape_key",
            "item_image: item_image_id external_image_url thumbnail_size video_frame_at_time_ms",
            "item_artist: item_artist_id item_pid default_synopsis synopses_key",
            "best_artist_sort: artist_id artist all_compilations album_artist_id album_artist always_skip_during_shuffle artist_name_order content_rating content_rating_level copyright country_of_origin description description_escape_key description_is_bad display_channel_icon eligible_for_new_download exclude_from_iWAA external_copyright external_publisher_identifier external_publisher_owned external_studio_video external_subscrn_price external_url fan_club_url feed_url grouping_key has_image has_video homepage_url is_compilation is_component keep_local keep_local_wifi kind original_release_date raw_order release_date season_pass season_support season_count_server subscribe subscription_id track_count sort_name",
            "item_store_pending_attributes: item_pid display_version platform pricing_type subscription_store_sync_status trial_duration version_string",
            "item_store_album: item_album_id subscription_store_sync_status upsell_offers",
            "item_store_artist: item_artist_id artist artist_id artist_sort_name copyright display_version eligible_for_new_download exclude_from_iWAA external_copyright external_studio_video external_subscrn_price external_url feed_url is_compilation keep_local keep_local_wifi",
            "item_global_flags: item_global_id category_id category_id_2 disabled genius_id genre in_my_library media_kind parental_advisory parental_advisory_id store_matched_status store_matched_status_creation_tick_count store_matched_status_mask store_matched_status_version store_saga_id store_sort_index subscription_saga_id subscription_sort_index",
            "item_extra_genius: id genius_identifier genius_release_blob genius_resource_version",
            "item_gapless_info: extra_id copyright store_item_id sync_id",
            "item_image_chunk: item_image_id data_length drm_key_id file_offset format_version media_type_for_display play_cost_bonus rental_play_cost_bonus resolution sensitive_content size status",
            "item_hls_info: extra_id key_type sub_group_id variant_id",
            "item_store_si: item_pid height offset_x_percent offset_y_percent play_cost_bonus rental_play_cost_bonus scale_factor size status width",
            "item_derived: item_pid derived_kind disabled download_protected",
            "item_playlist_items: item_playlist_items_id item_playlist_id representative_item_pid shuffle_item_order item_playlist_master_id item_playlist_master_id2 item_pid container_pos",
            "item_playlist_master: title description master_flag smart_info represented_pid container_pid repaired distinguished_type_id storage_version sync_id play_count_user play_count_recent skip_count_user skip_count_recent play_date_utc skip_date last_played_date_for_bookmark",
            "item_container: item_pid",
            Artwork);
        // The header goes into the same file as the tracks.
        Header(conn);
        // SkippedPid joins the loop with a title; its artist and album stay null and are written
        // as NULL.
        foreach (FixtureTrack t in Tracks.Concat(new[] { new FixtureTrack { Pid = SkippedPid, Title = "Disabled" } }))
        {
            // Only the skipped track gets disabled = 1, written to both item and
            // item_global_flags.
            int disabled = t.Pid == SkippedPid ? 1 : 0;
            // Every track shares one relative folder in location; comment is an empty string, not
            // NULL.
            Insert(conn, "item_store", "item_pid pid media_kind location date_added date_modified disc_number sample_rate bit_rate bpm comment track_count",
                t.Pid, t.Pid, 8, "iTunes_Control/Music/F00", 3500000000u, 3500000000u, 1, 44100, 256, 120, "", 3);
            // item_album_id, base_item_artist_id and item_global_id all equal the pid, the key of
            // the matching item_album, best_artist_sort and item_global_flags rows; the file name
            // goes in extension and the length in length.
            Insert(conn, "item", "item_pid disabled item_album_id base_item_artist_id item_global_id base_location_id media_type in_my_library title year length is_podcast composer extension",
                t.Pid, disabled, t.Pid, t.Pid, t.Pid, 0L, 1, 1, t.Title, 2010, t.LengthMs, 0, "", "F" + t.Pid + ".mp3");
            Insert(conn, "item_album", "item_album_id track_number file_size album album_artist", t.Pid, (int)(t.Pid - 100), t.Size, t.Album, t.Artist);
            // rowid is SQLite's built-in row key, so it can be set although the table does not
            // declare it; here it equals the pid that base_item_artist_id holds.
            Insert(conn, "best_artist_sort", "rowid artist track_count sort_name artist_name_order", t.Pid, t.Artist, 1, t.Artist, 1);
            Insert(conn, "item_global_flags", "item_global_id disabled genre in_my_library", t.Pid, disabled, "Pop", 1);
        }
        // The playlist row takes PlaylistId as its rowid.
        Insert(conn, "item_playlist_master", "rowid title distinguished_type_id storage_version", PlaylistId, PlaylistName, 0, 0);
        // Both members sit in one row as a 16-byte blob, linked to the playlist through
        // item_playlist_master_id.
        Insert(conn, "item_playlist_items", "item_playlist_master_id item_pid container_pos", PlaylistId, Packed(PlaylistPids), 0);
    }

    /// <summary>
    /// Shared artwork spec: Library5x declares it as it is, and Library7x below 710 adds an
    /// item_pid column.
    /// </summary>
    private const string Artwork = "artwork: cache_id album_id data_length data_offset extra_data_length width height vertical_padding horizontal_padding";

    /// <summary>The library header that SqliteMediaLibrary's UpdateDatabase reads (from 500).</summary>
    private static void Header(SQLiteConnection conn)
    {
        Tables(conn, "library: last_uid pid_base target_track_position target_track_pid model_id crossfade_gain_offset volume_normalization_energy default_volume_normalization track_count_for_shuffle jump_table_entries");
        // Only the named columns get values; target_track_pid, model_id and the crossfade and
        // volume columns stay NULL.
        Insert(conn, "library", "last_uid pid_base target_track_position track_count_for_shuffle jump_table_entries", 200L, 7001L, 0L, 3, 0);
    }

    private static void Library7x(SQLiteConnection conn, int versionNumber)
    {
        Header(conn);
        Tables(conn,
            "item: item_pid album_pid disc_number track_number title artwork_cache_id artist extername bpm date_added extendtype file_size date_modified year total_time_ms start_time_ms genre remember_bookmark exclude_from_shuffle stop_time_ms description lyrics comments sample_rate bitrate composer season_number episode_id in_itunes_u file_folder_name file_name category host_extendtype",
            "mhit_meta: item_pid",
            "mhit_item_stats: item_pid media_meta_pid rating",
            "album: album_pid album album_artist tracksCount disksCount",
            "media_meta: pid ge_ext_specific_data_pid ti_ext_specific_data_pid",
            "ext_specific_data: pid tv_show",
            "list_item: list_group_pid item_pid",
            "island_list_ref: pid target_pid island_list_pid",
            "island_list: pid list_id list_name list_user_data visibility distinguished_kind",
            "island_user: island_list_pid_ref island_id");
        // SqliteMediaLibrary's LoadInfo reads artwork; Get_Tracks_7X joins it on item_pid.
        Tables(conn, versionNumber < 710 ? Artwork + " item_pid" : Artwork);
        foreach (FixtureTrack t in Tracks)
        {
            // rowid and album_pid equal the pid; the length goes in total_time_ms, and lyrics,
            // composer and the other unnamed columns stay NULL.
            Insert(conn, "item", "rowid item_pid album_pid disc_number track_number title artist genre year total_time_ms file_size date_added date_modified sample_rate bitrate category file_folder_name file_name",
                t.Pid, t.Pid, t.Pid, 1, (int)(t.Pid - 100), t.Title, t.Artist, "Pop", 2010, t.LengthMs, t.Size, 3500000000u, 3500000000u, 44100, 256, 8, "F00", "F" + t.Pid + ".mp3");
            // One album row per track, each giving 3 tracks on 1 disc.
            Insert(conn, "album", "album_pid album album_artist tracksCount disksCount", t.Pid, t.Album, t.Artist, 3, 1);
        }
        // island_user's island_list_pid_ref, island_list's pid, island_list_ref's three pids and
        // list_item's list_group_pid are all 1, so these rows form one list with list_id
        // PlaylistId and name PlaylistName.
        Insert(conn, "island_user", "island_list_pid_ref island_id", 1L, 0L);
        Insert(conn, "island_list", "pid list_id list_name distinguished_kind", 1L, PlaylistId, PlaylistName, 0);
        Insert(conn, "island_list_ref", "pid target_pid island_list_pid", 1L, 1L, 1L);
        // Two whole 8-byte ids make a 16-byte member blob.
        Insert(conn, "list_item", "list_group_pid item_pid", 1L, Packed(PlaylistPids));
        // Eight bytes of SkippedPid plus four zero bytes make 12, not a multiple of 8.
        Insert(conn, "list_item", "list_group_pid item_pid", 1L, Packed(SkippedPid).Concat(new byte[4]).ToArray());
    }

    private static void Library8x(SQLiteConnection conn, int versionNumber)
    {
        Header(conn);
        // One name serves both CREATE and INSERT: from 840 the tracks live in item, below that in
        // item_store.
        string tracks = versionNumber >= 840 ? "item" : "item_store";
        // Declared once for the track table; the insert below fills only a subset.
        string trackColumns = "item_pid item_artist_pid album_pid album_artist_pid genre_id media_type media_kind disc_count disc_number date_modified relative_volume rating remember_bookmark bpm due_date composer_sort album_sort album_artist_sort sort_artist sort_name title comment description_long sample_rate year copyright bitrate file_size date_added track_number track_count composer";
        Tables(conn,
            tracks + ": " + trackColumns,
            "location: item_pid base_location_id path",
            "base_location: base_location_id path",
            "item_artist: item_artist_pid artist",
            "item_stats: item_pid sync_id",
            "album: album_pid album",
            "album_artist: album_artist_pid album_artist",
            "genre: genre_id genre",
            "lyrics: item_pid lyrics",
            versionNumber >= 840 ? "item_extra: item_pid artwork_cache_id" : "artwork: entity_pid artwork_cache_id",
            "artwork_properties: artwork_id file_path",
            "base_container: base_container_pid item_pid parent_pid description media_kind is_src_remote is_hidden",
            "base_container_store: base_container_pid",
            "base_container_item: base_container_item_pid base_container_pid item_pid",
            "base_container_item_sort: base_container_item_pid base_container_item_sort");
        // From 840 item_store still exists, with only item_pid and media_kind, and the artwork
        // link is item_extra rather than artwork; neither table gets rows.
        if (versionNumber >= 840)
            Tables(conn, "item_store: item_pid media_kind");
        Insert(conn, "genre", "genre_id genre", 1L, "Pop");
        // Base location 1 holds the folder, and each location row below holds only the file name.
        Insert(conn, "base_location", "base_location_id path", 1L, "iTunes_Control/Music/F00");
        // SkippedPid joins the loop with a title, so it gets a track row and an item_stats row
        // but, through the continue below, no location, artist or album rows.
        foreach (FixtureTrack t in Tracks.Concat(new[] { new FixtureTrack { Pid = SkippedPid, Title = "No Location" } }))
        {
            // rowid and every id column equal the pid, and genre_id 1 is the single Pop row; the
            // track length goes into due_date, as this table declares no other length column.
            Insert(conn, tracks, "rowid item_pid item_artist_pid album_pid album_artist_pid genre_id media_type media_kind disc_number disc_count track_number track_count title due_date file_size year date_added date_modified sample_rate bitrate",
                t.Pid, t.Pid, t.Pid, t.Pid, t.Pid, 1L, 8, 8, 1, 1, (int)(t.Pid - 100), 3, t.Title, t.LengthMs, t.Size, 2010, 3500000000u, 3500000000u, 44100, 256);
            if (versionNumber >= 840)
                Insert(conn, "item_store", "item_pid media_kind", t.Pid, 8);
            Insert(conn, "item_stats", "item_pid sync_id", t.Pid, 0L);
            if (t.Pid == SkippedPid)
                continue;
            Insert(conn, "location", "item_pid base_location_id path", t.Pid, 1L, "F" + t.Pid + ".mp3");
            // The artist is stored with extra characters before and after it, so the stored text
            // differs from the fixture Artist.
            Insert(conn, "item_artist", "item_artist_pid artist", t.Pid, " " + t.Artist + "\u0001 ");
            Insert(conn, "album", "album_pid album", t.Pid, t.Album);
            Insert(conn, "album_artist", "album_artist_pid album_artist", t.Pid, t.Artist);
        }
        Insert(conn, "base_container", "base_container_pid item_pid parent_pid description media_kind is_src_remote is_hidden", PlaylistId, 0L, 0L, PlaylistName, 0, 0, 0);
        Insert(conn, "base_container_store", "base_container_pid", PlaylistId);
        // Members are 101, 103 and NoTrackPid 1109, in that order.
        long[] members = PlaylistPids.Concat(new[] { NoTrackPid }).ToArray();
        for (int i = 0; i < members.Length; i++)
        {
            // Item ids 9000 + i give 9000, 9001 and 9002, and the sort table stores i, so the
            // stored order is 0, 1, 2 as in members.
            Insert(conn, "base_container_item", "base_container_item_pid base_container_pid item_pid", 9000L + i, PlaylistId, members[i]);
            Insert(conn, "base_container_item_sort", "base_container_item_pid base_container_item_sort", 9000L + i, i);
        }
    }
}
