/*
 * Represents a device time as both a uint timestamp and a DateTime, converting one into the other
 * through Helpers when the object is constructed. Display uses the DateTime, while comparison uses
 * only the timestamp.
 */
using System;

namespace SharePodLib.DataTypes
{
	/// <summary>
	/// Defines the class that is used to represent DateTime
	/// </summary>
	public class IPodDateTime : IComparable
	{
		#region - Member variables
		private uint _timeStamp;
		private DateTime _displayDate;
		#endregion

		#region - Constructor
		public IPodDateTime(uint timestamp)
		{
			_displayDate = SharePodLib.Parsers.Helpers.GetDateTimeFromTimeStamp(timestamp);
			_timeStamp = timestamp;
		}
		
		public IPodDateTime(DateTime date)
		{
			_displayDate = date;
			_timeStamp = SharePodLib.Parsers.Helpers.GetTimeStampFromDate(_displayDate);
		}
		#endregion
		
		#region - Properties
		public uint TimeStamp
		{
			get
			{
				return _timeStamp;
			}
		}
		#endregion
		
		#region - Public methods
		public override string ToString()
		{
			// A timestamp of 0 is shown as an empty string, not as the converted date.
			if(_timeStamp == 0)
				return string.Empty;
				
			return _displayDate.ToString();
		}
		
		public int CompareTo(object obj)
		{
			// Compares by raw timestamp; an argument that is not an IPodDateTime throws
			// InvalidCastException.
			return _timeStamp.CompareTo(((IPodDateTime)obj).TimeStamp);
		}		
		#endregion
		
	}
}
