using System;
using System.Collections.Generic;
using System.IO;
using quameVik.CoreFoundation;
using SharePodLib.Exceptions;
using SharePodLib.Parsers.Artwork;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib
{
	/// <summary>
	/// The track artwork database (iTunes_Control/Artwork/ArtworkDB) and its thumbnail files (F&lt;format id&gt;_1.ithmb
	/// beside it). The database is a header (mhfd) and three data sets (mhsd): the images (ImageList), the albums
	/// (ImageAlbumList) and the files, one entry (mhif) per thumbnail format with its image size. It is read from the
	/// phone on first use; each artwork added is rendered in the device's formats, its pixels appended to the .ithmb
	/// files, and the database and files are written back to the phone at once.
	/// </summary>
	internal class ArtworkDB
	{
		private const int HeaderSize = 0x84;
		private const int DataSetHeaderSize = 0x60;

		private readonly IPod _iPod;
		private readonly ImageList _imageList;
		private readonly ImageAlbumList _albumList = new ImageAlbumList();
		private bool _loaded;
		private bool _compatible = true;

		internal ArtworkDB(IPod iPod)
		{
			_iPod = iPod;
			_imageList = new ImageList(iPod);
		}

		private string Folder
		{
			get { return _iPod.FileSystem.iPath.iTunesControlFolder + "/Artwork"; }
		}

		private string DatabasePath
		{
			get { return Folder + "/ArtworkDB"; }
		}

		internal ImageList ImageList
		{
			get { Load(); return _imageList; }
		}

		/// <summary>
		/// False when the phone's ArtworkDB could not be read; it is then not written.
		/// </summary>
		internal bool IsCompatible
		{
			get { Load(); return _compatible; }
		}

		private void Load()
		{
			if (_loaded)
				return;
			_loaded = true;
			if (!_iPod.FileSystem.Exists(_iPod.MobileAfcHandle, DatabasePath))
				return;
			string local = _iPod.CreateTempPath();
			_iPod.FileSystem.DownFromPhone(_iPod.MobileAfcHandle, DatabasePath, local);
			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(local)))
				{
					reader.ReadChars(4);
					int headerSize = reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadInt32();
					reader.ReadInt32();
					int dataSets = reader.ReadInt32();
					reader.ReadInt32();
					uint nextId = reader.ReadUInt32();
					if (nextId > 0)
						_iPod.UniqueDB.Reserve(nextId - 1);
					reader.BaseStream.Seek(headerSize, SeekOrigin.Begin);
					for (int i = 0; i < dataSets; i++)
						ReadDataSet(reader);
				}
			}
			catch (Exception ex)
			{
				Common.Log("Failed to read " + DatabasePath + ": " + ex.Message);
				_compatible = false;
			}
		}

		private void ReadDataSet(BinaryReader reader)
		{
			long start = reader.BaseStream.Position;
			if (new string(reader.ReadChars(4)) != "mhsd")
				throw new ParseException("Expected record 'mhsd'", null);
			int headerSize = reader.ReadInt32();
			int sectionSize = reader.ReadInt32();
			int type = reader.ReadInt32();
			reader.BaseStream.Seek(start + headerSize, SeekOrigin.Begin);
			if (type == 1)
				_imageList.Read(_iPod, reader);
			else if (type == 2)
				_albumList.Read(_iPod, reader);
			// The file list is made anew from the images on each write.
			reader.BaseStream.Seek(start + sectionSize, SeekOrigin.Begin);
		}

		/// <summary>
		/// Renders the file in each of the device's artwork formats for the track, links it to the track, and
		/// writes the ArtworkDB and the .ithmb files to the phone.
		/// </summary>
		internal void AddTrackArtwork(Track track, string file)
		{
			if (!IsCompatible)
				throw new UnsupportedITunesVersionException("The ArtworkDB could not be read, so it is not written", CompatibilityType.NotCompatible);
			_imageList.SetImageForTrack(track, file);
			Save();
		}

		private void Save()
		{
			Dictionary<int, IPodImageFormat> files = WriteThumbnails();
			string local = _iPod.CreateTempPath();
			using (BinaryWriter writer = new BinaryWriter(File.Create(local)))
			{
				writer.Write("mhfd".ToCharArray());
				writer.Write(HeaderSize);
				writer.Write(0);
				writer.Write(0);
				writer.Write(2);
				writer.Write(3);
				writer.Write(0);
				writer.Write(_iPod.UniqueDB.PeekNextIrivaId());
				writer.Write(new byte[HeaderSize - 32]);
				WriteDataSet(writer, 1, _imageList.Write);
				WriteDataSet(writer, 2, _albumList.Write);
				WriteDataSet(writer, 3, w => WriteFileList(w, files));
				writer.BaseStream.Seek(8, SeekOrigin.Begin);
				writer.Write((int)writer.BaseStream.Length);
			}
			if (!_iPod.FileSystem.CopyToPhone(_iPod.MobileAfcHandle, local, DatabasePath))
				throw new IOException("Could not copy the ArtworkDB to " + DatabasePath);
		}

		/// <summary>
		/// Appends each pending size to its format's .ithmb file, one block of the format's block size a picture,
		/// and puts the files on the phone. Gives a size of each format in use.
		/// </summary>
		private Dictionary<int, IPodImageFormat> WriteThumbnails()
		{
			_iPod.FileSystem.CheckFolderByAFC(Folder);
			Dictionary<int, IPodImageFormat> files = new Dictionary<int, IPodImageFormat>();
			Dictionary<int, string> locals = new Dictionary<int, string>();
			foreach (IPodImage image in _imageList.Images())
			{
				foreach (IPodImageFormat format in image.Formats)
				{
					files[format.FormatId] = format;
					byte[] data = format.GetPendingImageData();
					if (data == null)
						continue;
					string name = string.Format("F{0}_1.ithmb", format.FormatId);
					string local;
					if (!locals.TryGetValue(format.FormatId, out local))
					{
						local = _iPod.CreateTempPath();
						locals[format.FormatId] = local;
						if (_iPod.FileSystem.Exists(_iPod.MobileAfcHandle, Folder + "/" + name))
							_iPod.FileSystem.DownFromPhone(_iPod.MobileAfcHandle, Folder + "/" + name, local);
					}
					using (FileStream stream = new FileStream(local, FileMode.Append))
					{
						int offset = (int)stream.Position;
						int blockSize = Math.Max(data.Length, new SupportedArtworkFormat((uint)format.FormatId).IThmbBlockSize);
						stream.Write(data, 0, data.Length);
						stream.Write(new byte[blockSize - data.Length], 0, blockSize - data.Length);
						format.SetLocation(":" + name, offset);
					}
				}
			}
			foreach (KeyValuePair<int, string> entry in locals)
			{
				string path = string.Format("{0}/F{1}_1.ithmb", Folder, entry.Key);
				if (!_iPod.FileSystem.CopyToPhone(_iPod.MobileAfcHandle, entry.Value, path))
					throw new IOException("Could not copy the thumbnails to " + path);
			}
			return files;
		}

		private static void WriteDataSet(BinaryWriter writer, int type, Action<BinaryWriter> writeChild)
		{
			long start = writer.BaseStream.Position;
			writer.Write("mhsd".ToCharArray());
			writer.Write(DataSetHeaderSize);
			writer.Write(0);
			writer.Write(type);
			writer.Write(new byte[DataSetHeaderSize - 16]);
			writeChild(writer);
			long end = writer.BaseStream.Position;
			writer.BaseStream.Seek(start + 8, SeekOrigin.Begin);
			writer.Write((int)(end - start));
			writer.BaseStream.Seek(end, SeekOrigin.Begin);
		}

		/// <summary>
		/// The file list (mhlf): an entry (mhif) of each format's id and image size.
		/// </summary>
		private static void WriteFileList(BinaryWriter writer, Dictionary<int, IPodImageFormat> files)
		{
			writer.Write("mhlf".ToCharArray());
			writer.Write(0x5C);
			writer.Write(files.Count);
			writer.Write(new byte[0x5C - 12]);
			foreach (IPodImageFormat format in files.Values)
			{
				writer.Write("mhif".ToCharArray());
				writer.Write(0x7C);
				writer.Write(0x7C);
				writer.Write(0);
				writer.Write(format.FormatId);
				writer.Write(format.ImageSize);
				writer.Write(new byte[0x7C - 24]);
			}
		}
	}
}
