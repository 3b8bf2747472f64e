using System;

namespace SharePodLib.DataTypes
{
	/// <summary>
	/// Defines the class that is used to represent track rating
	/// </summary>
	public class IPodRating : IComparable
	{
		#region - Member variables
		/// <summary>
		/// Stored on a 0–100 scale at 20 per star.
		/// </summary>
		private byte _rating;
		private string _starString;
		#endregion
		
		#region - Constructors
		/// <summary>
		/// Create a new instance of IPodRating from the passed rating value
		/// </summary>
		/// <param name="iTunesRating">Rating value used by iTunes</param>
		internal IPodRating(byte iTunesRating)
		{
			// Don't allow out of range values from iTunesDB
			if(iTunesRating < 0 || iTunesRating > 100)
				iTunesRating = 0;
				
			_rating = iTunesRating;
			// Partial stars are truncated, e.g. 59 gives "**" and StarRating 2.
			_starString = new string('*', _rating / 20);
		}

		public IPodRating(int starRating)
		{
			// Don't allow out of range values
			if(starRating < 0)
				starRating = 0;
			else if(starRating > 5)
				starRating = 5;
				
			// The star count is clamped to 0–5 first, so 7 stores 100 and shows "*****".
			_rating = (byte)(starRating * 20);
			_starString = new string('*', starRating);
		}
		#endregion
		
		#region - Properties
		/// <summary>
		/// Gets the representation of star rating as int
		/// </summary>
		public int StarRating
		{
			get
			{
				return _rating / 20;
			}
		}
		
		internal byte ITunesRating
		{
			get
			{
				return _rating;
			}
		}
		#endregion
		
		#region - Public methods
		public override string ToString()
		{
			return _starString;
		}

		public int CompareTo(object obj)
		{
			// Compares whole stars, so ratings of 40 and 59 compare as equal.
			return StarRating.CompareTo(((IPodRating)obj).StarRating);
		}
		#endregion
	}
}
