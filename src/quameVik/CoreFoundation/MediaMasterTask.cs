using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A video's cover picture and its size and length, for the photo library. The decoding is done by ffmpeg and ffprobe
	/// (Debian's ffmpeg package), run as processes; without them, or for a file with no video, Info stays zero and
	/// CreateCover gives false.
	/// </summary>
	public class MediaMasterTask
	{
		public class MediaInfo
		{
			public int Width;
			public int Height;
			/// <summary>Seconds.</summary>
			public double Duration;
		}

		/// <summary>The device the video is for; the cover does not depend on it.</summary>
		public MediaMasterTask(string deviceIdentifier)
		{
			Info = new MediaInfo();
		}

		public string InputFile { get; set; }

		/// <summary>Where CreateCover writes the cover, a JPEG.</summary>
		public string OutputImage { get; set; }

		public MediaInfo Info { get; private set; }

		/// <summary>Reads Info from the video, then writes its first frame to OutputImage; false when there is none.</summary>
		public bool CreateCover()
		{
			string probe;
			if (!Run("ffprobe", string.Format("-v error -select_streams v:0 -show_entries stream=width,height:format=duration -of default=noprint_wrappers=1 \"{0}\"", InputFile), out probe))
				return false;
			foreach (string line in probe.Split('\n'))
			{
				string[] pair = line.Trim().Split('=');
				if (pair.Length != 2)
					continue;
				double value;
				if (!double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					continue;
				if (pair[0] == "width")
					Info.Width = (int)value;
				else if (pair[0] == "height")
					Info.Height = (int)value;
				else if (pair[0] == "duration")
					Info.Duration = value;
			}
			string ignored;
			return Info.Width > 0
				&& Run("ffmpeg", string.Format("-v error -y -i \"{0}\" -frames:v 1 -f image2 -c:v mjpeg \"{1}\"", InputFile, OutputImage), out ignored)
				&& File.Exists(OutputImage) && new FileInfo(OutputImage).Length > 0;
		}

		private static bool Run(string tool, string arguments, out string output)
		{
			output = string.Empty;
			try
			{
				ProcessStartInfo start = new ProcessStartInfo(tool, arguments);
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				start.RedirectStandardError = true;
				using (Process process = Process.Start(start))
				{
					process.StandardError.ReadToEndAsync();
					output = process.StandardOutput.ReadToEnd();
					process.WaitForExit();
					return process.ExitCode == 0;
				}
			}
			catch (Exception ex)
			{
				Common.Log(ex, "MediaMasterTask " + tool);
				return false;
			}
		}
	}
}
