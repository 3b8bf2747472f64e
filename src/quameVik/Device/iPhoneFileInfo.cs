/*
 * Parses a semicolon-separated list of key=value attributes into file metadata and exposes it
 * through read-only properties. The parsing constructor first runs the default constructor, so any
 * field whose key is absent keeps its empty or zero value. Each key is lowercased and matched
 * against a static lookup table shared by all instances, which selects the field to set. Times are
 * stored as raw counts and the size as text, and both are converted only when their properties are
 * read.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

using quameVik.Device;

namespace quameVik.Device
{
	public class iPhoneFileInfo
	{
		private string m_strAttributes;

		private bool m_isDirectory;

		private long m_birthtime;

		private string m_name;

		private string m_type;

		private string m_LinkTarget;

		private long m_mtime;

		private string m_size;

		private string m_fileMode;

		private static Dictionary<string, int> _switchMap;

		public bool isDirectory
		{
			get
			{
				return this.m_isDirectory;
			}
		}

		public string LinkTarget
		{
			get
			{
				return this.m_LinkTarget;
			}
		}

		public DateTime st_birthtime
		{
            get
            {
                // The stored count is divided by 1,000,000,000 and truncated to whole seconds,
                // which are added to 1970-01-01. For example, 1500000000123456789 becomes
                // 1500000000 seconds.
                return Convert.ToDateTime(DateAndTime.DateAdd("1970-01-01", "s", (int)(this.m_birthtime / 1000000000.0)));
            }
		}

		public DateTime st_mtime
		{
            get
            {
                return Convert.ToDateTime(DateAndTime.DateAdd("1970-01-01", "s", (int)(this.m_mtime / 1000000000.0)));
            }
		}

		public long st_size
		{
			get
			{
				// A missing or empty size reads as 0; any other text goes through Convert.ToInt64,
				// which throws on non-numeric text.
				if (this.m_size == null)
				{
					return 0L;
				}
				if (this.m_size.Length == 0)
				{
					return 0L;
				}
				return Convert.ToInt64(this.m_size);
			}
		}

		public iPhoneFileInfo()
		{
			this.m_name = string.Empty;
			this.m_LinkTarget = string.Empty;
			this.m_fileMode = string.Empty;
			this.m_size = string.Empty;
			this.m_strAttributes = string.Empty;
            this.m_isDirectory = false;
            this.m_type = string.Empty;
            this.m_birthtime = 0L;
            this.m_mtime = 0L;
		}

		/// <summary>
		/// Later duplicates of a key overwrite earlier ones, and unrecognised keys are skipped.
		/// </summary>
		public iPhoneFileInfo(string attributes, bool isDirectory) : this()
		{
			this.m_isDirectory = isDirectory;
			this.m_strAttributes = attributes;
			string[] strItem = attributes.Split(new char[] { ';' });
			for (int i = 0; i < strItem.Length; i++)
			{
				string item = strItem[i];
				string[] arrValue = item.Split(new char[] { '=' });
				// Only entries with exactly one '=' are used, so "a=b=c" or a bare "a" is ignored.
				if (arrValue.Length == 2)
				{
					string text = arrValue[0].ToString().ToLower();
					if (text != null)
					{
						// The table is built on first use and then reused by every later instance.
						if (iPhoneFileInfo._switchMap == null)
						{
							Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
							dictionary.Add(Locales.GetString("naz922nazrrfyCumqpjec5vrqfyrqha5vpqpjmcAsyjxvfc8nfZsyfnhs", " :tmark", "t"), 0);
							dictionary.Add(Locales.GetString("ma3saueta;d=secus", "_names"), 1);
							dictionary.Add(Locales.GetString("ma922ma922drrfyCumqpjec5vrqfyrqha5vpqpjmcAsyjxvfc8nfZsyfnhs", "-zone"), 2);
							dictionary.Add(Locales.GetString("ma922ma922exect5vrqfyrqha5vpqpjmcAsyjxvfc8nfZsyfnhs", "-enone"), 3);
							dictionary.Add(Locales.GetString("nazrrfyDerip€vnpcG", "B€_in_"), 4);
							dictionary.Add(Locales.GetString("m9_sdbo;e=lrac", "_clo_b_1"), 5);
							dictionary.Add(Locales.GetString("m9_srrmaoCoaqeEt;os=tset", "_SaCha_"), 6);
							iPhoneFileInfo._switchMap = dictionary;
						}
						int num;
                        if (iPhoneFileInfo._switchMap.TryGetValue(text, out num))
						{
							switch (num)
							{
							case 0:
								this.m_size = arrValue[1];
								continue;
							case 1:
								this.m_name = arrValue[1];
								continue;
							case 2:
								this.m_fileMode = arrValue[1];
								continue;
							case 3:
								this.m_type = arrValue[1];
								continue;
							case 4:
								this.m_LinkTarget = arrValue[1];
								continue;
							case 5:
								// Both time values must be integer text, or Convert.ToInt64 throws
								// and the constructor fails.
								this.m_mtime = Convert.ToInt64(arrValue[1]);
								continue;
							case 6:
								this.m_birthtime = Convert.ToInt64(arrValue[1]);
								continue;
							default:
								continue;
							}
						}
					}
				}
			}
		}
	}
}
