/*
 * Loads and saves the device's music database. The constructor picks the iTunesCDB path for
 * file-system versions from 300 and the iTunesDB path below that, and derives two sibling paths
 * from it. Parse loops until the database root reads as compatible and yields track and playlist
 * lists. On a missing or failed file it retries once with error_flag set, and from version 400 it
 * reads a bundled template database instead. It then rebuilds the media library for the version
 * and restores playlist changes. Save backs up the device, puts the edited playlist list into the
 * root, prepares the first playlist and writes the root.
 */
using System;
using System.IO;

using quameVik.Device;
using quameVik.CoreFoundation;

using SharePodLib.Parsers.iTunesDB;
using SharePodLib.Parsers.iTunesCDB;
using SharePodLib.Ipod;
using TrackListChunks;
using DatabaseElements;

namespace SharePodLib.Parsers
{
	/// <summary>
	/// Handles loading of iTunesDB.
	/// </summary>
    public partial class MusicDatabase : BaseDatabase
    {
        /// <summary>
        /// Backing field for PrimaryContainerPid; it starts at 0 and is changed here only through
        /// that property.
        /// </summary>
        protected long _primary_container_pid = 0;

        /// <summary>
        /// Parse replaces this with a new root read from the device. The instance built in the
        /// constructor lets the property exporters read an object before Parse runs.
        /// </summary>
        internal iTunesDBRoot iTunesDBRoot = null;
        internal TrackList TrackList = null;
        internal PlaylistList PlaylistList = null;
        internal AlbumList AlbumList = null;
        internal ArtistList ArtistList = null;

        public override int Version
        {
            get
            {
                return iTunesDBRoot.VersionNumber;
            }
        }

        #region Property Exporter
        internal int ChildCount
        {
            get
            {
                return iTunesDBRoot.ChildCount;
            }
        }

        internal long DatabaseId
        {
            get
            {
                return iTunesDBRoot.DatabaseId;
            }
            set
            {
                iTunesDBRoot.DatabaseId = value;
            }
        }

        internal short Platform
        {
            get
            {
                return iTunesDBRoot.Platform;
            }
            set
            {
                iTunesDBRoot.Platform = value;
            }
        }

        internal short Language
        {
            get
            {
                return iTunesDBRoot.Language;
            }
            set
            {
                iTunesDBRoot.Language = value;
            }
        }

        internal long PrimaryContainerPid
        {
            get
            {
                return _primary_container_pid;
            }
            set
            {
                _primary_container_pid = value;
            }
        }
#endregion

        #region Methods
        /// <summary>
        /// MusicDatabase Constructor
        /// </summary>
        public MusicDatabase(IPod iPod)
        {
			this.iTunesDBRoot = new iTunesDBRoot();
			this.TrackList = new TrackList();
			this.PlaylistList = new PlaylistList();
			this.AlbumList = new AlbumList();
			this.ArtistList = new ArtistList();

			this.IPod = iPod;

            iPhoneDevice device = this.IPod.FileSystem;

            // For example, version 313 uses the iTunesCDB path and 299 uses iTunesDB.
            if (this.IPod.FileSystem.VersionNumber >= 300)
            {
                this._databasePathOnPhone = device.iPath.iTunesCDB;
            }
            else
            {
                this._databasePathOnPhone = device.iPath.iTunesDB;
            }

            // A path P gives P.bak and P.SharePod. Parse fills the .SharePod copy once, as a
            // backup of the first database it reads.
            this._databaseBakPathOnPhone = this._databasePathOnPhone + ".bak";
            this._databaseSrcPathOnPhone = this._databasePathOnPhone + ".SharePod";
        }

