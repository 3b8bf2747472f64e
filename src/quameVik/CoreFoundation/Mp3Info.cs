using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// File facts, tags and audio properties of one media file, read through TagLibSharp. Strings
	/// start empty; a value the file lacks stays empty (numbers 0). A file TagLibSharp cannot read
	/// keeps its file facts only.
	/// </summary>
	public class Mp3Info : IDisposable
	{
		public Mp3Info()
		{
		}

		/// <summary>
		/// loadPlayTime also reads the audio properties (duration, bit rate, sampling, MPEG header),
		/// which means scanning the audio data.
		/// </summary>
		public Mp3Info(string file, bool loadPlayTime)
		{
			// File facts are set outside the try, so a file TagLib rejects keeps them; a missing
			// file already throws at fileInfo.Length.
			FileInfo fileInfo = new FileInfo(file);
			this.FilePath = fileInfo.FullName;
			this.FileHash = Common.ToHexString(Common.GetMd5Array(this.FilePath));
			this.FileSize = fileInfo.Length;
			this.ModifyDate = fileInfo.LastWriteTime;
			this.MediaKind = KindOf(fileInfo.Extension);
			try
			{
				// ReadStyle.None skips the audio properties, hence the null check on Properties
				// below.
				using (TagLib.File media = TagLib.File.Create(file, loadPlayTime ? TagLib.ReadStyle.Average : TagLib.ReadStyle.None))
				{
					ReadTags(media.Tag);
					if (media.Properties != null)
						ReadProperties(media.Properties);
					// Opens the file a second time for reading while media is still open.
					this.Mp3DNA = AudioDigest(file, media.InvariantStartPosition, media.InvariantEndPosition);
				}
			}
			catch (TagLib.UnsupportedFormatException)
			{
			}
			catch (TagLib.CorruptFileException)
			{
			}
		}

		private void ReadTags(TagLib.Tag tag)
		{
			this.Title = tag.Title ?? string.Empty;
			this.Artist = tag.FirstPerformer ?? string.Empty;
			this.Album = tag.Album ?? string.Empty;
			this.AlbumArtist = tag.FirstAlbumArtist ?? string.Empty;
			this.Composer = tag.FirstComposer ?? string.Empty;
			this.Genre = tag.FirstGenre ?? string.Empty;
			this.Comment = tag.Comment ?? string.Empty;
			this.Lyrics = tag.Lyrics ?? string.Empty;
			// A tag number of 0 means unset and becomes an empty string.
			this.Year = NumberText(tag.Year);
			this.TrackNumber = NumberText(tag.Track);
			this.TrackCount = NumberText(tag.TrackCount);
			this.DiskNumber = NumberText(tag.Disc);
			this.DiskCount = NumberText(tag.DiscCount);
			this.BPM = NumberText(tag.BeatsPerMinute);
			foreach (TagLib.IPicture picture in tag.Pictures)
				this.AlbumImage.Add(picture.Data.Data);
			this.HasPictures = this.AlbumImage.Count > 0;
		}

		private void ReadProperties(TagLib.Properties properties)
		{
			this.Duration = properties.Duration.TotalSeconds;
			// AudioBitrate is in kilobits per second, so 320 becomes 320000.
			this.BitRate = properties.AudioBitrate * 1000;
			this.Sampling = properties.AudioSampleRate;
			this.VideoWidth = properties.VideoWidth;
			this.VideoHeight = properties.VideoHeight;
			// 0 channels gives an empty string through NumberText; counts above 2 give their
			// digits.
			this.SoundTrack = properties.AudioChannels == 1 ? "Mono" : properties.AudioChannels == 2 ? "Stereo" : NumberText((uint)properties.AudioChannels);
			foreach (TagLib.ICodec codec in properties.Codecs)
			{
				if (codec is TagLib.Mpeg.AudioHeader)
				{
					TagLib.Mpeg.AudioHeader header = (TagLib.Mpeg.AudioHeader)codec;
					this.MpegVersion = header.Version.ToString();
					this.LayerVersion = "Layer" + header.AudioLayer;
					// An MPEG header replaces the channel text with its ChannelMode name; with
					// several headers the last one wins.
					this.SoundTrack = header.ChannelMode.ToString();
				}
			}
		}

		/// <summary>
		/// MD5 of the audio data between the tags, so retagging a file keeps its DNA. Also picks the
		/// LAME encoder name out of the first frame when there is one.
		/// </summary>
		private string AudioDigest(string file, long start, long end)
		{
			using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
			using (MD5 md5 = MD5.Create())
			{
				// If end is not past start, nothing is hashed and the result is the MD5 of empty
				// input.
				stream.Position = start;
				byte[] buffer = new byte[65536];
				long left = end - start;
				bool first = true;
				int read;
				// The count passed to Read never exceeds 65536, so the int cast is exact.
				while (left > 0 && (read = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0)
				{
					if (first)
						this.LameTag = FindLameTag(buffer, Math.Min(read, 2048));
					first = false;
					md5.TransformBlock(buffer, 0, read, null, 0);
					left -= read;
				}
				md5.TransformFinalBlock(buffer, 0, 0);
				return Common.ToHexString(md5.Hash);
			}
		}

		/// <summary>
		/// Returns "LAME" plus up to five printable ASCII characters (codes 33 to 126), nine at
		/// most, or an empty string.
		/// </summary>
		private static string FindLameTag(byte[] data, int count)
		{
			string text = Encoding.ASCII.GetString(data, 0, count);
			int index = text.IndexOf("LAME", StringComparison.Ordinal);
			if (index < 0)
				return string.Empty;
			int length = 4;
			// E.g. bytes "LAME3.100 " give "LAME3.100"; a space or a control byte ends the name.
			while (length < 9 && index + length < count && data[index + length] > 32 && data[index + length] < 127)
				length++;
			return text.Substring(index, length);
		}

		private static string NumberText(uint value)
		{
			return value == 0 ? string.Empty : value.ToString();
		}

		private static Media_Kind KindOf(string extension)
		{
			// extension includes the dot and matching ignores case; anything unlisted, even an
			// empty extension, is Audio.
			switch (extension.ToLower())
			{
				case ".mp3":
					return Media_Kind.MP3;
				case ".aac":
					return Media_Kind.AAC;
				case ".m4a":
					return Media_Kind.M4A;
				case ".m4r":
					return Media_Kind.M4R;
				case ".mp4":
				case ".m4v":
				case ".mov":
					return Media_Kind.MP4;
			}
			return Media_Kind.Audio;
		}

		public virtual void Dispose()
		{
		}

		public string FilePath { get; set; } = string.Empty;

		/// <summary>MD5 (hex) of FilePath.</summary>
		public string FileHash { get; set; } = string.Empty;

		public long FileSize { get; set; }

		public DateTime ModifyDate { get; set; }

		public string Mp3DNA { get; set; } = string.Empty;

		public string Title { get; set; } = string.Empty;

		public string Artist { get; set; } = string.Empty;

		public string Album { get; set; } = string.Empty;

		public string AlbumArtist { get; set; } = string.Empty;

		public string Composer { get; set; } = string.Empty;

		public string Genre { get; set; } = string.Empty;

		public string Comment { get; set; } = string.Empty;

		public string Year { get; set; } = string.Empty;

		public string TrackNumber { get; set; } = string.Empty;

		public string TrackCount { get; set; } = string.Empty;

		public string DiskNumber { get; set; } = string.Empty;

		public string DiskCount { get; set; } = string.Empty;

		public string BPM { get; set; } = string.Empty;

		public string Lyrics { get; set; } = string.Empty;

		public bool HasLyrics
		{
			get { return this.Lyrics.Length > 0; }
		}

		/// <summary>The embedded pictures' bytes.</summary>
		public List<byte[]> AlbumImage { get; } = new List<byte[]>();

		public bool HasPictures { get; set; }

		public string MpegVersion { get; set; } = string.Empty;

		public string LayerVersion { get; set; } = string.Empty;

		public string LameTag { get; set; } = string.Empty;

		public string SoundTrack { get; set; } = string.Empty;

		/// <summary>Bits per second.</summary>
		public int BitRate { get; set; }

		/// <summary>Samples per second.</summary>
		public int Sampling { get; set; }

		/// <summary>Seconds.</summary>
		public double Duration { get; set; }

		public int VideoWidth { get; set; }

		public int VideoHeight { get; set; }

		public Media_Kind MediaKind { get; set; }
	}
}
