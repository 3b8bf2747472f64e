/*
 * Holds the metadata of a track that is about to be added, as plain public fields with
 * empty-string defaults. The Mp3Info constructor copies the tag text and marks the track as audio
 * rather than video. It scales bitrate and duration, and turns numeric tag strings into ints only
 * when they are made up entirely of digits. A file-name title is used when the tag has no title.
 */
using System;
using System.Text;

using SharePodLib.Parsers.iTunesDB;
using quameVik.CoreFoundation;
using quameVik.Device;
using SharePodLib.Parsers.Artwork;

namespace SharePodLib
{
    /// <summary>
    /// Create this class because Parser folder never reference UI.
    /// </summary>
    public class NewTrack : EventArgs
    {

        public string Title = string.Empty;
        public string Artist = string.Empty;
        public string Album = string.Empty;
        public string Comments = string.Empty;
        public string FilePath = string.Empty;
        public string Genre = string.Empty;
        public int Length;
        public int Bitrate;
        public int SampleRate;
        public string Composer = string.Empty;
        public string DescriptionText = string.Empty;
        public int TrackNumber;
        public int Year;
        public int Width;
        public int Height;
        public int AlbumTrackCount;
        public int DiscNumber;
        public int TotalDiscCount;
        public string AlbumArtist = string.Empty;
        public bool? IsVideo = null;
        public string ArtworkFile = string.Empty;
        public bool HasLyrics;

        public MediaType MediaType = MediaType.Unknown;

        public object Tag;

        public NewTrack()
        {

        }

        public NewTrack(Mp3Info info)
        {
            FilePath = info.FilePath;
            Title = info.Title;
            Album = info.Album;
            Artist = info.Artist;

            AlbumArtist = info.AlbumArtist;
            Composer = info.Composer;
            Comments = info.Comment;
            Genre = info.Genre;

            // Integer division truncates, so both 128000 and 128999 become 128.
            Bitrate = info.BitRate / 1000;
            SampleRate = info.Sampling;
            // The duration is multiplied by 1000 and truncated by the cast, e.g. 215.4567 becomes
            // 215456.
            Length = (int)(info.Duration * 1000);
            IsVideo = false;
            HasLyrics = info.HasLyrics;
            MediaType = MediaType.Audio;

            // Each numeric field stays 0 unless its tag string is made up only of ASCII digits, so
            // "3/12" leaves TrackNumber at 0 and "2004" gives Year 2004.
            if (info.Year.Length > 0 && IsNumber(info.Year) )
            {
                Year = Convert.ToInt32(info.Year);
            }

            if (info.TrackNumber.Length > 0 && IsNumber(info.TrackNumber))
            {
                TrackNumber = Convert.ToInt32(info.TrackNumber);
            }

            if (info.DiskNumber.Length > 0 && IsNumber(info.DiskNumber))
            {
                DiscNumber = Convert.ToInt32(info.DiskNumber);
            }

            if (info.DiskCount.Length > 0 && IsNumber(info.DiskCount))
            {
                TotalDiscCount = Convert.ToInt32(info.DiskCount);
            }

            if (info.TrackCount.Length > 0 && IsNumber(info.TrackCount))
            {
                AlbumTrackCount = Convert.ToInt32(info.TrackCount);
            }

            // Runs after the tag copy, so an empty or null tag title falls back to the bare file
            // name, e.g. "C:\Music\song.mp3" gives "song".
            if (string.IsNullOrEmpty(this.Title))
            {
                this.Title = System.IO.Path.GetFileNameWithoutExtension(info.FilePath);
            }



        }

        /// <summary>
        /// Returns true only when every character encodes to an ASCII byte from 48 to 57 ('0' to
        /// '9'). Signs, spaces and separators fail, so "-5" and " 7" are false. ASCIIEncoding turns
        /// non-ASCII characters into '?' (63), so they fail too. Null or empty input returns false
        /// before any encoding.
        /// </summary>
        private bool IsNumber(string number)
        {
            if (number == null || number.Length == 0)
            {
                return false;
            }

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();

            byte[] bytestr = encoding.GetBytes(number);

            foreach (byte c in bytestr)
            {
                if (c < 48 || c > 57)
                {
                    return false;
                }
            }

            return true;

        }

    }
}
