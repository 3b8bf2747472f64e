/*
 * Collects an iPod database's pending changes into nested dictionaries and writes them as three
 * plist files that are queued for upload to the device. PreparePlists drives the flow. It calls
 * AccessEntryContainer, which walks the pod's tracks, playlists, album list and artist list, keeps
 * the entries that changed and fall within pod.CurSyncIndex, and turns each one into a
 * Dictionary<object, object> through the builder method for its kind. Tracks are split by media
 * type into media, ringtone and voice memo lists, and playlists, albums and artists join the media
 * list. Each list is written through quameVik.Device.CoreFoundation.CreatePlist, and the pairs of
 * device path and local temp file are stored in pod.DicUploadPlists, the state this class shares
 * with the IPod object.
 */
using System;
using System.Collections.Generic;
using SharePodLib.Parsers.iTunesDB;
using SharePodLib;
using SharePodLib.Parsers;
using System.IO;


namespace IPodSync
{
    /// <summary>
    /// Reads everything from the IPod given to the constructor, and its only output besides the
    /// return value of PreparePlists is what that method puts into pod.DicUploadPlists.
    /// </summary>
    class IPodSyncSession : IDisposable
    {

        /// <summary>
        /// Supplies every value, through ITunesDB, Tracks, Playlists, AlbumList, ArtistList and
        /// FileSystem.
        /// </summary>
        protected IPod pod;
        protected string tempPath;

        /// <summary>
        /// The argument must not be null, because CreateTempPath is called on it at once.
        /// </summary>
        public IPodSyncSession(IPod iPod)
        {
            pod = iPod;
            tempPath = pod.CreateTempPath();
        }

        //本方法创建公共属性（通用属性）
        private Dictionary<object, object> PublicProperties()
        {
            // The three sync values from ITunesDB sit nested under "Base", and the outer
            // dictionary tags the entry with Operation "BDC" and the database ID.
            // AccessEntryContainer puts this header first in the media list only.
            Dictionary<object, object> DicCommonProperties = new Dictionary<object, object>();
            DicCommonProperties.Add("com.apple.syncdata.NextStableID", pod.ITunesDB.GetNextStableId());
            DicCommonProperties.Add("com.apple.syncdata.AnchorID", pod.ITunesDB.GetAnchorID());
            DicCommonProperties.Add("com.apple.syncdata.TimeStamp", pod.ITunesDB.GetTimeStamp());

            Dictionary<object, object> databaseChangeInfo = new Dictionary<object, object>();
            databaseChangeInfo.Add("Base", DicCommonProperties);
            databaseChangeInfo.Add("Operation", "BDC");
            databaseChangeInfo.Add("DBID", pod.ITunesDB.GetDatabaseId());
            return databaseChangeInfo;
        }

        //本方法创建TracksProperties（Tracks通用属性）
        private Dictionary<object, object> TracksProperties(Track tr)
        {
            Dictionary<object, object> DicTrackProperties = new Dictionary<object, object>();
            // BlKind depends only on the extension of tr.FilePath, for example ".mp3" from
            // "song.mp3".
            DicTrackProperties.Add("BlKind", SharePodLib.Parsers.Helpers.GetBlKind(System.IO.Path.GetExtension(tr.FilePath)));

            DicTrackProperties.Add("Bitrate", tr.Bitrate);
            DicTrackProperties.Add("SoundCheck", (float)tr.SampleRate);
            // Both conditions must hold: with VersionNumber 600 a ringtone gets FingerPrint, with
            // 700 or higher it does not, and non-ringtones never do.
            if(tr.MediaType == MediaType.Ringtone && pod.FileSystem.VersionNumber < 700)
                DicTrackProperties.Add("FingerPrint", tr.FingerPrint);

         

            return DicTrackProperties;

        }

