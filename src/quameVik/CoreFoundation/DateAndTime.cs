/*
 * Date helpers that give the seconds since local midnight, shift a date by a unit picked with a
 * one-letter code, and measure the gap between two date strings. DateAdd parses its string and
 * hands off to DateAddWithDateTimeObject; no state is shared between calls.
 */
using System;

namespace quameVik.CoreFoundation
{
	public static class DateAndTime
	{
		#region - Timer -
		/// <summary>
		/// Gets the timer.
		/// </summary>
		/// <value>The timer.</value>
		public static double Timer {
			get {
				DateTime dtMidnight;
				// Midnight of today's local date; subtracting it from now gives fractional
				// seconds, e.g. at 01:02:03.5 the result is 3723.5.
				dtMidnight = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
				return (DateTime.Now - dtMidnight).TotalSeconds;
			}
		}
		#endregion

		#region - 日期加法计算 -
		/// <summary>
		/// 日期加法计算
		/// </summary>
		/// <param name="Date">日期</param>
		/// <param name="AddType">计算类型：y年,m月,d天,h时,n分,s秒</param>
		/// <param name="addValue">计算的值</param>
		/// <returns>yyyy-MM-ddTHH:mm:ss</returns>
		public static string DateAdd (string Date, string AddType, int addValue)
		{
			// DateTime.Parse uses the current culture, and a string it cannot read throws out of
			// this method uncaught.
			return DateAddWithDateTimeObject (System.DateTime.Parse (Date), AddType, addValue);
		}

		public static string DateAddWithDateTimeObject (DateTime Date, string AddType, int AddValue)
		{
			// Lowercasing lets "Y" and "y" match; an unknown code leaves the date unchanged but
			// still formats it.
			string strType = AddType.ToLower ();
			if (strType == "y") {
				Date = Date.AddYears (AddValue);
			} else if (strType == "m") {
				Date = Date.AddMonths (AddValue);
			} else if (strType == "d") {
				Date = Date.AddDays (AddValue);
			} else if (strType == "h") {
				Date = Date.AddHours (AddValue);
			} else if (strType == "n") {
				Date = Date.AddMinutes (AddValue);
			} else if (strType == "s") {
				Date = Date.AddSeconds (AddValue);
			}
			return Date.ToString ("s");
		}
		#endregion

		#region - 日期减法计算 -
		/// <summary>
		/// 日期减法计算
		/// </summary>
		/// <param name="firstDate">第一个日期</param>
		/// <param name="secondDate">第二个日期</param>
		/// <param name="diffType">计算类型：m分,s秒,y年</param>
		/// <returns>返回两个日期之差</returns>
		public static int DateDiff (string firstDate, string secondDate, string diffType)
		{
			TimeSpan ts = DateTime.Parse (firstDate).Subtract (DateTime.Parse (secondDate));
			string strType = diffType.ToLower ();
			// Here "m" means minutes, whereas DateAdd reads "m" as months; a negative result means
			// the first date is earlier.
			if (strType == "m") {
				return Convert.ToInt32 (ts.TotalMinutes);
			} else if (strType == "s") {
				return Convert.ToInt32 (ts.TotalSeconds);
			} else if (strType == "y") {
				// Years are days divided by 365, rounded by Convert.ToInt32: 730 days gives 2, 500
				// days (1.37) gives 1; any other code returns 0.
				return Convert.ToInt32 (ts.TotalDays / 365);
			}
			return 0;
		}
		#endregion
	}
}
//End Class
