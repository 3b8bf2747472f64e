/*
 * String helpers: best-effort deletion of a file or a whole directory tree, and packing a dotted
 * version string into one integer for comparison.
 */
using System;
using System.IO;

namespace CoreUtil
{
	public static class LocalizationExtensions
	{
		public static void DeleteFile(this string filename)
		{
			try
			{
				if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
				{
					File.Delete(filename);
				}
			}
			catch (IOException)
			{
			}
		}

		public static void DeleteDirectory(this string dirName)
		{
			try
			{
				if (!string.IsNullOrEmpty(dirName) && Directory.Exists(dirName))
				{
					Directory.Delete(dirName, true);
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Parts are weighted 100, 10 and 1, so "2.3.4" gives 200+30+4 = 234. Parts past the third
		/// are ignored, null or empty input gives 0, and a non-numeric or empty part makes
		/// Convert.ToInt32 throw FormatException.
		/// </summary>
		public static int VersionToNumber(this string value)
		{
			int number = 0;
			if (!string.IsNullOrEmpty(value))
			{
				string[] array = value.Split(new char[] { '.' });
				if (array.Length > 0)
				{
					number = Convert.ToInt32(array[0]) * 100;
				}
				if (array.Length > 1)
				{
					number += Convert.ToInt32(array[1]) * 10;
				}
				if (array.Length > 2)
				{
					number += Convert.ToInt32(array[2]);
				}
			}
			return number;
		}
	}
}