        //本方法创建TrackInforProperties（Tracks详细信息属性）
        private Dictionary<object, object> TrackInforProperties(Track tr)
        {
            // Used only for tracks being added. DateCreated is the local time at build time, not a
            // value read from the track.
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();
            DicTrackInforProperties.Add("DateCreated", DateTime.Now);
            // Numeric fields are added only when positive, so a zero value leaves the key out.
            if (tr.Year > 0)
                DicTrackInforProperties.Add("Year", tr.Year);
            // When the flag is false the key is left out, so the stored value is always true when
            // present. The same holds for SkipWhenShuffling below.
            if (tr.RememberPlaybackPosition)
                DicTrackInforProperties.Add("HasBeenPlayed", (tr.RememberPlaybackPosition ? 1 : 0) == 1);
            if (tr.SkipWhenShuffling)
                DicTrackInforProperties.Add("SkipWhenShuffling", (tr.SkipWhenShuffling ? 1 : 0) == 1);
            if (tr.ArtworkIdLink > 0)
                DicTrackInforProperties.Add("AlbumArtId", tr.ArtworkIdLink);
            // TotalTimeMs is always present, taken from the Length value's MilliSeconds.
            DicTrackInforProperties.Add("TotalTimeMs", tr.Length.MilliSeconds);
            if (tr.TrackNumber > 0)
                DicTrackInforProperties.Add("TrackNumber", tr.TrackNumber);
            if (tr.TrackCount > 0)
                DicTrackInforProperties.Add("TrackCount", tr.TrackCount);
            if (tr.DiscNumber > 0)
                DicTrackInforProperties.Add("DiscNumber", tr.DiscNumber);
            if (tr.DiscCount > 0)
                DicTrackInforProperties.Add("DiscCount", tr.DiscCount);
            if (tr.BPM > 0)
                DicTrackInforProperties.Add("BPM", tr.BPM);

            // Album and Artist are read with .Length here, so they must be non-null at this point,
            // unlike the IsNullOrEmpty checks further down.
            if (tr.Album.Length > 0)
            {
                // The PID is added only when the album list finds a matching item; a null result
                // leaves AlbumPID out. ArtistPID below works the same way.
                AlbumListItem album = pod.AlbumList.GetAlbum(tr);
                if (album != null)
                    DicTrackInforProperties.Add("AlbumPID", album.Pid);
            }

            if (tr.Artist.Length > 0)
            {
                ArtistListItem artist = pod.ArtistList.GetArtist(tr);
                if (artist != null)
                    DicTrackInforProperties.Add("ArtistPID", artist.Pid);
            }

            // The title and names are written under two key sets (itemName/artistName/... and
            // name/artist/...) from the same fields with the same empty checks. A null or empty
            // value drops the key from both sets, but itemName and name are always added.
            DicTrackInforProperties.Add("itemName", tr.Title);
            if (!(string.IsNullOrEmpty(tr.Artist)))
                DicTrackInforProperties.Add("artistName", tr.Artist);
            if (!(string.IsNullOrEmpty(tr.Album)))
                DicTrackInforProperties.Add("albumName", tr.Album);
            if (!(string.IsNullOrEmpty(tr.AlbumArtist)))
                DicTrackInforProperties.Add("albumArtistName", tr.AlbumArtist);
            if (!(string.IsNullOrEmpty(tr.Composer)))
                DicTrackInforProperties.Add("composerName", tr.Composer);

            DicTrackInforProperties.Add("name", tr.Title);
            if (!(string.IsNullOrEmpty(tr.Artist)))
                DicTrackInforProperties.Add("artist", tr.Artist);
            if (!(string.IsNullOrEmpty(tr.Album)))
                DicTrackInforProperties.Add("album", tr.Album);
            if (!(string.IsNullOrEmpty(tr.AlbumArtist)))
                DicTrackInforProperties.Add("albumArtist", tr.AlbumArtist);
            if (!(string.IsNullOrEmpty(tr.Composer)))
                DicTrackInforProperties.Add("composer", tr.Composer);

            if (!(string.IsNullOrEmpty(tr.Genre)))
                DicTrackInforProperties.Add("genre", tr.Genre);
            if (!(string.IsNullOrEmpty(tr.Comment)))
                DicTrackInforProperties.Add("comment", tr.Comment);

            // Sets kind flags by media type. Media types with no case here, such as TVAndMusic,
            // get no flag, while VideoPodcast and iTunesU each get two.
            switch (tr.MediaType)
            {
                case MediaType.Audio:
                case MediaType.VoiceMemo:
                    DicTrackInforProperties.Add("isMusic", true);
                    break;
                case MediaType.Video:
                    DicTrackInforProperties.Add("isMovie", true);
                    break;
                case MediaType.AudioBook:
                    DicTrackInforProperties.Add("isAudiobook", true);
                    break;
                case MediaType.Podcast:
                    DicTrackInforProperties.Add("isPodcast", true);
                    break;
                case MediaType.VideoPodcast:
                    DicTrackInforProperties.Add("isMovie", true);
                    DicTrackInforProperties.Add("isPodcast", true);
                    break;
                case MediaType.iTunesU:
                    DicTrackInforProperties.Add("isMovie", true);
                    DicTrackInforProperties.Add("isiTunesU", true);
                    break;
                case MediaType.TVShow:
                    DicTrackInforProperties.Add("isHD", true);
                    break;
                case MediaType.EBook:
                case MediaType.PDF:
                    DicTrackInforProperties.Add("markedAsBook", true);
                    break;
                case MediaType.Ringtone:
                    DicTrackInforProperties.Add("isRingtone", true);
                    break;
                case MediaType.MusicVideo:
                    DicTrackInforProperties.Add("isMusicVideo", true);
                    break;
            }

            return DicTrackInforProperties;
        
        }

