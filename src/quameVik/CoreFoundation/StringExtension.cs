/*
 * Strips spaces, tabs, line breaks and several markup space sequences from a string by replacing
 * each regex match with nothing.
 */
using System;
using System.Text.RegularExpressions;
using MonoMac.Foundation;

namespace quameVik.CoreFoundation
{
	public static class StringExtension
	{
		public static string removeCharacter(string intput)
		{
			Regex my_Reg = new Regex(@" |　|&#8195|\f|\f|\n|\r|\r\n|\t|\v&nbsp;|&nbsp; |&nbsp;");
			return my_Reg.Replace(intput, delegate(Match m){return string.Empty; });
		}
	}
}
