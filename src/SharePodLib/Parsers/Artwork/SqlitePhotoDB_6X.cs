/*
 * Reads a device's photo library database over the shared SQLite connection into album and photo
 * lists, and turns pending album and asset changes into SQL text plus binary parameters. The
 * subclass sets the two entity numbers its statements use, then overrides the loaders. LoadIDs
 * records the highest existing IDs and folder and file numbers, LoadItems fills mPhotoItems, and
 * LoadAlbums groups album rows and may fill the library album from mPhotoItems, so items must
 * already be loaded for that fill to work. SQLAlbum and SQLAsset append insert and update
 * statements to one builder and delete statements to another, and they collect UUID and location
 * blobs as named parameters. SyncPhotoEventArgs carries progress counts, sizes and the current
 * item during a sync.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Data.SQLite3;
using System.IO;
using quameVik.Device;
using quameVik.CoreFoundation;
using SharePodLib.Parsers.Artwork;

namespace SharePodLib.Parsers.Artwork
{

	/// <summary>
	/// Progress data for a photo sync: a position within a count, bytes moved out of a total, and
	/// the item being handled.
	/// </summary>
	public class SyncPhotoEventArgs : EventArgs
	{
		private int mIndex;

		private int mTotal;

		private long mTotalSize;

		private long mTransSize;

		private PhotoItem mCurrent;

		private bool mContinue;

		/// <summary>
		/// Total and TotalSize start at 1 rather than 0, so a ratio such as Index / Total or
		/// TransSize / TotalSize does not divide by zero before they are set.
		/// </summary>
		public SyncPhotoEventArgs()
		{
			this.mTotal = 1;
			this.mTotalSize = 1L;
			this.mContinue = true;
		}

		public int Index
		{
			get
			{
				return this.mIndex;
			}
			set
			{
				this.mIndex = value;
			}
		}

		public int Total
		{
			get
			{
				return this.mTotal;
			}
			set
			{
				this.mTotal = value;
			}
		}

		public long TotalSize
		{
			get
			{
				return this.mTotalSize;
			}
			set
			{
				this.mTotalSize = value;
			}
		}

		public long TransSize
		{
			get
			{
				return this.mTransSize;
			}
			set
			{
				this.mTransSize = value;
			}
		}

		public PhotoItem Current
		{
			get
			{
				return this.mCurrent;
			}
			set
			{
				this.mCurrent = value;
			}
		}
	}

	/// <summary>
	/// Reader for this database layout, in which albums and assets carry the entity numbers 8 and
	/// 0xF. These values are written into the generated album and asset statements.
	/// </summary>
	public class SqlitePhotoDB_6X : SqlitePhotoDB_5X
	{
		public SqlitePhotoDB_6X(quameVik.Device.iPhoneDevice device)
			: base(device)
		{
			this.Z_ENT_ALBUM = 8;
			this.Z_ENT_ASSET = 0xF;
		}

		/// <summary>
		/// Runs the main album query and copies its rows in result order. It returns null, not an
		/// empty list, when the query gives no rows, returns null or throws, and a null result
		/// makes LoadAlbums try the fallback query.
		/// </summary>
		private List<DataRow> LoadAlbumRows()
		{
			List<DataRow> list = null;
			try
			{
				String sql = EncryptedStrings.Get(267994);
				DataTable dt = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dt != null && dt.Rows.Count > 0)
				{
					list = new List<DataRow>();
					foreach (DataRow row in dt.Rows)
					{
						list.Add(row);
					}
				}
			}
			catch
			{

			}
			return list;
		}

		private List<DataRow> LoadAlbumRowsFallback()
		{
			List<DataRow> list = null;
			try
			{
				String sql = EncryptedStrings.Get(268894);
				DataTable dt = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dt != null && dt.Rows.Count > 0)
				{
					list = new List<DataRow>();
					// Select keeps only the rows that match the filter and puts them in the sort
					// order. If the table has rows but none match, an empty list comes back
					// instead of null, so LoadAlbums clears its albums and adds none.
					DataRow[] rows = dt.Select(EncryptedStrings.Get(258836), EncryptedStrings.Get(258924));
					foreach (DataRow row in rows)
					{
						list.Add(row);
					}
				}
			}
			catch
			{

			}
			return list;
		}

		/// <summary>
		/// Each row carries one album's fields plus at most one asset ID, so an album with n assets
		/// spans n rows. These rows are folded into one AlbumItem per album.
		/// </summary>
		protected override void LoadAlbums()
		{
			try
			{
				List<DataRow> list = this.LoadAlbumRows();
				if (list == null)
				{
					list = this.LoadAlbumRowsFallback();
				}
				if (list == null)
				{
					return;
				}
				// Albums are cleared only once a row list exists. When both queries yield null,
				// the albums loaded earlier stay as they were.
				this.mAlbumList.Clear();
				AlbumItem libraryAlbum = null;
				AlbumItem album = null;
				int lastAlbumId = 0;
				foreach (DataRow row in list)
				{
					int albumId = Common.GetValue<int>(row[EncryptedStrings.Get(258978)], 0);
					// Rows must come grouped by album ID. A new album starts only when the ID
					// differs from the previous row, and lastAlbumId starts at 0, so a row with ID
					// 0 never opens one.
					if (albumId != lastAlbumId)
					{
						album = new AlbumItem();
						album.ID = albumId;
						album.ENT = pNameENT.Album;
						album.Kind = (pAlbumKind)Common.GetValue<int>(row[EncryptedStrings.Get(258990)], (int)pAlbumKind.AlbumPC);
						album.OPT = Common.GetValue<int>(row[EncryptedStrings.Get(259004)], 0);
						album.Title = Common.GetValue<string>(row[EncryptedStrings.Get(259018)], string.Empty);
						album.Count = Common.GetValue<int>(row[EncryptedStrings.Get(259034)], 0);
						album.ZUUID = Common.GetValue<byte[]>(row[EncryptedStrings.Get(259062)], null);
						// Only PC-made albums raise mMaxUUID. This running maximum is shared with
						// LoadItems, where photo-data assets raise it too.
						if (album.Kind == pAlbumKind.AlbumPC)
						{
							if (album.UUID > this.mMaxUUID)
							{
								this.mMaxUUID = album.UUID;
							}
						}
						lastAlbumId = albumId;
						this.mAlbumList.Add(album);
					}
					// The switch runs for every row, not only an album's first row, so the same
					// album is reassigned repeatedly with no effect. If several albums share one
					// of these kinds, the last one read wins.
					switch (album.Kind)
					{
						case pAlbumKind.CameraDesc:
							this.mCameraDesc = album;
							break;
						case pAlbumKind.CameraAsc:
							this.mCameraAsc = album;
							break;
						case pAlbumKind.AlbumLib:
							album.IsMaster = true;
							libraryAlbum = album;
							break;
					}
					// A DBNull asset column adds nothing, so an album can exist with an empty
					// Assets list.
					if (row[EncryptedStrings.Get(269542)] is DBNull == false)
					{
						int assetId = Common.GetValue<int>(row[EncryptedStrings.Get(269542)], 0);
						album.Assets.Add(assetId);
					}
				}
				if (libraryAlbum != null)
				{
					// A library album whose UUID is 0 gets a new one from CreateUUID.
					if (libraryAlbum.UUID == 0)
					{
						libraryAlbum.ZUUID = this.CreateUUID(pUUIDLibrary._100);
					}
					// An empty library album is filled with every loaded photo-data item, and
					// duplicate IDs are skipped. This reads mPhotoItems, so LoadItems must run
					// first or the album stays empty.
					if (libraryAlbum.Assets.Count == 0)
					{
						foreach (PhotoItem photoItem in this.mPhotoItems)
						{
							if (photoItem.AssetType == pAssetType.PhotoData && !libraryAlbum.Assets.Contains(photoItem.ID))
							{
								libraryAlbum.Assets.Add(photoItem.ID);
							}
						}
					}
				}
			}
			catch
			{

			}
		}

		protected override void LoadIDs()
		{
			try
			{
				// Each query takes the value in the first column of its first row. A query with no
				// rows leaves its counter unchanged, and an exception skips every later query.
				string sql = string.Empty;
				DataTable dataTable = null;
				sql = EncryptedStrings.Get(269566);
				dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mMaxThumbIndex = Common.GetValue<int>(dataTable.Rows[0][0], 0);
				}
				sql = EncryptedStrings.Get(269676);
				dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mMaxGenericAlbumID = Common.GetValue<int>(dataTable.Rows[0][0], 0);
				}
				sql = EncryptedStrings.Get(269764);
				dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mMaxGenericAssetID = Common.GetValue<int>(dataTable.Rows[0][0], 0);
				}
				sql = EncryptedStrings.Get(269852);
				dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mMaxAddtionID = Common.GetValue<int>(dataTable.Rows[0][0], 0);
				}
				sql = EncryptedStrings.Get(269966);
				dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mMax_X_AlbumLists = Common.GetValue<int>(dataTable.Rows[0][0], 0);
				}
				sql = EncryptedStrings.Get(270088);
				// This query is a format template filled with mMax_X_AlbumLists, so the preceding
				// query must run first to set that value.
				dataTable = SQLite3Class.ExecuteSQL(string.Format(sql, this.mMax_X_AlbumLists), this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mMaxFOK_X_Albums = Common.GetValue<int>(dataTable.Rows[0][0], 0);
				}
				sql = EncryptedStrings.Get(270248);
				dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					// Scans every row's directory and title to find, for each of two folder
					// suffixes, the highest folder number and the highest file number seen with
					// it.
					foreach (DataRow row in dataTable.Rows)
					{
						string directory = Common.GetValue<string>(row[EncryptedStrings.Get(260050)], string.Empty);
						string title = Common.GetValue<string>(row[EncryptedStrings.Get(259018)], string.Empty);
						if (directory.EndsWith(EncryptedStrings.Get(260074), StringComparison.OrdinalIgnoreCase))
						{
							// The folder name and the title after its first four characters must
							// both parse as integers. A row that fails is skipped, and later rows
							// are still read.
							int dirNumber;
							int fileNumber;
							if (!int.TryParse(Path.GetFileName(directory), out dirNumber) || title.Length < 4 || !int.TryParse(title.Substring(4), out fileNumber))
							{
								continue;
							}
							// A higher folder number resets the file number to that row's value,
							// while an equal or lower folder only raises it. From a lower start,
							// rows (100, 5), (101, 2), (100, 9) end at folder 101 and file 9,
							// because the third row still raises the file number.
							if (this.mLastDirectoryNumberCamera < dirNumber)
							{
								this.mLastDirectoryNumberCamera = dirNumber;
								this.mLastFileNumberCamera = fileNumber;
							}
							else if (fileNumber > this.mLastFileNumberCamera)
							{
								this.mLastFileNumberCamera = fileNumber;
							}
						}
						else if (directory.EndsWith(EncryptedStrings.Get(260088), StringComparison.OrdinalIgnoreCase))
						{
							// Same rules as the branch above, applied to the second folder suffix.
							// A directory that ends in neither suffix is ignored.
							int dirNumber;
							int fileNumber;
							if (!int.TryParse(Path.GetFileName(directory), out dirNumber) || title.Length < 4 || !int.TryParse(title.Substring(4), out fileNumber))
							{
								continue;
							}
							if (this.mLastDirectoryNumberPhoto < dirNumber)
							{
								this.mLastDirectoryNumberPhoto = dirNumber;
								this.mLastFileNumberPhoto = fileNumber;
							}
							else if (fileNumber > this.mLastFileNumberPhoto)
							{
								this.mLastFileNumberPhoto = fileNumber;
							}
						}
					}
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Builds one PhotoItem per row whose file name is non-empty, with its path joined from the
		/// directory and file name columns by a template. The list is cleared only when the query
		/// returns rows, so an empty or failed query keeps the earlier items.
		/// </summary>
		protected override void LoadItems()
		{
			try
			{
				string sql = EncryptedStrings.Get(270538);
				DataTable dataTable = SQLite3Class.ExecuteSQL(sql, this.mConn);
				if (dataTable != null && dataTable.Rows.Count > 0)
				{
					this.mPhotoItems.Clear();
					foreach (DataRow row in dataTable.Rows)
					{
						string fileName = Common.GetValue<string>(row[EncryptedStrings.Get(261266)], string.Empty);
						string directory = Common.GetValue<string>(row[EncryptedStrings.Get(260050)], string.Empty);
						if (fileName.Length != 0)
						{
							PhotoItem photoItem = new PhotoItem(string.Format(EncryptedStrings.Get(210372), directory, fileName));
							photoItem.ID = Common.GetValue<int>(row[EncryptedStrings.Get(258978)], 0);
							photoItem.ENT = pNameENT.GenericAsset;
							// Stored timestamps go through ConvertToPcTime, and SQLAsset applies
							// ConvertToPhoneTime to turn them back.
							photoItem.CreateDate = this.ConvertToPcTime(Common.GetValue<long>(row[EncryptedStrings.Get(261288)], 0L));
							photoItem.ModifyDate = this.ConvertToPcTime(Common.GetValue<long>(row[EncryptedStrings.Get(261316)], 0L));
							photoItem.SortDate = this.ConvertToPcTime(Common.GetValue<long>(row[EncryptedStrings.Get(261354)], 0L));
							photoItem.Width = Common.GetValue<int>(row[EncryptedStrings.Get(261378)], 0);
							photoItem.Height = Common.GetValue<int>(row[EncryptedStrings.Get(261394)], 0);
							photoItem.ThumbIndex = Common.GetValue<int>(row[EncryptedStrings.Get(261412)], 0);
							photoItem.AddtionID = Common.GetValue<int>(row[EncryptedStrings.Get(261446)], 0);
							photoItem.Duration = Common.GetValue<double>(row[EncryptedStrings.Get(261492)], 0.0);
							photoItem.FileSize = Common.GetValue<long>(row[EncryptedStrings.Get(261514)], 0L);
							photoItem.Type = this.GetItemType(Common.GetValue<string>(row[EncryptedStrings.Get(261552)], string.Empty));
							photoItem.AssetType = (pAssetType)Common.GetValue<int>(row[EncryptedStrings.Get(261600)], 0);
							photoItem.ZUUID = Common.GetValue<byte[]>(row[EncryptedStrings.Get(259062)], null);
							// A negative stored size is replaced by the size in the device's file
							// info for the item path. If no info comes back, the negative size
							// stays.
							if (photoItem.FileSize < 0L)
							{
								iPhoneFileInfo iPhoneFileInfo = null;
								this.mDevice.IsDirectoryByAFC(photoItem.FilePathOnPhone, ref iPhoneFileInfo);
								if (iPhoneFileInfo != null)
								{
									photoItem.FileSize = iPhoneFileInfo.st_size;
								}
							}
							// Photo-data assets raise mMaxUUID. Every other asset type takes its
							// modify date as its sort date.
							if (photoItem.AssetType == pAssetType.PhotoData)
							{
								if (photoItem.UUID > this.mMaxUUID)
								{
									this.mMaxUUID = photoItem.UUID;
								}
							}
							else
							{
								photoItem.SortDate = photoItem.ModifyDate;
							}
							this.mPhotoItems.Add(photoItem);
						}
					}
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Counts the album's assets as videos (MOV, MP4, M4V) or photos by matching each ID
		/// against mPhotoItems. An ID with no loaded item counts as neither, and the search costs
		/// assets times items.
		/// </summary>
		protected override void SQLAlbum(AlbumItem pFolder, StringBuilder sBuilder, StringBuilder sBuilderDel, List<SQLiteParameter> listParas)
		{
			int photoCount = 0;
			int videoCount = 0;
			foreach (int assetId in pFolder.Assets)
			{
				foreach (PhotoItem photoItem in this.mPhotoItems)
				{
					if (photoItem.ID == assetId)
					{
						if (photoItem.Type == pItemType.MOV || photoItem.Type == pItemType.MP4 || photoItem.Type == pItemType.M4V)
						{
							videoCount++;
						}
						else
						{
							photoCount++;
						}
						break;
					}
				}
			}
			int orderKey = 0;
			pChangeType operation = pFolder.Operation;		
			if (operation != pChangeType.Add)
			{
				if (operation != pChangeType.Del)
				{
					if (operation == pChangeType.Mod)
					{
						// The key asset is the last asset, or the first one for a CameraAsc album.
						// An empty album uses 0.
						int keyAssetId = 0;
						if (pFolder.Assets.Count > 0)
						{
							if (pFolder.Kind != pAlbumKind.CameraAsc)
							{
								keyAssetId = pFolder.Assets[pFolder.Assets.Count - 1];
							}
							else
							{
								keyAssetId = pFolder.Assets[0];
							}
						}
						string albumSql = EncryptedStrings.Get(272630);
						// OPT is raised on the album object itself before it is written, so each
						// further Mod call for the same album writes a higher value.
						pFolder.OPT++;
						sBuilder.AppendLine(string.Format(albumSql, new object[]
						{
                            pFolder.OPT,
                            pFolder.Assets.Count,
                            photoCount,
                            videoCount,
                            keyAssetId,
                            this.Z_ENT_ASSET,
                            SqlClass.ReplaceSqlStr(pFolder.Title),
                            pFolder.ID
						}));
						// The album's old asset links are queued for deletion, and one new link
						// row is written for each asset in list order.
						sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(272368), pFolder.ID));
						// The step is added before each use, so keys start at 2048. Three assets
						// get 2048, 3072 and 4096.
						orderKey = 1024;
						foreach (int assetId in pFolder.Assets)
						{
							orderKey += 1024;
							sBuilder.AppendLine(string.Format(EncryptedStrings.Get(272464), pFolder.ID, assetId, orderKey));
						}
					}
				}
				else
				{
					// A deleted album gets three delete statements keyed by its ID and nothing in
					// the main builder.
					sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(263738), pFolder.ID));
					sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(272998), pFolder.ID));
					sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(272368), pFolder.ID));
				}
			}
			else
			{
				// Name of the album's UUID parameter, built from the album ID. The ZUUID blob is
				// bound under this name further down.
				string uuidParam = string.Format(EncryptedStrings.Get(261994), pFolder.ID);
				string albumSql;
				// An empty album uses a template without the key-asset and entity arguments.
				// Otherwise the last asset becomes the key asset.
				if (pFolder.Assets.Count == 0)
				{
					albumSql = EncryptedStrings.Get(262018);
					sBuilder.AppendLine(string.Format(albumSql, new object[]
					{
                        pFolder.ID,
                        this.Z_ENT_ALBUM,
                        1,
                        pFolder.Assets.Count,
                        photoCount,
                        videoCount,
                        (int)pFolder.Kind,
                        0,
                        1,
                        SqlClass.ReplaceSqlStr(pFolder.Title),
                        uuidParam
					}));
				}
				else
				{
					albumSql = EncryptedStrings.Get(271700);
					sBuilder.AppendLine(string.Format(albumSql, new object[]
					{
                        pFolder.ID,
                        this.Z_ENT_ALBUM,
                        1,
                        pFolder.Assets.Count,
                        photoCount,
                        videoCount,
                        (int)pFolder.Kind,
                        0,
                        1,
                        pFolder.Assets[pFolder.Assets.Count - 1],
                        this.Z_ENT_ASSET,
                        SqlClass.ReplaceSqlStr(pFolder.Title),
                        uuidParam
					}));
				}
				string albumListSql = EncryptedStrings.Get(272188);
				// mMaxFOK_X_Albums starts from the value LoadIDs read and is raised by 1024 before
				// each use. After a stored 4096, two added albums get 5120 and 6144.
				this.mMaxFOK_X_Albums += 1024;
				sBuilder.AppendLine(string.Format(albumListSql, pFolder.ID, this.mMax_X_AlbumLists, this.mMaxFOK_X_Albums));
				SQLiteParameter sQLiteParameter = new SQLiteParameter();
				sQLiteParameter.DbType = DbType.Binary;
				sQLiteParameter.ParameterName = uuidParam;
				sQLiteParameter.Value = pFolder.ZUUID;
				listParas.Add(sQLiteParameter);
				sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(272368), pFolder.ID));
				// Here each key is used before the step is added, so three assets get 1024, 2048
				// and 3072.
				orderKey = 1024;
				foreach (int assetId in pFolder.Assets)
				{
					sBuilder.AppendLine(string.Format(EncryptedStrings.Get(272464), pFolder.ID, assetId, orderKey));
					orderKey += 1024;
				}
			}
		}

		/// <summary>
		/// Add writes an asset row, binds its UUID and writes an attributes row. Del queues two
		/// deletes, one by asset ID and one by AddtionID. Any other operation produces no
		/// statements.
		/// </summary>
		protected override void SQLAsset(PhotoItem item, StringBuilder sBuilder, StringBuilder sBuilderDel, List<SQLiteParameter> listParas)
		{
			pChangeType operation = item.Operation;			
			if (operation != pChangeType.Add)
			{
				if (operation == pChangeType.Del)
				{
					sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(265316), item.ID));
					sBuilderDel.AppendLine(string.Format(EncryptedStrings.Get(265410), item.AddtionID));
				}
			}
			else
			{
				string uuidParam = string.Format(EncryptedStrings.Get(263936), item.ID);
				string assetSql = string.Empty;
				// isVideo is 1 for MOV, M4V and MP4 and 0 for every other type.
				int isVideo = 0;
				if (item.Type == pItemType.MOV || item.Type == pItemType.M4V || item.Type == pItemType.MP4)
				{
					isVideo = 1;
				}
				// The added date is the moment the statement is built, converted to phone time,
				// not a value taken from the item.
				long addedDate = this.ConvertToPhoneTime(DateTime.Now);
				// Location is written only when latitude or longitude is non-zero. A point with
				// both at zero is stored without location.
				if (item.Latitude != 0.0 || item.Longitude != 0.0)
				{
					// Location data is bound as a second binary parameter, named from the item ID
					// and filled by ToLocationData.
					string locationParam = string.Format(EncryptedStrings.Get(263958), item.ID);
					assetSql = EncryptedStrings.Get(263996);
					// The stored directory loses every leading '/', so "/a/b" becomes "a/b". The
					// file name and the name without extension come from the same device path.
					sBuilder.AppendLine(string.Format(assetSql, new object[]
					{
                        item.ID,
                        this.Z_ENT_ASSET,
                        1,
                        1,
                        0,
                        item.Height,
                        isVideo,
                        item.Orientation,
                        (int)item.AssetType,
                        item.ThumbIndex,
                        item.Width,
                        item.AddtionID,
                        this.ConvertToPhoneTime(item.CreateDate),
                        this.ConvertToPhoneTime(item.ModifyDate),
                        addedDate,
                        SqlClass.ReplaceSqlStr(this.mDevice.GetDirectoryName(item.FilePathOnPhone).TrimStart(new char[]
						{
							'/'
						})),
                        SqlClass.ReplaceSqlStr(this.mDevice.GetFileName(item.FilePathOnPhone)),
                        SqlClass.ReplaceSqlStr(this.mDevice.GetFileNameWithoutExtension(item.FilePathOnPhone)),
                        this.GetItemTypeString(item.Type),
                        uuidParam,
                        locationParam
					}));
					SQLiteParameter sQLiteParameter = new SQLiteParameter();
					sQLiteParameter.DbType = DbType.Binary;
					sQLiteParameter.ParameterName = locationParam;
					sQLiteParameter.Value = item.ToLocationData();
					listParas.Add(sQLiteParameter);
				}
				else
				{
					// Same values as the branch above, but the template has no location
					// placeholder and no location parameter is added.
					assetSql = EncryptedStrings.Get(273102);
					sBuilder.AppendLine(string.Format(assetSql, new object[]
					{
                        item.ID,
                        this.Z_ENT_ASSET,
                        1,
                        1,
                        0,
                        item.Height,
                        isVideo,
                        item.Orientation,
                        (int)item.AssetType,
                        item.ThumbIndex,
                        item.Width,
                        item.AddtionID,
                        this.ConvertToPhoneTime(item.CreateDate),
                        this.ConvertToPhoneTime(item.ModifyDate),
                        addedDate,
                        SqlClass.ReplaceSqlStr(this.mDevice.GetDirectoryName(item.FilePathOnPhone).TrimStart(new char[]
						{
							'/'
						})),
                        SqlClass.ReplaceSqlStr(this.mDevice.GetFileName(item.FilePathOnPhone)),
                        SqlClass.ReplaceSqlStr(this.mDevice.GetFileNameWithoutExtension(item.FilePathOnPhone)),
                        this.GetItemTypeString(item.Type),
                        uuidParam
					}));
				}
				SQLiteParameter sQLiteParameter2 = new SQLiteParameter();
				sQLiteParameter2.DbType = DbType.Binary;
				sQLiteParameter2.ParameterName = uuidParam;
				sQLiteParameter2.Value = item.ZUUID;
				listParas.Add(sQLiteParameter2);
				// The attributes row is keyed by AddtionID and points back to the asset through
				// its ID and Z_ENT_ASSET. It repeats the size, dimensions, orientation, duration
				// and path parts.
				string attributesSql = EncryptedStrings.Get(273824);
				sBuilder.AppendLine(string.Format(attributesSql, new object[]
				{
                    item.AddtionID,
                    this.Z_ENT_ADDITIONALASSETATTRIBUTES,
                    1,
                    0,
                    0,
                    0,
                    0,
                    1,
                    item.FileSize,
                    item.Height,
                    item.Orientation,
                    item.Width,
                    item.ID,
                    this.Z_ENT_ASSET,
                    item.Duration,
                    SqlClass.ReplaceSqlStr(this.mDevice.GetFileName(item.FilePathOnPhone)),
                    SqlClass.ReplaceSqlStr(this.mDevice.GetDirectoryName(item.FilePathOnPhone).TrimStart(new char[]
					{
						'/'
					}))
				}));
			}
		}
	}
}
