/*
 * Models photos and albums read from an iOS device and reads their thumbnails out of the device's
 * .ithmb files. PhotoItem and AlbumItem hold per-asset and per-album values. PhotoItem.ThumbIndex
 * is the slot that PhotoThumbs.ReadThumbnailOfNSImage looks up, with -1 meaning none. PhotoThumbs
 * builds one pThumbnail per format ID, taken from a table of device type and version, or on
 * version 900 and up from the files present in /DCIM/.MISC/. It then picks one default that every
 * read goes through. Each pThumbnail reads its file over AFC directly or from a downloaded temp
 * copy; Save uploads those copies back and Dispose closes them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MonoMac.AppKit;
using MonoMac.Foundation;
using quameVik.Device;
using quameVik.CoreFoundation;

namespace SharePodLib.Parsers.Artwork {
    /// <summary>
    /// Holds one photo or video asset's paths, sizes, dates and location; numeric fields start at
    /// -1 where unknown, so callers can tell an unset value from a real zero.
    /// </summary>
    public class PhotoItem : pBaseItem {
        // iPhone
        protected string mFilePathOnPC;
        protected string mThumbPathOnPC;
        protected string mFilePathOnPhone;  // pStillImage
        protected string mFilePathOnThumbs;
        protected string mFilePathOnAirlock;
        protected string mOriginalFileName;
        protected pItemType mType;
        protected Int64 mFileSize;
        protected DateTime mModifyDate;
        protected DateTime mSortDate;
        protected DateTime mTrashDate;
        protected pAssetType mAssetType;
        protected int mOrientation;
        protected int mWidth;
        protected int mHeight;
        /// <summary>
        /// Slot of this asset's image inside the thumbnail file; -1 makes
        /// PhotoThumbs.ReadThumbnailOfNSImage log and return null without reading.
        /// </summary>
        protected int mThumbIndex;
        protected int mAddtionID;
        protected double mDuration;
        protected double mLatitude;
        protected double mLongitude;
        protected Boolean mHidden;
        protected pItemTypeSub mTypeSub;
        // iPad
        protected Boolean mSelfie;
        protected string mLivePhotoOnPhone;
        // iPhone XR
        protected Int64 mFileSizeCompressed;
        protected string mFilePathOnPCCompressed;

        public PhotoItem() : base() {
            mFilePathOnPC = String.Empty;
            mThumbPathOnPC = String.Empty;
            mFilePathOnPhone = String.Empty;
            mFilePathOnThumbs = String.Empty;
            mFilePathOnAirlock = String.Empty;
            mOriginalFileName = String.Empty;
            // -1 marks file size, width, height, thumbnail slot and ID as not yet known, while
            // Orientation starts at 1.
            mFileSize = -1;
            // All three dates start at construction time, so an item that is never filled in shows
            // the current date.
            mModifyDate = DateTime.Now;
            mSortDate = DateTime.Now;
            mTrashDate = DateTime.Now;
            mAssetType = pAssetType.DCIM;
            mOrientation = 1;
            mWidth = -1;
            mHeight = -1;
            mThumbIndex = -1;
            mAddtionID = -1;
            // iPad
            mLivePhotoOnPhone = String.Empty;
            // iPhone XR
            mFileSizeCompressed = -1;
            mFilePathOnPCCompressed = string.Empty;
        }

        /// <summary>
        /// Same defaults as the parameterless constructor, with the device-side file path set last
        /// from strFile.
        /// </summary>
        public PhotoItem(string strFile) : base() {
            mFilePathOnPC = String.Empty;
            mThumbPathOnPC = String.Empty;
            mFilePathOnPhone = String.Empty;
            mFilePathOnThumbs = String.Empty;
            mFilePathOnAirlock = String.Empty;
            mOriginalFileName = String.Empty;
            mFileSize = -1;
            mModifyDate = DateTime.Now;
            mSortDate = DateTime.Now;
            mTrashDate = DateTime.Now;
            mAssetType = pAssetType.DCIM;
            mOrientation = 1;
            mWidth = -1;
            mHeight = -1;
            mThumbIndex = -1;
            mAddtionID = -1;
            // iPad
            mLivePhotoOnPhone = String.Empty;
            // iPhone XR
            mFileSizeCompressed = -1;
            mFilePathOnPCCompressed = string.Empty;
            mFilePathOnPhone = strFile;
        }

        // iPad Pro
        public string LivePhotoOnPhone {
            set {
                this.mLivePhotoOnPhone = value;
            }
        }

        public Boolean Selfie {
            get { return this.mSelfie; }
            set { this.mSelfie = value; }
        }
        // iOS 8 GPS
        public double Latitude {
            get { return this.mLatitude; }
            set { this.mLatitude = value; }
        }
        public double Longitude {
            get { return this.mLongitude; }
            set { this.mLongitude = value; }
        }
        // Common
        public pItemType Type {
            get { return this.mType; }
            set { this.mType = value; }
        }
        public double Duration {
            get { return this.mDuration; }
            set { this.mDuration = value; }
        }
        public pAssetType AssetType {
            get { return this.mAssetType; }
            set { this.mAssetType = value; }
        }
        public int Orientation {
            get { return this.mOrientation; }
            set { this.mOrientation = value; }
        }
        public int Width {
            get { return this.mWidth; }
            set { this.mWidth = value; }
        }
        public int Height {
            get { return this.mHeight; }
            set { this.mHeight = value; }
        }
        public int ThumbIndex {
            get { return this.mThumbIndex; }
            set { this.mThumbIndex = value; }
        }
        public int AddtionID {
            get { return this.mAddtionID; }
            set { this.mAddtionID = value; }
        }
        public Int64 FileSize {
            get { return this.mFileSize; }
            set { this.mFileSize = value; }
        }
        public DateTime CreateDate {
            get { return this.mCreateDate; }
            set { this.mCreateDate = value; }
        }
        public DateTime ModifyDate {
            get { return this.mModifyDate; }
            set { this.mModifyDate = value; }
        }
        public DateTime SortDate {
            get { return this.mSortDate; }
            set { this.mSortDate = value; }
        }
        public string FilePathOnPC {
            get { return this.mFilePathOnPC; }
            set { this.mFilePathOnPC = value; }
        }
        public string ThumbPathOnPC {
            get { return this.mThumbPathOnPC; }
            set { this.mThumbPathOnPC = value; }
        }
        // iPod
        public string FilePathOnPhone {
            get { return this.mFilePathOnPhone; }
            set { this.mFilePathOnPhone = value; }
        }
        public string FilePathOnThumbs {
            get { return this.mFilePathOnThumbs; }
            set { this.mFilePathOnThumbs = value; }
        }
        // iPad
        public string FilePathOnAirlock {
            set {
                this.mFilePathOnAirlock = value;
            }
        }
        public string OriginalFileName {
            get { return this.mOriginalFileName; }
            set { this.mOriginalFileName = value; }
        }

        /// <summary>
        /// Packs the coordinates into 16 bytes: latitude's 8-byte double in bytes 0 to 7 and
        /// longitude's in bytes 8 to 15, each in the machine byte order BitConverter uses. Example:
        /// latitude 0.0 and longitude 0.0 give 16 zero bytes.
        /// </summary>
        public byte[] ToLocationData() {
            byte[] datas = new byte[16];
            Array.Copy(BitConverter.GetBytes(mLatitude), 0, 
                       datas, 0, 8);
            Array.Copy(BitConverter.GetBytes(mLongitude), 0, 
                       datas, 8, 8);

            return datas;
        }

        #region 4.0
        public bool Hidden {
            get { return this.mHidden; }
            set { this.mHidden = value; }
        }

        public pItemTypeSub TypeSub {
            get { return this.mTypeSub; }
            set { this.mTypeSub = value; }
        }
        #endregion
    }

    /// <summary>
    /// One album: a title, a kind and a list of integer asset references; new albums default to the
    /// AlbumLib kind and are not master unless the two-argument constructor says so.
    /// </summary>
    public class AlbumItem  : pBaseItem {
        protected string mTitle;
        protected Boolean mIsMaster;
        protected int mCount;  // iPhone UI used
        protected pAlbumKind mKind;
        protected List<string> mItems;
        protected List<int> mAssets;

        public AlbumItem() : base() {
            mTitle = String.Empty;
            mKind = pAlbumKind.AlbumLib;
            mItems = new List<string>();
            mAssets = new List<int>();
        }

        /// <summary>
        /// Chains to the two-argument constructor with isMaster false.
        /// </summary>
        public AlbumItem(string title) : this(title, false) {
        }

        /// <summary>
        /// The fields get the same defaults as the parameterless constructor and are then
        /// overwritten with the arguments.
        /// </summary>
        public AlbumItem(string title, Boolean isMaster)  : base() {
            mTitle = String.Empty;
            mKind = pAlbumKind.AlbumLib;
            mItems = new List<string>();
            mAssets = new List<int>();

            mTitle = title;
            mIsMaster = isMaster;
        }

        /// <summary>
        /// Returns the album's own list, so callers add or remove assets in place and Count follows
        /// the change.
        /// </summary>
        public List<int> Assets {
            get { return this.mAssets; }
        }

        public Boolean IsMaster {
            get { return this.mIsMaster; }
            set { this.mIsMaster = value; }
        }
        public pAlbumKind Kind {
            get { return this.mKind; }
            set { this.mKind = value; }
        }
        /// <summary>
        /// iPhone UI 显示用
        /// </summary>
        public int Count {
            // The getter always yields mAssets.Count: when the stored value differs, the list size
            // is returned, and when they match they are the same number. Example: Count set to 5
            // with 3 assets gives 3.
            get {
                if (mCount != mAssets.Count) {
                    return mAssets.Count;
                }
                return this.mCount;
            }
            set { this.mCount = value; }
        }

        public string Title {
            get { return this.mTitle; }
            set { this.mTitle = value; }
        }
    }

    /// <summary>
    /// Holds the thumbnail files of one device, one pThumbnail per format ID, and sends every read
    /// to the single default chosen in Init.
    /// </summary>
    public class PhotoThumbs {
        private iPhoneDevice mPhoneDevice;
        List<pThumbnail> mThumbnails;
        private IOSDeviceType mType;
        // some device , No 4031格式 eg. iPad 1/2 without retina
        pThumbnail mDefault;

        public PhotoThumbs(iPhoneDevice device) {
            mThumbnails = new List<pThumbnail>();
            mPhoneDevice = device;
            // Device type derived from the product type string; it selects the branch of the
            // format table in InitSupportedFormatIds.
            this.mType = ArtworkHelper.GetDeviceType(device.ProductType);

            // Init runs last because it needs both the device and mType set.
            Init();
        }

        /// <summary>
        /// Fills mThumbnails from a fixed table keyed by device type and then by device version
        /// number. The order of adds matters for Init's fallback, which takes the first entry.
        /// Device types not listed add nothing, which leaves the list empty and mDefault null, so
        /// every read returns null.
        /// </summary>
        private void InitSupportedFormatIds() {
            switch (mType) {
                case IOSDeviceType.iPhone_21_3GS:
                case IOSDeviceType.iTouch_Gen3:
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 3041));
                    // 库照片缩略图
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    break;
                case IOSDeviceType.iPhone_31_IP4:
                case IOSDeviceType.iPhone_41_IP4S:
                case IOSDeviceType.iPhone_51_IP5:
                case IOSDeviceType.iPhone_61_IP5S:
                case IOSDeviceType.iPhone_71_IP6:
                case IOSDeviceType.iPhone_81_IP6S:
                case IOSDeviceType.iTouch_Gen4:
                case IOSDeviceType.iTouch_Gen5:
                case IOSDeviceType.iTouch_Gen6:
                case IOSDeviceType.iTouch_Gen7:
                    // Versions are checked from highest down (800, then 700, then older), so each
                    // device lands in exactly one set of formats.
                    if (mPhoneDevice.VersionNumber >= 800) {
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3306));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3314));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3319));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    }
                    else if (mPhoneDevice.VersionNumber >= 700) {
                        // 小缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3303));
                        // 大缩略图 先用视频格式的高清 (只有一个RGB565大索引格式，3319)
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3309));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3319));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    }
                    else {
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3141));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    }
                    break;
                case IOSDeviceType.iPad_Gen1:
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 3041));
                    // 库照片缩略图
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 4032));
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 4040));
                    break;
                case IOSDeviceType.iPad_Gen2:
                    if (mPhoneDevice.VersionNumber >= 700) {
                        // 小缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3301));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3307));
                        // 中缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3308));
                        // 大缩略图 先用视频格式的高清 (3309使用三星的RGB 565)
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3309));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3311));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4132));
                    }
                    else {
                        // 支持两总格式
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3041));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4032));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4040));
                    }
                    break;
                case IOSDeviceType.iPad_Gen3:
                case IOSDeviceType.iPad_Gen4:
                case IOSDeviceType.iPad_Gen5:
                    if (mPhoneDevice.VersionNumber >= 800) {
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3305));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3315));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3319));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    }
                    else if (mPhoneDevice.VersionNumber >= 700) {
                        // 小缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3305));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3309));
                        // 大缩略图 最大的为 3314: 384 * 512
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3314));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3315));
                        // 以上为 jpeg
                        // 以下为 RGB 565
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3319));
                        // 库照片缩略图
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                    }
                    else {
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 3141));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4131));
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, 4132));
                        // Reached only below version 700: 600 and up add format 4240, and older
                        // versions add 4140.
                        if (mPhoneDevice.VersionNumber >= 600) {
                            mThumbnails.Add(new pThumbnail(mPhoneDevice, 4240));
                        } else {
                            mThumbnails.Add(new pThumbnail(mPhoneDevice, 4140));
                        }
                    }
                    break;
            }
        }

        private void Init() {
            // Below version 900 the formats come from the fixed table; otherwise they come from
            // the .ithmb files the device actually has. The block after this chooses mDefault
            // either way.
            if (mPhoneDevice.VersionNumber < 900) {
                InitSupportedFormatIds();
            }
            else {
                string path = "/DCIM/.MISC/";
                string[] list = mPhoneDevice.GetFilesByAFC(path, true);
                foreach (string item in list) {
                    if (!item.EndsWith(".ithmb", StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }
                    // The format ID is the number Common.GetDigit takes from the file name; a name
                    // that yields 0 is skipped.
                    uint formatID = (uint)Common.GetDigit(item);
                    if (formatID == 0) {
                        continue;
                    }
                    iPhoneFileInfo info = null;
                    // Stats the file over AFC; only files that exist with a non-zero size become
                    // formats, so empty files are left out.
                    mPhoneDevice.IsDirectoryByAFC(path + "/" + item, 
                                                  ref info);
                    if ((info != null) && (info.st_size > 0)) {
                        mThumbnails.Add(new pThumbnail(mPhoneDevice, formatID));
                    }
                }
                // If the device showed no usable files, format 4031 is added so there is still one
                // thumbnail source.
                if (mThumbnails.Count <= 0) {
                    mThumbnails.Add(new pThumbnail(mPhoneDevice, 4031));
                }
            }
            {
                // 选择最大的 ithmb 为默认
                pThumbnail temp4031 = null;
                // Among the listed IDs the highest wins. On version 700 and up, a candidate also
                // needs its /Thumbs/F4031_1.F<id>.ithmb file to exist with data; this is the same
                // path pThumbnail reads. Example: with 3309 and 3319 both listed and both files
                // non-empty, 3319 ends up default in either order, but if the 3319 file is empty,
                // 3309 stays.
                foreach (pThumbnail thumnail in mThumbnails) {
                    // Remembers the 4031 entry; if several are listed, the last one is kept.
                    if (thumnail.Format.FormatId == 4031) {
                        temp4031 = thumnail;
                    }
                    if ((thumnail.Format.FormatId == 3041) ||
                        (thumnail.Format.FormatId == 3141) ||
                        (thumnail.Format.FormatId == 3309) ||
                        (thumnail.Format.FormatId == 3319) ||
                        (thumnail.Format.FormatId == 3314) ||
                        (thumnail.Format.FormatId == 3315)) {
                        if ((this.mDefault == null) ||
                            (this.mDefault.Format.FormatId < thumnail.Format.FormatId)) {
                            if ((mPhoneDevice.VersionNumber >= 700)) {
                                iPhoneFileInfo info = null;
                                mPhoneDevice.IsDirectoryByAFC(string.Format("/Thumbs/F4031_1.F{0}.ithmb",
                                                                            thumnail.Format.FormatId)
                                                              ,ref info);
                                // 存在才会被认为最后的
                                if ((info != null) && (info.st_size > 0)) {
                                    this.mDefault = thumnail;
                                }
                            }
                            else { // 2.1 / 3.1 / 4.? 这个版本确认没有 LF 文件存在
                                this.mDefault = thumnail;
                            }

                        }
                    }
                }

                // On version 900 and up, a 4031 entry overrides the size-based pick.
                if (((mPhoneDevice.VersionNumber >= 900) &&
                    (temp4031 != null))) {
                    this.mDefault = temp4031;
                }
                // Otherwise the first listed format is used, so any non-empty list always ends
                // with a default.
                if ((this.mDefault == null) && (mThumbnails.Count > 0)) {
                    this.mDefault = mThumbnails[0];
                }
            }
        }

        /// <summary>
        /// Uploads each format's temp copy back to the device; a format with no open copy returns
        /// early inside ReCopyTmepToDevice.
        /// </summary>
        public void Save() {
            foreach (pThumbnail item in mThumbnails) {
                item.ReCopyTmepToDevice();
            }
        }

        /// <summary>
        /// Closes the local temp streams and clears their flags, so the next read downloads a fresh
        /// copy.
        /// </summary>
        public void Dispose() {
            foreach (pThumbnail item in mThumbnails) {
                item.CloseFileStream();
            }
        }

        public NSImage ReadThumbnailOfNSImage(int thumbIndex) {
            NSImage image = null;
            try {
                // Only the default format is read; with no default or an index of -1 it logs and
                // returns null, and any exception is logged and also gives null.
                if ((this.mDefault != null) && (thumbIndex != -1)) {
                    image = this.mDefault.ReadThumbnailOfNSImage(thumbIndex);
                }
                else {
                    Console.WriteLine("Should Read : {0}",
                                      thumbIndex);
                }
            }
            catch (Exception ex) {
                Console.WriteLine("ReadThumbnailOfNSImage " + ex.Message);
            }
            return image;
        }
    }

    #region pThumbnail
    /// <summary>
    /// One .ithmb thumbnail file of one format. When iTunes82 is set it is read straight from the
    /// device; otherwise it is read from a local temp copy that is downloaded on first read and can
    /// be uploaded back.
    /// </summary>
    public class pThumbnail {
        private iPhoneDevice mDevice;
        private string mThumbPath;
        // temporary file
        private string mLocalTempFile;

        private SupportedArtworkFormat mFormat;
        private FileStream mFileStreamOfPC;
        private iPhoneFile mFileStreamOfPhone;
        /// <summary>
        /// True only while a downloaded temp copy is open in mFileStreamOfPC; CloseFileStream
        /// clears it.
        /// </summary>
        private Boolean mExistLocalFile;

        private NSObject mNSObject;
        /// <summary>
        /// Serialises reads so two callers cannot interleave Seek and Read on the shared stream.
        /// </summary>
        private object mFileStreamLock;

        public pThumbnail(iPhoneDevice device, uint formatID) {
            mThumbPath = string.Empty;
            mLocalTempFile = string.Empty;
            mNSObject = new NSObject();
            mFileStreamLock = new object();

            mDevice = device;

            // 创建支持的照片格式
            this.mFormat = new SupportedArtworkFormat(formatID);

            // Version 700 and up name the file by format ID, so format 3319 gives
            // /Thumbs/F4031_1.F3319.ithmb. Older versions name it by the format's creation size,
            // so a 120x160 format gives JPEGFullSizePhoto[120x160].ithmb.
            if (mDevice.VersionNumber >= 700) {
                mThumbPath = string.Format("/Thumbs/F4031_1.F{0}.ithmb",
                                         mFormat.FormatId);
            }
            else {
                mThumbPath = string.Format("/Thumbs/JPEGFullSizePhoto[{0}x{1}].ithmb",
                                         mFormat.CreateWidth,
                                         mFormat.CreateHeight);
            }
        }

        public SupportedArtworkFormat Format {
            get { return this.mFormat; }
        }

        /// <summary>
        /// 仅供内部使用，复制到PC时建议使用读取数据的方法.
        /// </summary>
        internal void ReCopyPhoneToTemp() {
            try {
                // Closing first drops any earlier copy's stream and clears mExistLocalFile before
                // a new file is fetched.
                CloseFileStream();

                string tempFolder = Folder.TempFolder + mDevice.Identifier;
                // Each download gets a new GUID file name inside the per-device temp folder, so
                // successive copies never share a name.
                mLocalTempFile = string.Format("{0}/{1}",
                                               tempFolder,
                                               Guid.NewGuid().ToString("N"));
                Folder.CheckFolder(tempFolder);
                {
                    mDevice.DownFromPhoneByAFC(mThumbPath,
                                               mLocalTempFile,
                                               new DataTransferEventHandler(OnTransfer_ProgressChanged));
                    // Opened read-write and kept open, so later reads seek in this stream and Save
                    // can upload the file.
                    mFileStreamOfPC = new FileStream(mLocalTempFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    // Set only once the copy is open, so a download or open that throws is tried
                    // again on the next read and is never uploaded by Save.
                    mExistLocalFile = true;
                }
            }
            catch {
            }
        }

        private void OnTransfer_ProgressChanged(DataTransferEventArgs e) {
        }

        /// <summary>
        /// Uploads the temp copy to the same device path it came from. It returns early when
        /// iTunes82 is set, because reads then use the device file directly, and when no copy is
        /// open. The stream is closed before the upload so the file on disk is complete, then
        /// reopened. CloseFileStream has cleared mExistLocalFile by then, so the next read
        /// downloads again.
        /// </summary>
        internal void ReCopyTmepToDevice() {
            try {
                if (mDevice.iTunes82) {
                    return;
                }
                if (!mExistLocalFile) {   // GC 仅在修改时复制到手机
                    return;
                }
                CloseFileStream();
                // 复制到 iPhone
                mDevice.CopyToPhoneByAFC(mLocalTempFile,
                                         mThumbPath,
                                         new DataTransferEventHandler(OnTransfer_ProgressChanged));
                mFileStreamOfPC = new FileStream(mLocalTempFile, FileMode.OpenOrCreate);
            }
            catch {
            }
        }

        /// <summary>
        /// Reads one slot under the lock. Slots sit at a stride of IThmbBlockSize + 28 bytes, and
        /// each read takes RealWidth × RealHeight × 2 bytes from the slot start. Example: with
        /// IThmbBlockSize 10000 and thumbIndex 3, the read starts at byte 30084.
        /// </summary>
        internal NSImage ReadThumbnailOfNSImage(int thumbIndex) {
            NSImage image = null;
            try {
                lock (mFileStreamLock) {
                    if (mDevice.iTunes82) {
                        // The device file is opened once and kept open across calls.
                        if (mFileStreamOfPhone == null) {
                            mFileStreamOfPhone = iPhoneFile.OpenByAFC(mDevice, 
                                                                      mThumbPath, 
                                                                      FileAccess.ReadWrite);
                        }
                        if (mFileStreamOfPhone != null) {
                            byte[] bytes = null;
                            bytes = new byte[mFormat.RealWidth * mFormat.RealHeight * 2];
                            mFileStreamOfPhone.Seek((mFormat.IThmbBlockSize + 28) * thumbIndex,
                                                    SeekOrigin.Begin);
                            mFileStreamOfPhone.Read(bytes, 0, bytes.Length);
                            
                            // On version 900 and up, two 32-bit values are read 16 bytes past the
                            // end of the pixel data and taken as the image's real width and
                            // height. The padding is half the gap to the format's creation size,
                            // rounded up. Example: creation width 120 and real width 115 give
                            // ceil(2.5) = 3.
                            if (mDevice.VersionNumber >= 900) {
                                // 内容左右填充需要自动去除.
                                byte[] hb = new byte[4];
                                byte[] vd = new byte[4];
                                mFileStreamOfPhone.Seek(mFileStreamOfPhone.Position + 16, SeekOrigin.Begin);
                                mFileStreamOfPhone.Read(hb, 0, hb.Length);
                                mFileStreamOfPhone.Read(vd, 0, vd.Length);
                                int createWidth = BitConverter.ToInt32(hb, 0);
                                int createHeight = BitConverter.ToInt32(vd, 0);
                                
                                // 设置进去
                                mFormat.TempHorizontalPadding = (int)Math.Ceiling((mFormat.CreateWidth - createWidth)/2.0f);
                                mFormat.TempVerticalPadding = (int)Math.Ceiling((mFormat.CreateHeight - createHeight) / 2.0f);
                                
                                image = ArtworkHelper.CreateNSImage(bytes, mFormat, mDevice);
                            }
                            else {
                                image = ArtworkHelper.CreateNSImage(bytes, mFormat, mDevice);
                            }
                            bytes = null;
                        }
                    }
                    else {
                        // A missing temp copy is downloaded first; if that fails, mFileStreamOfPC
                        // stays null, the exception from Seek is caught below, and the method
                        // returns null.
                        if (!mExistLocalFile) {
                            ReCopyPhoneToTemp();
                        }
                        byte[] bytes = new byte[mFormat.RealWidth * mFormat.RealHeight * 2];
                        mFileStreamOfPC.Seek((mFormat.IThmbBlockSize + 28) * thumbIndex,
                                             SeekOrigin.Begin);
                        mFileStreamOfPC.Read(bytes, 0, bytes.Length);
                        image = ArtworkHelper.CreateNSImage(bytes, mFormat, mDevice);
                        bytes = null;
                    }
                }
            }
            catch (Exception ex) {
                Console.WriteLine("读取Thumbs时异常：" + ex.Message);
            }
            return image;
        }

        /// <summary>
        /// 关闭本地 Lock File.
        /// </summary>
        internal void CloseFileStream() {
            try {
                // The flag is cleared before Close, so even a failing Close leaves the next read
                // asking for a fresh download.
                mExistLocalFile = false;
                if (mFileStreamOfPC != null) {
                    mFileStreamOfPC.Close();
                    mFileStreamOfPC = null;
                }
            }
            catch {
            }
        }
    }
    #endregion
}