        //本方法创建Track详细信息属性（修改时使用）
        private Dictionary<object, object> Q_TrackInforProperties(Track tr)
        {
            // The reduced property set used for modified tracks. It holds DateModified (the
            // current time), itemName, and Year and AlbumArtId only when they are positive.
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();
            DicTrackInforProperties.Add("DateModified", DateTime.Now);

            if (tr.Year > 0)
                DicTrackInforProperties.Add("Year", tr.Year);


            if (tr.ArtworkIdLink > 0)
                DicTrackInforProperties.Add("AlbumArtId", tr.ArtworkIdLink);


            DicTrackInforProperties.Add("itemName", tr.Title);

            return DicTrackInforProperties;
        }

        //本方法创建Tracks附加信息
        private Dictionary<object, object> TracksExProperties(Track tr)
        {
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();
            // Fixed values that do not depend on the track; TracksItemList stores them under
            // "Videoflags" for every added track.
            DicTrackInforProperties.Add("forceUpdatedFlags", false);
            DicTrackInforProperties.Add("contentRating", 0);
            DicTrackInforProperties.Add("chapterCount", 0);
            DicTrackInforProperties.Add("headerFlags", 0);
            DicTrackInforProperties.Add("importFlags", 0);

            return DicTrackInforProperties;
        
        }

        //本方法创建tracks额外信息
        private Dictionary<object, object> TracksAdditionalProperties(Track tr)
        {
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();

            // Ringtones get the literal "Ringtone" as their description, and every other type gets
            // the track's FileTypeDescription.
            if (tr.MediaType != MediaType.Ringtone)
                DicTrackInforProperties.Add("Description", tr.FileTypeDescription);
            else
                DicTrackInforProperties.Add("Description", "Ringtone");

            return DicTrackInforProperties;

        }

        //本方法创建Tracks属性（Movie）
        private List<object> TracksMovieProperties(Track tr)
        {
            // Unlike the other builders, this one returns a one-element list, so "MovieProperties"
            // holds an array that wraps a single dictionary.
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();
            DicTrackInforProperties.Add("Bitrate", tr.Bitrate);
            DicTrackInforProperties.Add("Height", tr.Height);
            DicTrackInforProperties.Add("Width", tr.Width);

            List<object> lo = new List<object>();
            lo.Add(DicTrackInforProperties);
            return lo;

        }

