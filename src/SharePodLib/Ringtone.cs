using System;

namespace SharePodLib
{
	/// <summary>
	/// Ringtone.
	/// </summary>
	public class Ringtone
	{
		private string _filename;
		private string _guid;
		private string _name;
		private string _artist;
		private string _album;
		private string _purchased;
		private long _pid;
		private long _totaltime;
		/// <summary>
		/// Initializes a new instance of the <see cref="SharePodLib.Ringtone"/> class.
		/// </summary>
		public Ringtone()
		{
			// Text fields start empty rather than null, though the other setters accept null.
			this._filename = string.Empty;
			this._guid = string.Empty;
			this._name = string.Empty;
			this._artist = string.Empty;
			this._album = string.Empty;
			// Nothing else in this class assigns this field and the property has no setter, so
			// every instance reports "False" (SaveRingtonePlist reads it with bool.Parse).
			this._purchased = bool.FalseString;
		}
		/// <summary>
		/// Gets or sets the filename.
		/// </summary>
		/// <value>The filename.</value>
		public string FileName
		{
			get
			{
				return _filename;
			}
			set
			{
				// Trailing null characters are stripped, so "tone\0\0" is stored as "tone"; nulls
				// elsewhere in the name stay. A null value throws here instead of being stored.
				_filename = value.TrimEnd('\0');
			}
		}
		/// <summary>
		/// Gets or sets the GUID.
		/// </summary>
		/// <value>The GUID.</value>
		public string GUID
		{
			get
			{
				return _guid;
			}
			set
			{
				_guid = value;
			}
		}
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name 
		{ 
			get 
			{ 
				return this._name; 
			} 
			set 
			{ 
				_name = value; 
			}
			
		}
		/// <summary>
		/// Gets or sets the artist.
		/// </summary>
		/// <value>The artist.</value>
		public string Artist 
		{ 
			get 
			{ 
				return this._artist;
			} 
			set 
			{ 
				_artist = value; 
			}
			
		}
		/// <summary>
		/// Gets or sets the album.
		/// </summary>
		/// <value>The album.</value>
		public string Album 
		{
			get
			{ 
				return this._album;
			} 
			set 
			{ 
				_album = value; 
			}
			
		}
		/// <summary>
		/// Gets or sets the total time.
		/// </summary>
		/// <value>The total time.</value>
		public long TotalTime 
		{
			get 
			{
				return _totaltime; 
			}
			set 
			{ 
				_totaltime = value; 
			}
		}
		/// <summary>
		/// Gets the purchased.
		/// </summary>
		/// <value>The purchased.</value>
		public string Purchased
		{
			get
			{
				return this._purchased;
			}
		}
		/// <summary>
		/// Gets or sets the PID.
		/// </summary>
		/// <value>The PID.</value>
		public Int64 PID
		{
			get
			{
				return _pid;
			}
			set
			{
				_pid = value;
			}
		}
	}
}
