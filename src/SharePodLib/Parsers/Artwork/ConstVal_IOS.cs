namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// Table, column and file names and the queries of the photo library that SqlitePhotoDB_8X reads (iOS 8 and later), and
	/// SqlitePhotoDB_7X through its own names. Save, which every reader takes from SqlitePhotoDB_5X, writes the tables
	/// GenericAsset, GenericAlbum, AdditionalAssetAttributes and the album members in _X_Albums_X_Assets (Z_1ALBUM, Z_12ASSETS,
	/// Z_FOK_ASSETS), so the readers read those same tables. What differs between versions is the album list: CheckDB finds the
	/// version by the first of the album-list tables below the library holds.
	/// </summary>
	public static class ConstVal_IOS
	{
		public const string SqlTableList = "SELECT name FROM sqlite_master WHERE type = 'table'";
		public const string ColName = "name";

		public const string TableMarkerV700 = "_X_AlbumLists_700";
		public const string TableMarkerV800 = "_X_AlbumLists_800";
		public const string TableMarkerV830 = "_X_AlbumLists_830";
		public const string TableMarkerV900 = "_X_AlbumLists_900";
		public const string AlbumListTableV1010 = "_X_AlbumLists_1010";
		public const string AlbumListTableV1030 = "_X_AlbumLists_1030";

		/// <summary>The join of each version's album list and its albums: Z_ALBUMLISTS (the list's Z_PK), Z_ALBUMS, Z_FOK_ALBUMS (order).</summary>
		public const string AlbumListJoinTableV700 = "_X_AlbumLists_700_X_Albums";
		public const string AlbumListJoinTableV800 = "_X_AlbumLists_800_X_Albums";
		public const string AlbumListJoinTableV830 = "_X_AlbumLists_830_X_Albums";
		public const string AlbumListJoinTableV900 = "_X_AlbumLists_900_X_Albums";
		public const string AlbumListJoinTableV1010 = "_X_AlbumLists_1010_X_Albums";
		public const string AlbumListJoinTableV1011 = "_X_AlbumLists_1011_X_Albums";
		public const string AlbumListJoinTableV1030 = "_X_AlbumLists_1030_X_Albums";
		public const string AlbumListColumn = "ALBUMS";

		public const string AlbumTableV700 = "GenericAlbum";
		public const string AlbumTableV800 = AlbumTableV700;
		public const string AlbumTableV830 = AlbumTableV700;
		public const string AlbumTableV900 = AlbumTableV700;
		public const string AlbumTableV1010 = AlbumTableV700;
		public const string AlbumTableV1030 = AlbumTableV700;
		public const string AlbumAssetTableV700 = "_X_Albums_X_Assets";
		public const string AlbumAssetTableV800 = AlbumAssetTableV700;
		public const string AlbumAssetTableV830 = AlbumAssetTableV700;
		public const string AlbumAssetTableV900 = AlbumAssetTableV700;
		public const string AlbumAssetTableV1010 = AlbumAssetTableV700;
		public const string AlbumAssetTableV1030 = AlbumAssetTableV700;
		public const string AssetColumnV700 = "Z_12ASSETS";
		public const string AssetColumnV800 = AssetColumnV700;
		public const string AssetColumnV830 = AssetColumnV700;
		public const string AssetColumnV900 = AssetColumnV700;
		public const string AssetColumnV1010 = AssetColumnV700;
		public const string AssetColumnV1030 = AssetColumnV700;

		/// <summary>Each album with its members, one row an album and asset, grouped by album ({0} album table, {1} member table, {2} asset column).</summary>
		public const string SqlAlbums = "SELECT A.*, B.{2} FROM {0} AS A LEFT JOIN {1} AS B ON B.Z_1ALBUM = A.Z_PK ORDER BY A.Z_PK, B.Z_FOK_ASSETS";
		/// <summary>The albums alone, when the first query gives nothing; AlbumRowFilter keeps the computer's albums, by title.</summary>
		public const string SqlAlbumsFallback = "SELECT A.*, NULL AS {2} FROM {0} AS A";
		public const string AlbumRowFilter = "ZKIND=2";
		public const string AlbumRowSort = "ZTITLE asc";

		public const string SqlMaxThumbIndex = "SELECT MAX(ZTHUMBNAILINDEX) FROM GenericAsset";
		public const string SqlMaxGenericAlbumId = "SELECT MAX(Z_PK) FROM GenericAlbum";
		public const string SqlMaxGenericAssetId = "SELECT MAX(Z_PK) FROM GenericAsset";
		public const string SqlMaxAdditionId = "SELECT MAX(Z_PK) FROM AdditionalAssetAttributes";
		/// <summary>The album list number Save's _X_Albums rows name their columns by (Z_{n}ALBUM), as SqlitePhotoDB_5X reads it.</summary>
		public const string SqlMaxAlbumLists = "SELECT MAX(Z_FOK_ALBUM) FROM _X_Albums_X_Album";
		/// <summary>The last order key in album list {0} ({1} album-list table, {2} its join, {3} AlbumListColumn).</summary>
		public const string SqlMaxAlbumListJoin = "SELECT MAX(B.Z_FOK_{3}) FROM {1} AS A JOIN {2} AS B ON B.Z_ALBUMLISTS = A.Z_PK WHERE A.Z_PK = {0}";
		public const string SqlFileNames = "SELECT ZDIRECTORY, ZFILENAME FROM GenericAsset";
		/// <summary>The camera's folders are DCIM/1xxAPPLE; a computer's synced pictures go to PhotoData/Sync/1xxSYNCD.</summary>
		public const string CameraFolderSuffix = "APPLE";
		public const string PhotoFolderSuffix = "SYNCD";

		/// <summary>Every asset with its attributes ({0} further columns, {1} further joins).</summary>
		public const string SqlItems = "SELECT A.*, B.ZORIGINALFILENAME, B.ZORIGINALFILESIZE{0} FROM GenericAsset AS A LEFT JOIN AdditionalAssetAttributes AS B ON B.Z_PK = A.ZADDITIONALATTRIBUTES{1} ORDER BY A.Z_PK";
		/// <summary>From 9.0: the camera that took the picture (1, the front camera, makes it a selfie).</summary>
		public const string ItemColumns = ", B.ZCAMERACAPTUREDEVICE";
		/// <summary>On a Live Photo device, also the video of the same media group (ZMEDIAGROUPUUID).</summary>
		public const string LiveItemColumns = ", B.ZCAMERACAPTUREDEVICE, V.ZFILENAME AS ZVIDEOFILENAME";
		public const string LiveItemJoin = " LEFT JOIN GenericAsset AS V ON V.ZMEDIAGROUPUUID = A.ZMEDIAGROUPUUID AND V.Z_PK <> A.Z_PK";
		/// <summary>Below 9.0 the asset and attribute rows hold every column read.</summary>
		public const string LegacyItemJoin = "";
		/// <summary>From 10.0: the bouncing videos (playback variation 2), added to the camera album.</summary>
		public const string SqlBoomerangItems = "SELECT Z_PK FROM GenericAsset WHERE ZPLAYBACKVARIATION = 2";

		public const string ColId = "Z_PK";
		public const string ColOpt = "Z_OPT";
		public const string ColKind = "ZKIND";
		public const string ColTitle = "ZTITLE";
		public const string ColCount = "ZCACHEDCOUNT";
		public const string ColUuid = "ZUUID";
		public const string ColTrashed = "ZTRASHEDSTATE";
		public const string ColTrashedDate = "ZTRASHEDDATE";
		public const string ColAlbumHidden = "ZHIDDEN";
		public const string ColHidden = "ZHIDDEN";
		public const string ColDirectory = "ZDIRECTORY";
		public const string ColFilename = "ZFILENAME";
		public const string ColCreateDate = "ZDATECREATED";
		public const string ColModifyDate = "ZMODIFICATIONDATE";
		public const string ColSortDate = "ZSORTTOKEN";
		public const string ColWidth = "ZWIDTH";
		public const string ColHeight = "ZHEIGHT";
		public const string ColThumbIndex = "ZTHUMBNAILINDEX";
		public const string ColAdditionId = "ZADDITIONALATTRIBUTES";
		public const string ColDuration = "ZDURATION";
		public const string ColFileSize = "ZORIGINALFILESIZE";
		public const string ColOriginalFileName = "ZORIGINALFILENAME";
		public const string ColUniformType = "ZUNIFORMTYPEIDENTIFIER";
		public const string ColAssetType = "ZSAVEDASSETTYPE";
		/// <summary>Numbered as pItemTypeSub: 1 panorama, 10 screenshot, 101 slow motion, 102 time-lapse.</summary>
		public const string ColTypeSub = "ZKINDSUBTYPE";
		/// <summary>A burst picture has 2 or 52 here.</summary>
		public const string ColGroupType = "ZAVALANCHEPICKTYPE";
		public const string ColSelfie = "ZCAMERACAPTUREDEVICE";
		public const string ColVideoFilename = "ZVIDEOFILENAME";

		public const string UuidSeparator = "-";
		public const string VideoExtension = ".MOV";
		public const string GuidFormat = "D";
		public const string LogSeparator = "\t";
	}
}
