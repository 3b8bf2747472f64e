/*
 * Holds raw settings text and answers lookups by key, falling back to built-in defaults. Load
 * replaces the text, GetSetting returns the rest of the first record containing the key, and each
 * property returns that value or its default when it is empty. Until Load is called, every
 * property returns its default.
 */
using System;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Server setting.
    /// </summary>
    public class ServerSetting
    {
        private string SETTINGS;
        private static ServerSetting _Instance = null;
        private static object locker = new object();

        public ServerSetting()
        {
            SETTINGS = string.Empty;
        }
        public void Load(string content)
        {
            SETTINGS = content;
        }
        /// <summary>
        /// The outer test skips locking once the instance exists; the inner test keeps two threads
        /// that both passed it from each creating one.
        /// </summary>
        public static ServerSetting GetInstance()
        {
            if (_Instance == null)
            {
                lock (locker)
                {
                    if (_Instance == null)
                    {
                        _Instance = new ServerSetting();
                    }
                }
            }
            return _Instance;
        }
        
        private string GetSetting(string key)
        {
            // The verbatim pattern matches the literal characters backslash, n, backslash, n, not
            // real newlines; those and any '^' in the text become record breaks, so
            // /version/=11.0\n\n/x=1 gives two records.
            string[] _Settings = this.SETTINGS.Replace(@"\n\n", @"^").Split(new char[]{'^'});
            string _key = key + "=";
            string result = string.Empty;
            for (int i = 0; i < _Settings.Length; i++)
            {
                // Real newlines are ignored only for this test; the key may sit anywhere in a
                // record, and the first matching record wins.
                if (_Settings[i].Replace("\n", string.Empty).IndexOf(_key) != -1)
                {
                    // Every occurrence of the key text is removed, so /version/=11.0 yields 11.0;
                    // newlines in the record are kept.
                    result = _Settings[i].Replace(_key, string.Empty);
                    break;
                }
            }
            return result;
        }
        #region Properties
        /// <summary>
        /// 读取“/version/”返回的内容到变量
        /// </summary>
        public string AuthVersion
        {
            get
            {
                string _response = GetSetting("/version/");
                // An empty SETTINGS or a missing key yields an empty string, so the default is
                // used.
                if (_response.Length <= 0)
                {
                    return "10.0";
                }
                else
                {
                    return _response;
                }
            }
        }
        /// <summary>
        /// 读取“/authkit-user-agent/”返回的内容到变量
        /// </summary>
        public string AuthUserAgent
        {
            get
            {
                string _response = GetSetting("/authkit-user-agent/");
                if (_response.Length <= 0)
                {
                    return "AuthKit/1.0 (Macintosh; OS X 10.10.3) AppleWebKit/0600.5.17";
                }
                else
                {
                    return _response;
                }
            }
        }
        /// <summary>
        /// 读取“/itunes-user-agent/”返回的内容到变量
        /// </summary>
        public string iTunesVersion
        {
            get
            {
                string _response = GetSetting("/itunes-user-agent/");
                if (_response.Length <= 0)
                {
                    return "iTunes/12.2.0 (Macintosh; OS X 10.10.3) AppleWebKit/0600.5.17";
                }
                else
                {
                    return _response;
                }
            }
        }
        #endregion
    }
}
