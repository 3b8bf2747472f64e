/*
 * Loads an iOS 8 media library from its SQLite database into the device's track collection.
 * LoadInfo maps artwork rows of the original-image format to file paths under
 * /mnt1/iTunes_Control, keyed by persistent ID in _dictInfos. Get_Tracks picks one of two
 * near-identical row readers by file-system version. Each reader queries the item table and
 * records the item-to-sync ID mapping in mDictItemPID_SyncID. It then reuses a track found by DB
 * ID or builds and adds a new one, and sets its media type and podcast flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using quameVik.CoreFoundation;
using CoreFoundation = quameVik.CoreFoundation;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib.DataTypes;
using System.Data.SQLite3;

namespace SharePodLib.Parsers.iTunesCDB
{
    /// <summary>
    /// This class is for iOS 8.X
    /// </summary>
    public class SqliteMediaLibrary_8x : SqliteMediaLibrary_7x
    {
		public SqliteMediaLibrary_8x(IPod iPod) : base (iPod)
		{
			_iPod = iPod;
		}

		protected override void LoadInfo()
		{
			try
			{
				// Only rows whose format_id equals the FormatID.OriginImage value are read.
				string sql = @"SELECT com_apple_MediaServices_persistentID,com_apple_MediaServices_imageFilePath FROM artwork_token WHERE format_id=" + (int)FormatID.OriginImage;
				// A null table or one with no rows leaves _dictInfos unchanged.
				DataTable dt = SQLiteClass3.ExecuteSQL(sql, _libraryConnection);
				if (dt != null && dt.Rows.Count > 0)
				{
					foreach (DataRow dr in dt.Rows)
					{
						string strPersistID =dr["com_apple_MediaServices_persistentID"].ToString();
						string strImageFilePath =dr["com_apple_MediaServices_imageFilePath"].ToString();
						long persistID =0;
						// A persistent ID that does not parse leaves persistID at 0, so all such
						// rows share key 0.
						long.TryParse(strPersistID, out persistID);
						ArtworkInfo ai =new ArtworkInfo();
						ai.CacheID =persistID;
						// For example, an image path of "a/b.jpg" becomes
						// "/mnt1/iTunes_Control/a/b.jpg"; no slashes are trimmed here.
						string imagePath =string.Format(@"/mnt1/iTunes_Control/{0}", strImageFilePath);
						ai.ImagePath =imagePath;
						ai.FormatID =FormatID.OriginImage;
						List<ArtworkInfo> items =new List<ArtworkInfo>();
						items.Add(ai);
						// Each row replaces any list stored under the same ID with a new
						// one-element list, so for a duplicate ID only the last row's artwork is
						// kept.
						_dictInfos[ai.CacheID] =items;
					}
				}	
			}
			
			catch (System.Exception ex)
			{
				// Any failure, even partway through the loop, is passed to Common.Log with its
				// message and not rethrown; entries already stored stay in _dictInfos.
				CoreFoundation.Common.Log(@"解析item_artwork出错:" + ex.Message);
			}
		}

		protected override bool Get_Tracks()
		{
			// Versions 840 and above use the 8.4 reader.
			if (_iPod.FileSystem.VersionNumber >=840)
				return Get_Tracks_84();
			return Get_Tracks_8X();
		}

		protected bool Get_Tracks_8X()
		{
			// Returns true only when the query produced at least one row; a null or empty result
			// returns false and adds no tracks.
			bool rtn = false;
			string strCommand =@"SELECT item_pid,outgoing_sync_id,base_location_id,location,media_type,artwork_cache_id,has_artwork FROM item;";
			DataTable dt = SQLiteClass3.ExecuteSQL(strCommand, _libraryConnection);
			if (dt != null && dt.Rows.Count > 0)
			{
				rtn =true;
				foreach (DataRow dr in dt.Rows)
				{
					long item_pid = CoreFoundation.Common.GetValue<Int64>(dr["item_pid"],0);
					long syncid =CoreFoundation.Common.GetValue<Int64>(dr["outgoing_sync_id"],0);
					string relativePath = CoreFoundation.Common.GetValue(dr["location"], string.Empty);
					string location_id = CoreFoundation.Common.GetValue(dr["base_location_id"], string.Empty);
					int iMedia_type = CoreFoundation.Common.GetValue(dr["media_type"], -1);
					Track it = null;
					// The mapping is keyed by the row's own item_pid, taken before that value is
					// replaced by the sync ID below.
					mDictItemPID_SyncID[item_pid] = syncid;
					// A non-zero outgoing_sync_id replaces item_pid for the lookup and as the new
					// track's DBId; for example, item_pid 5 with sync ID 9 searches for DBId 9.
					if (syncid != 0)
					{
						item_pid =syncid;

					}
					it = _iPod.Tracks.FindByDBId(item_pid);
					if (it == null)
					{
						it = new Track();
						it.InitWithoutNewTrackData(_iPod);
						it.InCDB = false;
						// Leading slashes are trimmed from both parts before joining: base "/a"
						// and location "/b.mp3" give "/a/b.mp3", and two empty parts give "//".
						it.FilePath = string.Format(@"/{0}/{1}", location_id.TrimStart(new char[] { '/' }), relativePath.TrimStart(new char[] { '/' }));
						it.DBId = item_pid;
						it.DiscNumber = CoreFoundation.Common.GetValue(dr["disc_number"], 0);
						it.TrackNumber = CoreFoundation.Common.GetValue(dr["track_number"], 0);
						it.Title = CoreFoundation.Common.GetValue(dr["title"], string.Empty);
						it.DiscCount = CoreFoundation.Common.GetValue(dr["disc_count"], 0);
						it.TrackCount = CoreFoundation.Common.GetValue(dr["track_count"], 0);
						string artwork_cache_id =CoreFoundation.Common.GetValue(dr["artwork_cache_id"],string.Empty);
						it.ArtworkIdLink = (uint)CoreFoundation.Common.GetDigit(artwork_cache_id);
						it.DateAdded = new IPodDateTime(CoreFoundation.Common.GetValue(dr["given_created_at"], 0u));
						it.FileSize = new IPodTrackSize(CoreFoundation.Common.GetValue(dr["file_size"], 0u));
						it.DateLastModified = new IPodDateTime(CoreFoundation.Common.GetValue(dr["file_mod_time"], 0u));
						it.Year = CoreFoundation.Common.GetValue(dr["year"], 0);
						it.Length = new IPodTrackLength(CoreFoundation.Common.GetValue(dr["total_time_ms"], 0));
						it.BPM = CoreFoundation.Common.GetValue(dr["bpm"], (short)0);
						it.DescriptionText = CoreFoundation.Common.GetValue(dr["subtitle"], string.Empty);
						it.Comment = CoreFoundation.Common.GetValue(dr["comment"], string.Empty);
						it.SampleRate = CoreFoundation.Common.GetValue(dr["sample_rate"], 0);
						it.Bitrate = CoreFoundation.Common.GetValue(dr["bitrate"], 0);
						it.Artist = CoreFoundation.Common.GetValue(dr["artist"], string.Empty);
						it.Album = CoreFoundation.Common.GetValue(dr["album"], string.Empty);
						it.AlbumArtist = CoreFoundation.Common.GetValue(dr["album_artist"], string.Empty);
						it.Composer = CoreFoundation.Common.GetValue(dr["composer"], string.Empty);
						it.Genre = CoreFoundation.Common.GetValue(dr["genre"], string.Empty);
						string strLyrics =CoreFoundation.Common.GetValue(dr["lyrics"],string.Empty);
						it.HasLyrics = !string.IsNullOrEmpty(strLyrics);
						// When both location columns are empty, the new track is dropped: continue
						// skips adding it and also skips the media-type step below.
						if (string.IsNullOrEmpty(relativePath+location_id))
							continue;
						_iPod.Tracks.Add(it,OperationType.None);
					}
					else
					{
						// An existing track keeps its DBId and stores the looked-up ID as DBId2.
						it.DBId2 = item_pid;
					}
					// For new tracks FilePath was just set from the same format, so this mostly
					// fills in a path for a track found through FindByDBId that had none.
					if (string.IsNullOrEmpty(it.FilePath))
					{
						it.FilePath =string.Format(@"/{0}/{1}", location_id.TrimStart(new char[] { '/' }), relativePath.TrimStart(new char[] { '/' }));
					}

					// Known media_type codes map to library types; any unlisted code is cast
					// straight to MediaType with its raw number.
					switch (iMedia_type)
					{
						case 2:
							it.MediaType = MediaType.AudioBook;
							break;
						case 4:
							it.MediaType = MediaType.Podcast;
							break;
						case 8:
							// Code 8 is split by extension, ignoring case: "song.M4A" becomes
							// AudioBook and anything else becomes Audio.
							if (!relativePath.EndsWith(@".m4a",StringComparison.OrdinalIgnoreCase))
								it.MediaType = MediaType.Audio;
							else
								it.MediaType = MediaType.AudioBook;
							break;
						case 256:
							it.MediaType = MediaType.VideoPodcast;
							break;
						case 512:
							it.MediaType = MediaType.TVShow;
							break;
						case 1032:
							it.MediaType = MediaType.MusicVideo;
							break;
						case 2048:
							it.MediaType = MediaType.Video;
							break;
						case 32:
						case 4096:
						case 4352:
						case 6144:
							it.MediaType = MediaType.iTunesU;
							break;
						case 8192:
							it.MediaType = MediaType.Video;
							break;
						default :
							it.MediaType = (MediaType)iMedia_type;
							break;
					}
					// This runs after the switch so that both the Podcast and VideoPodcast
					// mappings set the flag; nothing here ever clears it.
					if (it.MediaType == MediaType.Podcast || it.MediaType == MediaType.VideoPodcast)
					{
						it.PodcastFlag = true;
					}
				}
			}
			return rtn;
		}

		/// <summary>
		/// Works like Get_Tracks_8X with three differences. The added date comes from date_added.
		/// Rows with no path are still added, but with OperationType.Del. A track found by DB ID
		/// does not get DBId2 set.
		/// </summary>
		protected bool Get_Tracks_84()
		{
			bool rtn = false;
			string strCommand = @"SELECT item_pid,outgoing_sync_id,base_location_id,location,media_type,artwork_cache_id,has_artwork FROM item;";
			DataTable dt = SQLiteClass3.ExecuteSQL(strCommand, _libraryConnection);
			if (dt != null && dt.Rows.Count > 0)
			{
				rtn = true;
				foreach (DataRow dr in dt.Rows)
				{
					long item_pid = CoreFoundation.Common.GetValue<Int64>(dr["item_pid"], 0);
					long syncid = CoreFoundation.Common.GetValue<Int64>(dr["outgoing_sync_id"], 0);
					string relativePath = CoreFoundation.Common.GetValue(dr["location"], string.Empty);
					string location_id = CoreFoundation.Common.GetValue(dr["base_location_id"], string.Empty);
					int iMedia_type = CoreFoundation.Common.GetValue(dr["media_type"], -1);
					Track it = null;
					mDictItemPID_SyncID[item_pid] = syncid;
					if (syncid != 0)
					{
						item_pid = syncid;

					}
					it = _iPod.Tracks.FindByDBId(item_pid);
					if (it == null)
					{
						it = new Track();
						it.InitWithoutNewTrackData(_iPod);
						it.InCDB = false;
						it.FilePath = string.Format(@"/{0}/{1}", location_id.TrimStart(new char[] { '/' }), relativePath.TrimStart(new char[] { '/' }));
						it.DBId = item_pid;
						it.DiscNumber = CoreFoundation.Common.GetValue(dr["disc_number"], 0);
						it.TrackNumber = CoreFoundation.Common.GetValue(dr["track_number"], 0);
						it.Title = CoreFoundation.Common.GetValue(dr["title"], string.Empty);
						it.DiscCount = CoreFoundation.Common.GetValue(dr["disc_count"], 0);
						it.TrackCount = CoreFoundation.Common.GetValue(dr["track_count"], 0);
						string artwork_cache_id = CoreFoundation.Common.GetValue(dr["artwork_cache_id"], string.Empty);
						it.ArtworkIdLink = (uint)CoreFoundation.Common.GetDigit(artwork_cache_id);
						// This reader takes the added date from date_added, where the 8.X reader
						// uses given_created_at.
						it.DateAdded = new IPodDateTime(CoreFoundation.Common.GetValue(dr["date_added"], 0u));
						it.FileSize = new IPodTrackSize(CoreFoundation.Common.GetValue(dr["file_size"], 0u));
						it.DateLastModified = new IPodDateTime(CoreFoundation.Common.GetValue(dr["file_mod_time"], 0u));
						it.Year = CoreFoundation.Common.GetValue(dr["year"], 0);
						it.Length = new IPodTrackLength(CoreFoundation.Common.GetValue(dr["total_time_ms"], 0));
						it.BPM = CoreFoundation.Common.GetValue(dr["bpm"], (short)0);
						it.DescriptionText = CoreFoundation.Common.GetValue(dr["subtitle"], string.Empty);
						it.Comment = CoreFoundation.Common.GetValue(dr["comment"], string.Empty);
						it.SampleRate = CoreFoundation.Common.GetValue(dr["sample_rate"], 0);
						it.Bitrate = CoreFoundation.Common.GetValue(dr["bitrate"], 0);
						it.Artist = CoreFoundation.Common.GetValue(dr["artist"], string.Empty);
						it.Album = CoreFoundation.Common.GetValue(dr["album"], string.Empty);
						it.AlbumArtist = CoreFoundation.Common.GetValue(dr["album_artist"], string.Empty);
						it.Composer = CoreFoundation.Common.GetValue(dr["composer"], string.Empty);
						it.Genre = CoreFoundation.Common.GetValue(dr["genre"], string.Empty);
						string strLyrics = CoreFoundation.Common.GetValue(dr["lyrics"], string.Empty);
						it.HasLyrics = !string.IsNullOrEmpty(strLyrics);
						// Unlike the 8.X reader, a row without a path is still added, marked
						// OperationType.Del, and goes on through the media-type mapping below.
						if (string.IsNullOrEmpty(relativePath + location_id))
						{
						_iPod.Tracks.Add(it, OperationType.Del);
						}
						else
						_iPod.Tracks.Add(it, OperationType.None);
					}
					if (string.IsNullOrEmpty(it.FilePath))
					{
						it.FilePath = string.Format(@"/{0}/{1}", location_id.TrimStart(new char[] { '/' }), relativePath.TrimStart(new char[] { '/' }));
					}

					switch (iMedia_type)
					{
						case 2:
							it.MediaType = MediaType.AudioBook;
							break;
						case 4:
							it.MediaType = MediaType.Podcast;
							break;
						case 8:
							if (!relativePath.EndsWith(@".m4a", StringComparison.OrdinalIgnoreCase))
								it.MediaType = MediaType.Audio;
							else
								it.MediaType = MediaType.AudioBook;
							break;
						case 256:
							it.MediaType = MediaType.VideoPodcast;
							break;
						case 512:
							it.MediaType = MediaType.TVShow;
							break;
						case 1032:
							it.MediaType = MediaType.MusicVideo;
							break;
						case 2048:
							it.MediaType = MediaType.Video;
							break;
						case 32:
						case 4096:
						case 4352:
						case 6144:
							it.MediaType = MediaType.iTunesU;
							break;
						case 8192:
							it.MediaType = MediaType.Video;
							break;
						default:
							it.MediaType = (MediaType)iMedia_type;
							break;
					}
					if (it.MediaType == MediaType.Podcast || it.MediaType == MediaType.VideoPodcast)
					{
						it.PodcastFlag = true;
					}
				}
			}
			return rtn;
		}

	}
}