        /// <summary>
        /// Read database from FileStream.
        /// </summary>
        public override void Parse()
        {

            // An empty string makes ReadDatabase read the phone file; a temp path makes it read
            // the template written below.
            string templatePath = string.Empty;

            // Set after the first failure. The next pass then uses the template from version 400,
            // or takes the compatible branch and substitutes empty lists when they come back null.
            bool error_flag = false;


            // The loop ends only through a break. Each continue starts the next pass with
            // error_flag already true.
            while (true)
            {
                //check if file exist, and filesize must > 0
                if (!this.IPod.FileSystem.ExistsByAFC(this._databasePathOnPhone) || this.IPod.FileSystem.FileSize(this.IPod.MobileAfcHandle, this._databasePathOnPhone) == 0 || error_flag)
                {
                    // Reached when the file is absent or empty, or a prior pass failed. Below
                    // version 400 templatePath stays empty, so the retry reads the same phone path
                    // again.
                    Common.Log("Failed to parse iPod DB file : " + this._databasePathOnPhone);

                    if (this.IPod.FileSystem.VersionNumber >= 400)
                    {

                        // From here on templatePath is non-empty. It is passed to ReadDatabase
                        // and later makes ReloadMediaLibrary receive true.
                        templatePath = Folder.GetTempFilePath();

                        // first we must write the template database into temp
                        using (FileStream outputStream = new FileStream(templatePath, FileMode.Create))
                        {
                            // The template bytes are an embedded resource written to a new temp
                            // file, so the device's own file is not touched.
                            byte[] array = iPodDB.Properties.Resources.iTunesCDB;
                            outputStream.Write(array, 0, array.Length);
                        }

                    }

                    

                }


                // The root type follows the extension of the phone path chosen in the constructor,
                // even when the template is being read.
                if (this._databasePathOnPhone.EndsWith(".cdb"))
                {
                    iTunesDBRoot = new iTunesCDBRoot();
                }
                else
                {
                    iTunesDBRoot = new iTunesDBRoot();
                }

                //read iTunesDBRoot
                this.ReadDatabase(iTunesDBRoot, templatePath);

                

                // The first incompatible read only sets error_flag and loops. On the next pass the
                // check falls through to the else branch even if the result is still not
                // compatible, so loading goes on with what was read.
                if (this._compatibility != CompatibilityType.Compatible && ! error_flag)
                {
                    error_flag = true;
                }
                else
                {
                    //make a backup file if not exists (otherwise we'll lose the real iTunesDB on buggy firmware)
                    if (!this.IPod.FileSystem.Exists(this.IPod.MobileAfcHandle, this._databaseSrcPathOnPhone))
                    {
                        // The copy is made only when the .SharePod file is absent, so the first
                        // database seen is kept across later loads.
                        this.IPod.FileSystem.CopyToPhone(this.IPod.MobileAfcHandle, this._databasePathOnPC, this._databaseSrcPathOnPhone);
                    }

                    Common.Log("CompatibilityType = " + this._compatibility + ", iTunesDBRoot.VersionNumber = " + iTunesDBRoot.VersionNumber);

                    //TrackList
                    if (iTunesDBRoot.GetDataSet(DataSetType.Tracks) != null)
                    {
                        // The child of the Tracks data set is cast to TrackListChunk, and a child
                        // of any other type throws InvalidCastException.
                        TrackListChunk trackListContainer = (TrackListChunk)iTunesDBRoot.GetDataSet(DataSetType.Tracks).GetChild();

                        TrackList = trackListContainer.GetTracks();


                        // A null list sends the loop round once more with error_flag set.
                        if (TrackList == null)
                        {
                            if (error_flag)
                            {
                                // A second null result puts an empty list in place and stops, so
                                // Parse ends with no tracks and skips the library reload.
                                TrackList = new TrackList();
                                break;
                            }

                            error_flag = true;

                            continue;
                        }

                        //PlaylistList
                        PlaylistList = iTunesDBRoot.GetPlaylistList();

                        if (PlaylistList == null)
                        {
                            if (error_flag)
                            {
                                // The same fallback: AlbumList and ArtistList keep their previous
                                // values, and ReloadMediaLibrary and RestoreChanges do not run.
                                PlaylistList = new PlaylistList();
                                break;
                            }

                            error_flag = true;

                            continue;
                        }

                        AlbumList = iTunesDBRoot.GetAlbumList();

                        ArtistList = iTunesDBRoot.GetArtistList();

                        // The argument is true when the template was read, e.g. after a missing
                        // database file on version 400 or later.
                        ReloadMediaLibrary(!string.IsNullOrEmpty(templatePath));

                        PlaylistList.RestoreChanges();

                        break;
                    }
                    else if ( PlaylistList != null)
                    {
                        // With no Tracks data set, loading ends while PlaylistList is non-null,
                        // which holds on the first pass because the constructor assigns it.
                        // Earlier list contents are then kept.
                        break;
                    }
                    else
                    {
                        error_flag = true;

                        continue;
                    }

                    

                }
            }

            
        }

