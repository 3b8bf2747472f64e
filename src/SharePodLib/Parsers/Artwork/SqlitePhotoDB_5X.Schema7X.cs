namespace SharePodLib.Parsers.Artwork
{
	/// <summary>
	/// The names SqlitePhotoDB_7X (iOS 7, derived from this class) reads the photo library by: the tables SqlitePhotoDB_5X's
	/// Save writes (ConstVal_IOS), with iOS 7's columns. The album rows also give ZTITLE, ZCACHEDCOUNT and ZUUID, the asset rows
	/// Z_PK, ZDIRECTORY, ZFILENAME, ZUUID and ZGOOFYSTATE (a pItemTypeSub), which SqlitePhotoDB_7X names itself.
	/// </summary>
	public partial class SqlitePhotoDB_5X
	{
		/// <summary>Each album with its members, one row an album and asset, grouped by album.</summary>
		protected const string COMMAND_GETALLALBUM = "SELECT A.*, B.Z_12ASSETS FROM GenericAlbum AS A LEFT JOIN _X_Albums_X_Assets AS B ON B.Z_1ALBUM = A.Z_PK ORDER BY A.Z_PK, B.Z_FOK_ASSETS";
		/// <summary>The albums alone, when the first query gives nothing.</summary>
		protected const string COMMAND_GETALLALBUM_HIDE = "SELECT A.*, NULL AS Z_12ASSETS FROM GenericAlbum AS A";
		/// <summary>Every asset with its file size from its attributes row, as SqlitePhotoDB_8X reads them.</summary>
		protected const string COMMAND_GET_PHOTO_ITEM = "SELECT A.*, B.ZORIGINALFILESIZE FROM GenericAsset AS A LEFT JOIN AdditionalAssetAttributes AS B ON B.Z_PK = A.ZADDITIONALATTRIBUTES ORDER BY A.Z_PK";
		protected const string COMMAND_MAX_THUMB_INDEX = ConstVal_IOS.SqlMaxThumbIndex;
		protected const string COMMAND_MAX_GenericAlbum = ConstVal_IOS.SqlMaxGenericAlbumId;
		protected const string COMMAND_MAX_GenericAsset = ConstVal_IOS.SqlMaxGenericAssetId;
		protected const string COMMAND_MAX_ADDTION = ConstVal_IOS.SqlMaxAdditionId;
		protected const string COMMAND_MAX_Z11ASSETS = ConstVal_IOS.SqlMaxAlbumLists;
		/// <summary>Formatted with the album list number, as SqlitePhotoDB_5X.LoadIDs does.</summary>
		protected const string COMMAND_MAX_Z_FOK_11ASSETS = "SELECT MAX(Z_FOK_ASSETS) FROM _X_Albums_X_Assets WHERE Z_{0}ALBUM={0}";
		protected const string COMMAND_LAST_CAMERA_FILE = ConstVal_IOS.SqlFileNames;
		protected const string DIRECTORY_CAMERA = ConstVal_IOS.CameraFolderSuffix;
		protected const string DIRECTORY_PHOTO = ConstVal_IOS.PhotoFolderSuffix;

		protected const string COLUMN__ZKIND = ConstVal_IOS.ColKind;
		protected const string COLUMN_ZCACHEDINDEXOPT = ConstVal_IOS.ColOpt;
		protected const string COLUMN_ZTITLE = ConstVal_IOS.ColTitle;
		/// <summary>The asset of an album's member row.</summary>
		protected const string COLUMN_Z_4ASSETS = ConstVal_IOS.AssetColumnV700;
		protected const string COLUMN_ZCREATEDATE = ConstVal_IOS.ColCreateDate;
		protected const string COLUMN_ZMODDATE = ConstVal_IOS.ColModifyDate;
		protected const string COLUMN_ZSORTDATE = ConstVal_IOS.ColSortDate;
		protected const string COLUMN_ZWIDTH = ConstVal_IOS.ColWidth;
		protected const string COLUMN_ZHEIGHT = ConstVal_IOS.ColHeight;
		protected const string COLUMN_ZTHUMBNAILINDEX = ConstVal_IOS.ColThumbIndex;
		protected const string COLUMN_ZADDTIONALATTRIBUTES = ConstVal_IOS.ColAdditionId;
		protected const string COLUMN_ZDURATION = ConstVal_IOS.ColDuration;
		/// <summary>The file's size in bytes.</summary>
		protected const string COLUMN_ZIMAGEDATALENGTH = ConstVal_IOS.ColFileSize;
		/// <summary>The file's type: its UTI, which GetItemType reads.</summary>
		protected const string COLUMN_ZORIGINALJPEGPATH = ConstVal_IOS.ColUniformType;
		protected const string COLUMN_ZASSETTYPE = ConstVal_IOS.ColAssetType;
	}
}
