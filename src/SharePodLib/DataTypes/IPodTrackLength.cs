using System;

namespace SharePodLib.DataTypes
{
	/// <summary>
	/// Represents the length of the track
	/// </summary>
	public class IPodTrackLength : IComparable
	{
		#region - Member variables
		private int _trackLengthInMSecs;
		private string _trackLengthString;
		#endregion
		
		#region - Constructor
		/// <param name="trackLengthInMSecs">Length of the track in MSecs</param>
		public IPodTrackLength(int trackLengthInMSecs)
		{
			_trackLengthInMSecs = trackLengthInMSecs;
			// The display text is computed once, from whole seconds.
			_trackLengthString = SharePodLib.Parsers.Helpers.GetTimeString(this.Seconds);
		}
		#endregion
		
		#region - Properties
		/// <summary>
		/// Gets the length of the track in Seconds
		/// </summary>
		public int Seconds
		{
			get
			{
				// Integer division drops the remainder, e.g. 61999 ms gives 61 seconds.
				return _trackLengthInMSecs / 1000;
			}
		}
		
		/// <summary>
		/// Gets the length of hte track in MSecs
		/// </summary>
		public int MilliSeconds
		{
			get
			{
				return _trackLengthInMSecs;
			}
		}
		#endregion
		
		#region - Public methods
		public override string ToString()
		{
			return _trackLengthString;
		}

		
		public int CompareTo(object obj)
		{
			// Compares milliseconds, so two lengths that show the same seconds can still order
			// differently.
			return _trackLengthInMSecs.CompareTo(((IPodTrackLength)obj).MilliSeconds);
		}		
		#endregion
	}
}
