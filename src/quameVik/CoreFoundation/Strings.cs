using System;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Strings.
	/// 样例代码：
	/// [Strings.]
	/// string str1 = Left("test.dist", 3);
	/// Console.WriteLine(str1);
	/// 打印结果：tes
	/// </summary>
	public static class Strings
	{
		
		/// <summary>
		/// 输出字符串左边字符
		/// </summary>
		/// <param name="inputString"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string Left(string inputString, int len)
		{
			// Null or empty input yields empty. A len past the end returns the whole string, and a
			// negative len throws in Substring.
			if (String.IsNullOrEmpty(inputString))
				return String.Empty;

			if (inputString.Length < len)
				return inputString;

			return inputString.Substring(0, len);
		}
		
		/// <summary>
		/// 输出字符串右边字符
		/// </summary>
		/// <param name="inputString"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string Right(string inputString, int len)
		{
			if (String.IsNullOrEmpty(inputString))
				return String.Empty;

			if (inputString.Length < len)
				return inputString;

			// Right("test.dist", 4) gives "dist".
			return inputString.Substring(inputString.Length - len, len);
		}

		/// <summary>
		/// 输出字符串从固定位置到结尾字符
		/// </summary>
		/// <param name="inputString"></param>
		/// <param name="startIndex"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public static string Mid(string inputString, int startIndex, int len)
		{
			if (String.IsNullOrEmpty(inputString))
				return String.Empty;

			// A startIndex equal to Length passes and gives an empty string. A startIndex + len
			// past the end throws.
			if (inputString.Length < startIndex)
				return String.Empty;

			// A len of zero or less means to the end, so Mid("test.dist", 5, 0) gives "dist".
			if (len <= 0)
				return inputString.Substring(startIndex);
			else
				return inputString.Substring(startIndex, len);
        }
        /// <summary>
        /// InStr 返回一字符串在另一字符串中首次出现的位置。
        /// </summary>
        /// <param name="checkString">被检代码字符串</param>
        /// <param name="matchString">匹配的字符串</param>
        /// <returns>返回一个首次出现的索引位置</returns>
        public static int InStr(string checkString, string matchString)
        {
            if (String.IsNullOrEmpty(checkString) || String.IsNullOrEmpty(matchString))
                return 0;
            // One-based and case-insensitive. 0 means not found or empty input, and
            // InStr("test.dist", "DIST") gives 6.
            return checkString.IndexOf(matchString, StringComparison.InvariantCultureIgnoreCase)+1;
        }
        /// <summary>
        /// One-based position of the last match, as InStr counts; 0 when there is none.
        /// </summary>
        public static int InStrRev(string checkString, string matchString)
        {
            return InStrRev(checkString, matchString, -1);
        }

        /// <summary>
        /// InStr 返回一字符串在另一字符串中最后出现的位置。
        /// </summary>
        /// <param name="checkString">被检查的字符串</param>
        /// <param name="matchString">匹配的字符串</param>
        /// <param name="startIndex">要搜索的字符的位置，从右边算起。否则为相对左边的位置数</param>
        /// <returns>返回最后一出现的位置</returns>
        public static int InStrRev(string checkString, string matchString, int startIndex)
        {
            if (String.IsNullOrEmpty(checkString) || String.IsNullOrEmpty(matchString))
                return 0;
            int result = 0;
            // Any negative startIndex searches the whole string. Otherwise the search runs
            // leftward from startIndex.
            if (startIndex <= -1)
            {
                result = checkString.LastIndexOf(matchString, StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                result = checkString.LastIndexOf(matchString, startIndex, StringComparison.InvariantCultureIgnoreCase);
            }
            if (result == -1)
                return 0;
            
            // One-based as InStr counts, so 0 means no match.
            return result + 1;
        }
	}
}
