using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using quameVik.CoreFoundation;
using quameVik.Device;
using SharePodLib.IPodDevice.FileSystems;
using SharePodLib.Parsers;
using SharePodLib.Parsers.iTunesCDB;
using SharePodLib.Parsers.iTunesDB;

[assembly: InternalsVisibleTo("quameVik.Tests")]

namespace SharePodLib
{
	/// <summary>
	/// The phone's media libraries, one instance per device: its music database with the lists
	/// it loaded, the SQLite media library, the files queued for upload and the ids handed out
	/// for new records.
	/// </summary>
	public class IPod
	{
		private static readonly Dictionary<iPhoneDevice, IPod> sInstances = new Dictionary<iPhoneDevice, IPod>();

		private readonly iPhoneDevice _device;
		private readonly MusicDatabase _iTunesDB;
		private readonly NewTrackHelper _newTrackHelper;
		private readonly UniqueDB _uniqueDB = new UniqueDB();
		private readonly Dictionary<string, string> _dicUploadFiles = new Dictionary<string, string>();
		private readonly Dictionary<string, string> _dicUploadPlists = new Dictionary<string, string>();
		private string _tempFolder;
		private ArtworkDB _artworkDB;
		private RingtoneManager _ringtonePlist;
		private BookManager _bookPlist;
		private IDeviceInfo _deviceInfo;

		private IPod(iPhoneDevice device)
		{
			_device = device;
			_iTunesDB = new MusicDatabase(this);
			_newTrackHelper = new NewTrackHelper(this);
		}

		/// <summary>
		/// The IPod of a device: the one made before unless reload asks for a new one.
		/// </summary>
		public static IPod Instance(iPhoneDevice device, bool reload)
		{
			lock (sInstances)
			{
				IPod iPod;
				if (reload || !sInstances.TryGetValue(device, out iPod))
				{
					iPod = new IPod(device);
					sInstances[device] = iPod;
				}
				return iPod;
			}
		}

		public iPhoneDevice FileSystem
		{
			get { return _device; }
		}

		public IntPtr MobileAfcHandle
		{
			get { return _device.MobileAfcHandle; }
		}

		/// <summary>
		/// A temp folder of this device's own, made on first use.
		/// </summary>
		public string TempFolder
		{
			get
			{
				if (_tempFolder == null)
				{
					_tempFolder = Path.Combine(Folder.TempFolder, "ipod_" + Guid.NewGuid().ToString("N"));
					Directory.CreateDirectory(_tempFolder);
				}
				return _tempFolder;
			}
		}

		/// <summary>
		/// A new file name in TempFolder; the file is not created.
		/// </summary>
		public string CreateTempPath()
		{
			return Path.Combine(TempFolder, Guid.NewGuid().ToString("N"));
		}

		public MusicDatabase ITunesDB
		{
			get { return _iTunesDB; }
		}

		public TrackList Tracks
		{
			get { return _iTunesDB.TrackList; }
		}

		public PlaylistList Playlists
		{
			get { return _iTunesDB.PlaylistList; }
		}

		public AlbumList AlbumList
		{
			get { return _iTunesDB.AlbumList; }
		}

		public ArtistList ArtistList
		{
			get { return _iTunesDB.ArtistList; }
		}

		public SqliteMediaLibrary MediaLibrary { get; set; }

		internal ArtworkDB ArtworkDB
		{
			get { return _artworkDB ?? (_artworkDB = new ArtworkDB(this)); }
		}

		/// <summary>
		/// The device's type and the artwork, photo and video formats it takes.
		/// </summary>
		public IDeviceInfo DeviceInfo
		{
			get { return _deviceInfo ?? (_deviceInfo = new IDeviceInfo(_device)); }
		}

		internal RingtoneManager RingtonePlist
		{
			get { return _ringtonePlist ?? (_ringtonePlist = new RingtoneManager(this)); }
		}

		internal BookManager BookPlist
		{
			get { return _bookPlist ?? (_bookPlist = new BookManager(this)); }
		}

		/// <summary>
		/// Files to upload: path on the phone, local file.
		/// </summary>
		public Dictionary<string, string> DicUploadFiles
		{
			get { return _dicUploadFiles; }
		}

		/// <summary>
		/// Sync-session plists to upload: path on the phone, local file.
		/// </summary>
		public Dictionary<string, string> DicUploadPlists
		{
			get { return _dicUploadPlists; }
		}

		/// <summary>
		/// Elements whose id (GetId) is at or below this go into the current sync.
		/// </summary>
		public long CurSyncIndex { get; set; }

		/// <summary>
		/// The highest album or artist sort index in use.
		/// </summary>
		public int SortIndex { get; set; }

		public int CreateSortIndex()
		{
			return ++SortIndex;
		}

		/// <summary>
		/// Throws unless the music database has been read and may be written.
		/// </summary>
		public void AssertIsWritable()
		{
			_iTunesDB.AssertIsWritable();
		}

		internal NewTrackHelper GetNewTrackHelper()
		{
			return _newTrackHelper;
		}

		internal UniqueDB UniqueDB
		{
			get { return _uniqueDB; }
		}
	}

	/// <summary>
	/// Ids and file names for tracks being added.
	/// </summary>
	internal class NewTrackHelper
	{
		private static readonly Random sRandom = new Random();
		private readonly IPod _iPod;
		private int _lastTrackId;

		internal NewTrackHelper(IPod iPod)
		{
			_iPod = iPod;
		}

		/// <summary>
		/// One above the highest track id in use.
		/// </summary>
		internal int GetNextNewTrackID()
		{
			foreach (Track track in _iPod.Tracks.Items)
				_lastTrackId = Math.Max(_lastTrackId, track.Id);
			return ++_lastTrackId;
		}

		/// <summary>
		/// A new file in one of the music folders, F00 to F49: \iTunes_Control\Music\Fnn\XXXX.ext
		/// (the form Track.FilePath takes).
		/// </summary>
		internal string GetNextNewFile(Track track, string extension)
		{
			lock (sRandom)
			{
				char[] name = new char[4];
				for (int i = 0; i < name.Length; i++)
					name[i] = (char)('A' + sRandom.Next(26));
				return string.Format(@"\iTunes_Control\Music\F{0:00}\{1}{2}", sRandom.Next(50), new string(name), extension.ToLower());
			}
		}
	}

	/// <summary>
	/// Ids for new artwork images.
	/// </summary>
	internal class UniqueDB
	{
		private uint _lastIrivaId = 99;

		internal uint GetNextIrivaId()
		{
			return ++_lastIrivaId;
		}

		internal uint PeekNextIrivaId()
		{
			return _lastIrivaId + 1;
		}

		/// <summary>
		/// Ids up to this one are in use (read from the ArtworkDB).
		/// </summary>
		internal void Reserve(uint id)
		{
			_lastIrivaId = Math.Max(_lastIrivaId, id);
		}
	}
}