        /// <summary>
        /// Chooses a media library by file-system version. Below 400 it does nothing, and from 400
        /// to 499 it builds a new SqliteMedia on every call. From 500 to 699 it uses
        /// SqliteMediaLibrary, from 700 to 799 the _7x type, and from 800 the _10x type. A
        /// MediaLibrary already held by the IPod is reused rather than rebuilt.
        /// </summary>
        private void ReloadMediaLibrary(bool fromTemplate)
        {
            if ( this.IPod.FileSystem.VersionNumber < 400)
            {
                return;
            }

            if (this.IPod.FileSystem.VersionNumber < 500)
            {
                SqliteMedia sm = new SqliteMedia(this.IPod);

                sm.Reload(fromTemplate);
            }
            else if (this.IPod.FileSystem.VersionNumber < 700)
            {
                
                // The library is created once and kept on the IPod, and later reloads reuse it.
                if (this.IPod.MediaLibrary == null)
                {
                    this.IPod.MediaLibrary = new SqliteMediaLibrary(this.IPod);
                }

                this.IPod.MediaLibrary.Reload(fromTemplate);
            }
            else if ( this.IPod.FileSystem.VersionNumber < 800)
            {
                if (this.IPod.MediaLibrary == null)
                {
                    this.IPod.MediaLibrary = new SqliteMediaLibrary_7x(this.IPod);
                }

                this.IPod.MediaLibrary.Reload(fromTemplate);
            }
            else if (this.IPod.FileSystem.VersionNumber < 1000)
            {
                if (this.IPod.MediaLibrary == null)
                {
                    this.IPod.MediaLibrary = new SqliteMediaLibrary_10x(this.IPod);
                }

                this.IPod.MediaLibrary.Reload(fromTemplate);
            }
            else 
            {
                if (this.IPod.MediaLibrary == null)
                {
                    this.IPod.MediaLibrary = new SqliteMediaLibrary_10x(this.IPod);
                }

                this.IPod.MediaLibrary.Reload(fromTemplate);
            }

        }

        /// <summary>
        /// Saves database.
        /// </summary>
        public override void Save()
        {
            try
            {
                // A failed writable check throws before any backup or write takes place.
                this.AssertIsWritable();

                // The backup is taken before the database object is changed or written.
                IPodBackup.Backup(this.IPod);

                TrackRecordElement mpl = null;

                if (this.iTunesDBRoot.GetDataSet(DataSetType.Playlists) != null)
                {
                    // The Playlists data set's child is cast to TrackRecordElement. If the list
                    // held by the root is a different object from PlaylistList, the edited
                    // contents are copied into it so that WriteDatabase writes them.
                    mpl = (TrackRecordElement)this.iTunesDBRoot.GetDataSet(DataSetType.Playlists).GetChild();
                    PlaylistList playlistlist = mpl.GetBody();

                    if (PlaylistList != playlistlist)
                    {
                        playlistlist.CopyFrom(PlaylistList);
                    }
                }

                // Only the entry at index 0 is prepared before the root is written.
                PlaylistList[0].PrepareForSave();

                WriteDatabase(this.iTunesDBRoot);


            }
            catch (Exception ex)
            {
                // Every exception is logged and passed on to the caller.
                Common.LogException(ex.ToString(), "MusicDatabase->Save");
                throw;
            }
        }

        #endregion
    }
}
