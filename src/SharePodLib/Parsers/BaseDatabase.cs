using System;
using System.IO;
using quameVik.CoreFoundation;
using SharePodLib.Exceptions;
using SharePodLib.Parsers.iTunesDB;

namespace SharePodLib.Parsers
{
	/// <summary>
	/// A database file of the phone: where it lies on the phone and on the PC, reading it into
	/// its root record and writing the root back.
	/// </summary>
	public abstract class BaseDatabase
	{
		protected string _databasePathOnPhone;
		protected string _databaseBakPathOnPhone;
		protected string _databaseSrcPathOnPhone;
		protected string _databasePathOnPC;
		protected CompatibilityType _compatibility = CompatibilityType.NotCompatible;

		private bool _loaded;

		public IPod IPod { get; protected set; }

		public abstract int Version { get; }

		public abstract void Parse();

		public abstract void Save();

		/// <summary>
		/// Copies the database from the phone to a temp file (or takes the template file when
		/// one is given) and reads it into the root. A database that fails to read is marked
		/// NotCompatible; the records read before the failure stay in the root.
		/// </summary>
		protected void ReadDatabase(iTunesDBRoot root, string templatePath)
		{
			_loaded = true;
			if (!string.IsNullOrEmpty(templatePath))
			{
				_databasePathOnPC = templatePath;
			}
			else
			{
				_databasePathOnPC = IPod.CreateTempPath();
				IPod.FileSystem.DownFromPhone(IPod.MobileAfcHandle, _databasePathOnPhone, _databasePathOnPC);
			}

			try
			{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(_databasePathOnPC)))
				{
					root.Read(IPod, reader);
				}
				_compatibility = CompatibilityType.Compatible;
			}
			catch (Exception ex)
			{
				Common.Log("Failed to read " + _databasePathOnPhone + ": " + ex.Message);
				_compatibility = CompatibilityType.NotCompatible;
			}
		}

		/// <summary>
		/// Writes the root to the PC copy and copies it to the phone.
		/// </summary>
		protected void WriteDatabase(iTunesDBRoot root)
		{
			if (string.IsNullOrEmpty(_databasePathOnPC))
				_databasePathOnPC = IPod.CreateTempPath();

			using (BinaryWriter writer = new BinaryWriter(File.Create(_databasePathOnPC)))
			{
				root.Write(writer);
			}

			if (!IPod.FileSystem.CopyToPhone(IPod.MobileAfcHandle, _databasePathOnPC, _databasePathOnPhone))
				throw new IOException("Could not copy the database to " + _databasePathOnPhone);
		}

		/// <summary>
		/// Puts the database as read (its PC copy) on the phone as the .bak file.
		/// </summary>
		internal void CopyBackupToPhone()
		{
			if (File.Exists(_databasePathOnPC))
				IPod.FileSystem.CopyToPhone(IPod.MobileAfcHandle, _databasePathOnPC, _databaseBakPathOnPhone);
		}

		/// <summary>
		/// Writes are allowed once the database has been read and was compatible.
		/// </summary>
		internal void AssertIsWritable()
		{
			if (!_loaded)
				throw new OperationNotAllowedException("The database has not been read");
			if (_compatibility != CompatibilityType.Compatible)
				throw new UnsupportedITunesVersionException("The database could not be read, so it is not written", _compatibility);
		}
	}
}
