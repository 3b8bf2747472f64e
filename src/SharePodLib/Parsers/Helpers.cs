using System;
using System.IO;

using SharePodLib.Exceptions;

namespace SharePodLib.Parsers
{
    public static class Helpers
    {
        /// <summary>
        /// Device timestamps count seconds from 1 Jan 1904, with no time zone applied. A uint
        /// covers about 136 years; for example, 86400 gives 2 Jan 1904.
        /// </summary>
        public static DateTime GetDateTimeFromTimeStamp(uint timestamp)
        {
            DateTime startDate = new DateTime(1904, 1, 1);
            return startDate.AddSeconds(timestamp);
        }

        /// <summary>
        /// This is the inverse of GetDateTimeFromTimeStamp. The cast drops fractional seconds, so 2
        /// Jan 1904 00:00:30.9 gives 86430.
        /// </summary>
        public static uint GetTimeStampFromDate(DateTime date)
        {
            DateTime startDate = new DateTime(1904, 1, 1);
            TimeSpan dateSpan = new TimeSpan(date.Ticks - startDate.Ticks);
            return (uint)dateSpan.TotalSeconds;
        }

        /// <summary>
        /// Converts an iTunes 8 iPod path to a Windows path
        /// </summary>
        /// <param name="path">iTunes 8 iPod path</param>
        /// <returns>Standard Windows path</returns>
        public static string iPodPathToStandardPath(string path)
        {
            // Every colon becomes a backslash, so ":iPod_Control:Music:F01:a.mp3" becomes
            // "\iPod_Control\Music\F01\a.mp3".
            return path.Replace(@":", @"\");
        }

        /// <summary>
        /// Converts a standard Windows path to an iTunes 8 iPod path
        /// </summary>
        /// <param name="path">standard Windows path</param>
        /// <returns>iTunes 8 iPod path</returns>
        public static string StandardPathToiPodPath(string path)
        {
            return path.Replace(@"\", @":");
        }

        /// <summary>
        /// Gets the iPod-styled directory syntax with a filename (e.g. get directory of :iPod_Control:Music:F01:Music.mp3)
        /// </summary>
        /// <param name="path">iPhone style location</param>
        /// <returns>The iPod style directory (for example, :iPod_Control:</returns>
        public static string GetiPhoneDirectory(string path)
        {
            return Path.GetDirectoryName(path).Replace(@"\iPod_Control", @":");
        }

        /// <summary>
        /// Converts an amount of seconds to a string with the time (e.g. 648s would be converted to 00:10:48)
        /// </summary>
        /// <param name="seconds">Amount of seconds</param>
        /// <returns>Standard time string</returns>
        public static string GetTimeString(long seconds)
        {
            // Hours are not capped at 24 and go past two digits when needed. For example, 3725
            // splits into 1 h, 2 min and 5 s, giving "01:02:05".
            int minutes = (int)(seconds / 60);
            int hours = minutes / 60;

            minutes -= (hours * 60);
            seconds = seconds - (minutes * 60) - (hours * 60 * 60);

            return hours.ToString("00") + minutes.ToString(":00") + seconds.ToString(":00");
        }

        /// <summary>
        /// Converts a file size to a string (e.g. 1572864 would be 1.5MB)
        /// </summary>
        /// <param name="fileSizeBytes">File size in Bytes</param>
        /// <param name="decimalPoints">Decimal points</param>
        /// <returns>Standard file size string</returns>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {
            // One MB is 1048576 bytes. Above 1024 MB the result is GB with one decimal and
            // banker's rounding, whatever decimalPoints says. The decimal separator follows the
            // current culture.
            var MB = fileSizeBytes / 1048576.0;

            if (MB > 1024)
            {
                var GB = (fileSizeBytes / 1073741824.0);
                var GBString = System.Math.Round(GB, 1, MidpointRounding.ToEven);
                return GBString.ToString() + "GB";
            }

            return System.Math.Round(MB, decimalPoints, MidpointRounding.AwayFromZero).ToString() + "MB";
        }

        internal static String GetFileFormat(FileInfo info)
        {
            // The match ignores case, and an unlisted extension gives an empty string.
            string ext = info.Extension.ToLower();
            if (ext == ".png")
            {
                return "PNG Image";
            }
            else if (ext == ".bmp")
            {
                return "BMP Image";
            }
            else if (ext == ".jpg")
            {
                return "JPG Image";
            }
            else if (ext == ".jpeg")
            {
                return "JPEG Image";
            }
            else if (ext == ".gif")
            {
                return "GIF Image";
            }
            else if (ext == ".tif")
            {
                return "TIF Image";
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The kind of a media file as the device lists it, from its extension.
        /// </summary>
        internal static string GetMediaFileType(FileInfo info)
        {
            switch (info.Extension.ToLower())
            {
                case ".mp3": return "MPEG audio file";
                case ".m4a": return "AAC audio file";
                case ".m4b": return "AAC audio book file";
                case ".m4r": return "Ringtone";
                case ".aa": return "Audible file";
                case ".wav": return "WAV audio file";
                case ".mp4":
                case ".m4v": return "MPEG-4 video file";
                case ".mov": return "QuickTime movie file";
                case ".epub": return "Book";
                case ".pdf": return "PDF document";
                default: return info.Extension.TrimStart('.').ToUpper() + " file";
            }
        }

        internal static int GetFormatIdFromExtension(string extension)
        {
            // Packs the first four uppercase characters into an int, one byte each, padding
            // shorter extensions with spaces. For example, ".mp3" becomes "MP3 ", then hex
            // 4d503320, then 1297101600.
            extension = extension.TrimStart(new char[] { '.' }).ToUpper().PadRight(4, ' ');
            string toHex = string.Empty;
            for (int i = 0; i < 4; i++)
            {
                toHex += Convert.ToString(extension[i], 16);
            }
            return Convert.ToInt32(toHex, 16);
        }

        /// <summary>
        /// The kind of a file in a sync change record: its format id, as GetFormatIdFromExtension
        /// packs it (".m4r" gives "M4R ").
        /// </summary>
        internal static int GetBlKind(string extension)
        {
            return GetFormatIdFromExtension(extension);
        }

        internal static int GetFormatIdFromFileExtension(string ext)
        {
            // The match ignores case. Only ".gif" maps to 301, and every other extension maps to
            // 502.
            switch (ext.ToLower())
            {
                case ".gif":
                    return 301;
            }
            return 502;
        }
    }

    
}