        //本方法创建Tracks标志属性（视频类）
        private Dictionary<object, object> TracksRingtoneProperties(Track tr)
        {
            // A constant flag set. TracksItemList attaches it under the key "unknown" for the
            // video-like and audiobook media types, not for ringtones.
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();
            DicTrackInforProperties.Add("isRingtone", true);
            DicTrackInforProperties.Add("FairPlayKeyTT", false);
            DicTrackInforProperties.Add("isAlarm", true);
            DicTrackInforProperties.Add("isVibrationOnly", false);
            DicTrackInforProperties.Add("isHidden", false);
            DicTrackInforProperties.Add("isAppleSource", false);
            DicTrackInforProperties.Add("isMissingAlarmSound", false);
            DicTrackInforProperties.Add("isSilentAlarm", false);

            return DicTrackInforProperties;

        }


        //获得guid
        private Dictionary<object, object> TracksGuidProperties(Track tr)
        {
            Dictionary<object, object> DicTrackInforProperties = new Dictionary<object, object>();
            // Hex text in upper case without padding. For example, a Guid of 0x1A2B gives "1A2B",
            // so leading zeros are dropped.
            DicTrackInforProperties.Add("guid", Convert.ToString(tr.Guid, 16).ToUpper());

            return DicTrackInforProperties;
        }

