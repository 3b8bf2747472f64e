/*
 * Describes one unzip request. The filter name, match mode and path options are fixed at
 * construction, while EntryName and Offset stay settable and start as empty and -1.
 */
namespace quameVik.CoreFoundation
{
	public class UnzipInfo
	{
		/// <summary>
		/// Shorthand that passes false for parentDirIsPayload.
		/// </summary>
		public UnzipInfo(string filterName, bool vagueMath, bool keepExistingPath) : this(filterName, vagueMath, keepExistingPath, false)
		{
		}

		public UnzipInfo(string filterName, bool vagueMath, bool keepExistingPath, bool parentDirIsPayload)
		{
			this.filterName = string.Empty;
			this.entryName = string.Empty;
			this.offset = -1L;
			this.filterName = filterName;
			// The vagueMath parameter is stored as vagueMatch and read back through VagueMatch.
			this.vagueMatch = vagueMath;
			this.keepExistingPath = keepExistingPath;
			this.parentDirIsPayload = parentDirIsPayload;
		}

		public string FilterName
		{
			get
			{
				return this.filterName;
			}
			set
			{
				this.filterName = value;
			}
		}

		public string EntryName
		{
			get
			{
				return this.entryName;
			}
			set
			{
				this.entryName = value;
			}
		}

		public bool VagueMatch
		{
			get
			{
				return this.vagueMatch;
			}
		}

		public bool KeepExistingPath
		{
			get
			{
				return this.keepExistingPath;
			}
		}

		public bool ParentDirIsPayload
		{
			get
			{
				return this.parentDirIsPayload;
			}
		}

		/// <summary>
		/// Starts at -1 and is never changed by this class, so any other value comes from a caller.
		/// </summary>
		public long Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}

		private string filterName;

		private string entryName;

		private bool vagueMatch;

		private bool keepExistingPath;

		private bool parentDirIsPayload;

		private long offset;
	}
}
