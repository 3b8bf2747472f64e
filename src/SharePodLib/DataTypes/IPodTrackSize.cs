/*
 * Wraps a track's byte count together with a size string formatted once in the constructor;
 * display returns that string, and sorting compares the raw bytes.
 */
using System;

namespace SharePodLib.DataTypes
{
	/// <summary>
	/// Represents the size of the track in bytes
	/// </summary>
	public class IPodTrackSize : IComparable
	{
		#region - Member variables
		private uint _trackSizeInBytes;
		private string _trackSizeString;
		#endregion
		
		#region - Constructor
		public IPodTrackSize(uint trackSizeInBytes)
		{
			_trackSizeInBytes = trackSizeInBytes;
			// Formatted once by Helpers with argument 1; ToString returns this cached text.
			_trackSizeString = SharePodLib.Parsers.Helpers.GetFileSizeString(trackSizeInBytes, 1);
		}
		#endregion
		
		#region - Properties
		public uint ByteCount
		{
			get
			{
				return _trackSizeInBytes;
			}
		}
		#endregion
		
		#region - Public methods
		public override string ToString()
		{
			return _trackSizeString;
		}
		 
		
		public int CompareTo(object obj)
		{
			// An argument that is not an IPodTrackSize throws InvalidCastException.
			return _trackSizeInBytes.CompareTo(((IPodTrackSize)obj).ByteCount);
		}		
		#endregion
	}
}
