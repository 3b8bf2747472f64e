/*
 * Packs a version string into one long so versions compare as numbers: up to four parts, split on
 * dots or commas, weigh 10^12, 10^8, 10^4 and 1.
 */
using System;
using System.Text;

namespace quameVik.CoreFoundation
{
	public class VersionFormation
	{
		public static long FormatVersion(string strVersion)
		{
			long vercode = 0L;
			try
			{
				string[] strNumbers = strVersion.Replace(",", ".").Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				if (strNumbers != null)
				{
					int len = strNumbers.Length;
					if (len >= 1)
					{
						vercode += Convert.ToInt64(getNumbers(strNumbers[0])) * 1000000000000L;
					}
					if (len >= 2)
					{
						vercode += Convert.ToInt64(getNumbers(strNumbers[1])) * 100000000L;
					}
					if (len >= 3)
					{
						vercode += Convert.ToInt64(getNumbers(strNumbers[2])) * 10000L;
					}
					if (len >= 4)
					{
						vercode += Convert.ToInt64(getNumbers(strNumbers[3]));
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				// Parses the whole string instead. An unparsable string yields zero.
				if (!long.TryParse(strVersion, out vercode))
				{
					vercode = 0L;
				}
			}
			if (vercode == 0L)
			{
				// A zero result is raised to the value of "1".
				vercode = 1000000000000L;
			}
			return vercode;
		}

		/// <summary>
		/// Keeps only digits, so "3b" becomes "3". A part with no digits becomes empty, which
		/// Convert.ToInt64 rejects, sending FormatVersion to its catch.
		/// </summary>
		private static string getNumbers(string str)
		{
			StringBuilder number = new StringBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				char chr = str[i];
				if (char.IsNumber(chr))
				{
					number.Append(chr);
				}
			}
			return number.ToString();
		}
	}
}
