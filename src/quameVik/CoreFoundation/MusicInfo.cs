/*
 * Holds per-track playlist data on top of Mp3Info: identifiers, display label, check and play
 * state, folder and category, insertion time, wave data, lyrics path, sort position and remark.
 * Both constructors set the same defaults, so a new item counts as present in the playlist, has
 * empty text fields, MinValue as insert time and -1 as sort index. The second constructor also
 * hands the file path and loadPlayTime flag to Mp3Info. Every property maps straight to one
 * backing field with no checks.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class MusicInfo : Mp3Info
	{
		/// <summary>
		/// Fields not set here keep CLR defaults: zero for the int fields, false for the flags, and
		/// null for customLabel, source and wave.
		/// </summary>
		public MusicInfo()
		{
			this.fileExistInPlayList = true;
			this.musicFolder = string.Empty;
			this.musicCategory = string.Empty;
			this.insertTime = DateTime.MinValue;
			this.lrcPath = string.Empty;
			this.sortIndex = -1;
			this.remark = string.Empty;
		}

		/// <summary>
		/// The base constructor runs first with file and loadPlayTime, then the body applies the
		/// same defaults as the parameterless constructor.
		/// </summary>
		public MusicInfo(string file, bool loadPlayTime) : base(file, loadPlayTime)
		{
			this.fileExistInPlayList = true;
			this.musicFolder = string.Empty;
			this.musicCategory = string.Empty;
			this.insertTime = DateTime.MinValue;
			this.lrcPath = string.Empty;
			this.sortIndex = -1;
			this.remark = string.Empty;
		}

		public int PK
		{
			set
			{
				this.pk = value;
			}
		}

		public int ENT
		{
			set
			{
				this.ent = value;
			}
		}

		public int OPT
		{
			set
			{
				this.opt = value;
			}
		}

		public string CustomLabel
		{
			get
			{
				return this.customLabel;
			}
			set
			{
				this.customLabel = value;
			}
		}

		public object Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
			}
		}

		public int CheckState
		{
			get
			{
				return this.checkState;
			}
			set
			{
				this.checkState = value;
			}
		}

		public bool HasPlay
		{
			get
			{
				return this.hasPlay;
			}
			set
			{
				this.hasPlay = value;
			}
		}

		public MusicState MusicState
		{
			get
			{
				return this.musicState;
			}
			set
			{
				this.musicState = value;
			}
		}

		public bool FileExist
		{
			set
			{
				this.fileExist = value;
			}
		}

		public bool FileExistInPlayList
		{
			set
			{
				this.fileExistInPlayList = value;
			}
		}

		public string MusicFolder
		{
			get
			{
				return this.musicFolder;
			}
			set
			{
				this.musicFolder = value;
			}
		}

		public string MusicCategory
		{
			get
			{
				return this.musicCategory;
			}
			set
			{
				this.musicCategory = value;
			}
		}

		public DateTime InsertTime
		{
			get
			{
				return this.insertTime;
			}
			set
			{
				this.insertTime = value;
			}
		}

		public bool WaveAnalysis
		{
			set
			{
				this.waveAnalysis = value;
			}
		}

		public byte[] Wave
		{
			set
			{
				this.wave = value;
			}
		}

		public string LrcPath
		{
			set
			{
				this.lrcPath = value;
			}
		}

		public int PlayCount
		{
			set
			{
				this.playCount = value;
			}
		}

		/// <summary>
		/// Overrides Mp3Info's Dispose and only suppresses finalization for this object; the fields
		/// are left as they are.
		/// </summary>
		public override void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer routes through the same Dispose override.
		/// </summary>
		~MusicInfo()
		{
			this.Dispose();
		}

		private int pk;

		private int ent;

		private int opt;

		private string customLabel;

		private object source;

		private int checkState;

		private bool hasPlay;

		private MusicState musicState;

		private bool fileExist;

		/// <summary>
		/// Starts true from both constructors, unlike fileExist, which keeps false until FileExist
		/// is set.
		/// </summary>
		private bool fileExistInPlayList;

		private string musicFolder;

		private string musicCategory;

		private DateTime insertTime;

		private bool waveAnalysis;

		private byte[] wave;

		private string lrcPath;

		private int sortIndex;

		private int playCount;

		private string remark;
	}
}