        //创建包含Tracks的Dictionary
        private Dictionary<object, object> TracksItemList(Track tr)
        {
            // The operation decides the payload. Del carries only Operation and DBID, Mod adds the
            // reduced Properties, Add carries the full set, and any other operation returns an
            // empty dictionary.
            Dictionary<object, object> DicTracks = new Dictionary<object, object>();

            switch (tr.Operation)
            {
                case OperationType.Del:
                    DicTracks.Add("Operation", "del");
                    DicTracks.Add("DBID", tr.DBId);
                    break;
                case OperationType.Mod:
                    DicTracks.Add("Properties", Q_TrackInforProperties(tr));
                    DicTracks.Add("Operation", "modified");
                    DicTracks.Add("DBID", tr.DBId);
                    break;
                case OperationType.Add:
                    DicTracks.Add("FileProperties", TracksProperties(tr));
                    DicTracks.Add("Properties", TrackInforProperties(tr));
                    DicTracks.Add("Videoflags", TracksExProperties(tr));
                    DicTracks.Add("AdditionalProperties", TracksAdditionalProperties(tr));
                    DicTracks.Add("Operation", "addedFileflag");
                    DicTracks.Add("DBID", tr.DBId);
                    // Only added tracks reach this switch. Video-like types and audiobooks gain
                    // MovieProperties and "unknown", ringtones gain GuidProperties, and all other
                    // types gain nothing extra.
                    switch (tr.MediaType)
                    {
                        case MediaType.TVShow:
                        case MediaType.Video:
                        case MediaType.MusicVideo:
                        case MediaType.VideoPodcast:
                        case MediaType.AudioBook:
                        case MediaType.TVAndMusic:
                        case MediaType.iTunesU:
                            DicTracks.Add("MovieProperties", TracksMovieProperties(tr));
                            DicTracks.Add("unknown", TracksRingtoneProperties(tr));
                            break;
                        case MediaType.Ringtone:
                            DicTracks.Add("GuidProperties", TracksGuidProperties(tr));
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            return DicTracks;
        
        }

        //创建包含Playlist的Dictionary
        private Dictionary<object, object> PlaylistInforProperties(Playlist pl)
        {
            Dictionary<object, object> DicPlaylist = new Dictionary<object, object>();
            // Both dates are set to now, so a modified playlist also gets a new DateCreated. Every
            // playlist is sent as non-master.
            DicPlaylist.Add("DateCreated", DateTime.Now);
            DicPlaylist.Add("DateModified", DateTime.Now);
            DicPlaylist.Add("name", pl.Name);
            DicPlaylist.Add("isMaster",false);

            return DicPlaylist;
        }

        private Dictionary<object, object> PlaylistItemProperties(Playlist pl)
        {
            Dictionary<object, object> DicPlaylist = new Dictionary<object, object>();
            // groupID and groupingKey are new non-negative random ints on every call, so two runs
            // of PreparePlists give different values for the same playlist.
            DicPlaylist.Add("groupID", new Random().Next());
            DicPlaylist.Add("isGenius", false);
            DicPlaylist.Add("isGeniusID", false);
            DicPlaylist.Add("groupingKey", new Random().Next());
            DicPlaylist.Add("libraryMix", false);

            return DicPlaylist;
        }

        private List<object> PlaylistTracks(Playlist pl)
        {
            // The member tracks' DBIds in playlist order; an empty playlist gives an empty list.
            List<object> lo = new List<object>();
            foreach (Track tr in pl.Tracks)
            {
                lo.Add(tr.DBId);
            }
            return lo;
        }

        //创建包含PlaylistItem的Dictionary
        private Dictionary<object, object> PlaylistItemList(Playlist pl)
        {
            Dictionary<object, object> DicPlaylist = new Dictionary<object, object>();
            // Add and Mod send the same payload and differ only in the Operation string. Both
            // operations key the entry by pl.Id, and any other operation returns an empty
            // dictionary.
            switch (pl.Operation)
            {
                case OperationType.Add:
                case OperationType.Mod:
                    DicPlaylist.Add("Playlist", PlaylistInforProperties(pl));
                    DicPlaylist.Add("PlaylistItem", PlaylistItemProperties(pl));
                    DicPlaylist.Add("PlaylistTracks", PlaylistTracks(pl));                 
                    DicPlaylist.Add("Operation",pl.Operation == OperationType.Add ? "addedFileflag" : "modified");
                    DicPlaylist.Add("DBID", pl.Id);
                    break;
                case OperationType.Del:
                    DicPlaylist.Add("Operation", "del");
                    DicPlaylist.Add("DBID", pl.Id);
                    break;
                default:
                    break;
            }
            return DicPlaylist;
        }

        //创建包含AlbumList的Dictionary
        private Dictionary<object, object> AlbumListInforProperties(AlbumListItem aLi)
        {
                Dictionary<object, object> tempDic = new Dictionary<object, object>();
                // The album item's Type is sent as its Description.
                tempDic.Add("Description", aLi.Type);
                tempDic.Add("name", aLi.AlbumName);

            return tempDic;
        }

        private Dictionary<object, object> AlbumListItemList(AlbumListItem aLi)
        {
            Dictionary<object, object> DicAlbumList = new Dictionary<object, object>();
            // Follows the same pattern as PlaylistItemList, but the entry is keyed by the album's
            // Pid and its details sit under "albumName".
            switch (aLi.Operation)
            {
                case OperationType.Add:
                case OperationType.Mod:
                    DicAlbumList.Add("albumName", AlbumListInforProperties(aLi));
                    DicAlbumList.Add("Operation", aLi.Operation == OperationType.Add ? "addedFileflag" : "modified");
                    DicAlbumList.Add("DBID", aLi.Pid);
                    break;
                case OperationType.Del:
                    DicAlbumList.Add("Operation", "del");
                    DicAlbumList.Add("DBID", aLi.Pid);
                    break;
                default:
                    break;
            }

            return DicAlbumList;
        }

        //创建包含ArtistList的Dictionary
        private Dictionary<object, object> ArtistListInforProperties(ArtistListItem aLi)
        {
            Dictionary<object, object> tempDic = new Dictionary<object, object>();
            tempDic.Add("Description", aLi.Type);
            tempDic.Add("name", aLi.ArtistName);

            return tempDic;
        }

        private Dictionary<object, object> ArtistListItemList(ArtistListItem aLi)
        {
            Dictionary<object, object> DicArtistList = new Dictionary<object, object>();
            // Follows the same pattern as AlbumListItemList, with the details under "artistName"
            // and the artist's Pid as DBID.
            switch (aLi.Operation)
            {
                case OperationType.Add:
                case OperationType.Mod:
                    DicArtistList.Add("artistName", ArtistListInforProperties(aLi));
                    DicArtistList.Add("Operation", aLi.Operation == OperationType.Add ? "addedFileflag" : "modified");
                    DicArtistList.Add("DBID", aLi.Pid);
                    break;
                case OperationType.Del:
                    DicArtistList.Add("Operation", "del");
                    DicArtistList.Add("DBID", aLi.Pid);
                    break;
                default:
                    break;
            }

            return DicArtistList;
        }

        //获得各个条目容器
        private object[] AccessEntryContainer()
        {
            // The three lists become slots 0, 1 and 2 of the returned array, and PreparePlists
            // relies on that order.
            List<object> tracksEntryCon = new List<object>();
            List<object> ringtoneEntryCon = new List<object>();
            List<object> voiceMemoEntryCon = new List<object>();

            //创建tracksEntryCon
           
            //创建tracksEntryCon的公共部分        
            tracksEntryCon.Add(PublicProperties());
            //判断tracks
            foreach (Track tr in pod.Tracks.Items)
            {
                // Skips unchanged items and any item whose id is above CurSyncIndex. For example,
                // with CurSyncIndex 10 an item with id 10 is sent and one with id 11 waits for a
                // later run. The loops below use the same filter.
                if (tr.Operation != OperationType.NoChane && tr.GetId() <= pod.CurSyncIndex)
                {
                    // Only ringtones and voice memos go to their own lists, and every other track
                    // type goes to the media list.
                    switch (tr.MediaType)
                    {
                        case MediaType.Ringtone:
                            ringtoneEntryCon.Add(TracksItemList(tr));
                            break;
                        //声音备忘录
                        case MediaType.VoiceMemo:
                            voiceMemoEntryCon.Add(TracksItemList(tr));
                            break;
                        default:
                            tracksEntryCon.Add(TracksItemList(tr));
                            break;
                    }
                }
            }

            //判断playlists
            foreach (Playlist pl in pod.Playlists)
            {
                // Playlists, albums and artists are all placed in the media list, after its header
                // and tracks.
                if (pl.Operation != OperationType.NoChane && pl.GetId() <= pod.CurSyncIndex)
                {
                    tracksEntryCon.Add(PlaylistItemList(pl));
                }

            }

            //接下来遍历AlbumList和ArtistList
            foreach (AlbumListItem aLi in pod.AlbumList)
            {
                if (aLi.Operation != OperationType.NoChane && aLi.GetId() <= pod.CurSyncIndex)
                {
                    tracksEntryCon.Add(AlbumListItemList(aLi));
                }
            }

            foreach (ArtistListItem aLi in pod.ArtistList)
            {
                if (aLi.Operation != OperationType.NoChane && aLi.GetId() <= pod.CurSyncIndex)
                {
                    tracksEntryCon.Add(ArtistListItemList(aLi));
                }
            }

            // Slot 0 holds the media list, slot 1 the ringtone list and slot 2 the voice memo
            // list.
            object[] objs = new object[3];
            objs[0] = tracksEntryCon;
            objs[1] = ringtoneEntryCon;
            objs[2] = voiceMemoEntryCon;

            return objs;

       
        }

        //ITDB上传内容的户籍结构（plist）
        public bool PreparePlists()
        {
            // This stays false unless the media, ringtone and voice memo plists are all written.
            bool bReturn = false;

            //创建字典
            object[] objs = AccessEntryContainer();

            // Each Hukou dictionary wraps one entry list with its ATHostMessage type and the
            // current time. An empty list still becomes a plist, so all three files are written
            // even when nothing of that kind changed.
            Dictionary<object, object> tracksHukou = new Dictionary<object, object>();
            tracksHukou.Add("Entries", objs[0]);     //第一个容器
            tracksHukou.Add("MessageType", pod.FileSystem.ATHostMessage.Media);
            tracksHukou.Add("Time", DateTime.Now);

            Dictionary<object, object> ringtoneHukou = new Dictionary<object, object>();
            ringtoneHukou.Add("Entries", objs[1]);     //第二个容器
            ringtoneHukou.Add("MessageType", pod.FileSystem.ATHostMessage.Ringtone);
            ringtoneHukou.Add("Time", DateTime.Now);

            Dictionary<object, object> voicememoHukou = new Dictionary<object, object>();
            voicememoHukou.Add("Entries", objs[2]);     //第三个容器
            voicememoHukou.Add("MessageType", pod.FileSystem.ATHostMessage.VoiceMemo);
            voicememoHukou.Add("Time", DateTime.Now);
            

            // All four temp paths are requested before any plist is written, so they are requested
            // even when a write then fails.
            string tmpXmlFile1 = pod.CreateTempPath();
            string tmpXmlFile2 = pod.CreateTempPath();
            string tmpXmlFile3 = pod.CreateTempPath();
            string tmpUploadTest = pod.CreateTempPath();
            // The && stops early, so each plist is written only if the ones before it succeed.
            // On failure the method returns false and DicUploadPlists keeps whatever it
            // held before.
            if (quameVik.Device.CoreFoundation.CreatePlist(tracksHukou, tmpXmlFile1) &&
                quameVik.Device.CoreFoundation.CreatePlist(ringtoneHukou, tmpXmlFile2) &&
                quameVik.Device.CoreFoundation.CreatePlist(voicememoHukou, tmpXmlFile3))
            {
                // Each message type is formatted as upper-case hex padded to eight digits. For
                // example, a value of 31 gives "0000001F", which makes the file name
                // "54200000000001F.plist". PadLeft only pads and never cuts a longer value.
                string deviceMsgType1 = Convert.ToString(pod.FileSystem.ATHostMessage.Media, 16).ToUpper().PadLeft(8, '0');
                string deviceMsgType2 = Convert.ToString(pod.FileSystem.ATHostMessage.Ringtone, 16).ToUpper().PadLeft(8, '0');
                string deviceMsgType3 = Convert.ToString(pod.FileSystem.ATHostMessage.VoiceMemo, 16).ToUpper().PadLeft(8, '0');
                // Media, ringtone and voice memo plists go to separate sync folders on the device.
                string deviceFileName1 = pod.FileSystem.iPath.iTunesControlSyncMediaFolder + String.Format("5420000{0}.plist", deviceMsgType1);
                string deviceFileName2 = pod.FileSystem.iPath.iTunesControlRingtonesSyncFolder + String.Format("5420000{0}.plist", deviceMsgType2);
                string deviceFileName3 = pod.FileSystem.iPath.RecordingsSyncFolder + String.Format("5420000{0}.plist", deviceMsgType3);

                // Uses the media message type again with a different prefix, in the same media
                // sync folder as the media plist.
                string deviceUploadTestFile = pod.FileSystem.iPath.iTunesControlSyncMediaFolder + String.Format("COEA5D50100000{0}.plist", deviceMsgType1);

                // Cleared first so that the map holds only this run's four pairs, each a device
                // path mapped to a local temp path.
                pod.DicUploadPlists.Clear();
                pod.DicUploadPlists.Add(deviceFileName1, tmpXmlFile1);
                pod.DicUploadPlists.Add(deviceFileName2, tmpXmlFile2);
                pod.DicUploadPlists.Add(deviceFileName3, tmpXmlFile3);
                pod.DicUploadPlists.Add(deviceUploadTestFile, tmpUploadTest);

                // This is the only place that sets the result to true, and it runs after the map
                // has been filled.
                bReturn = true;
            }

            return bReturn;

        }

        #region IDisposable Members

        public void Dispose()
        {
            // Releases nothing and leaves pod and its DicUploadPlists entries as they are.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
