// Stand-in for MonoMac's NSBundle (MonoMac.Foundation): the main bundle's localised strings, read from
// Resources/<language>.lproj/Localizable.strings ("key" = "value"; lines) beside the program's folder,
// where the code looks for its other resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace MonoMac.Foundation
{
	public class NSBundle : NSObject
	{
		private static NSBundle mainBundle;
		private readonly string resourcePath;
		private Dictionary<string, string> strings;

		private NSBundle(string resourcePath)
		{
			this.resourcePath = resourcePath;
		}

		public static NSBundle MainBundle
		{
			get
			{
				if (mainBundle == null)
				{
					Assembly program = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
					string dir = Path.GetDirectoryName(Path.GetFullPath(program.Location));
					mainBundle = new NSBundle(Path.Combine(Path.GetDirectoryName(dir) ?? dir, "Resources"));
				}
				return mainBundle;
			}
		}

		/// <summary>An unknown key gives value, or the key itself when value is empty.</summary>
		public string LocalizedString(string key, string value)
		{
			if (strings == null)
				strings = ReadStrings();
			string text;
			if (key != null && strings.TryGetValue(key, out text))
				return text;
			return string.IsNullOrEmpty(value) ? (key ?? string.Empty) : value;
		}

		private Dictionary<string, string> ReadStrings()
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			CultureInfo ui = CultureInfo.CurrentUICulture;
			foreach (string lang in new[] { ui.Name.Replace('-', '_'), ui.TwoLetterISOLanguageName, "en", "Base" })
			{
				string file = Path.Combine(Path.Combine(resourcePath, lang + ".lproj"), "Localizable.strings");
				if (!File.Exists(file))
					continue;
				Regex line = new Regex("^\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*=\\s*\"((?:[^\"\\\\]|\\\\.)*)\"\\s*;");
				foreach (string text in File.ReadAllLines(file))
				{
					Match m = line.Match(text);
					if (m.Success)
						result[Regex.Unescape(m.Groups[1].Value)] = Regex.Unescape(m.Groups[2].Value);
				}
				break;
			}
			return result;
		}
	}
}
