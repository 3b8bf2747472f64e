/*
 * Holds the changing state of one download task, read and written through properties by the code
 * that runs the download. The file name is derived lazily from the path of FileUrl on its first
 * read and then cached, and that read can also fill an empty AppName. FileUrl therefore has to be
 * set before FileName, FilePath, TempPath or ConfigPath is first read if the name is to come from
 * it, and a later change to FileUrl does not refresh a cached name. The three paths are rebuilt
 * from SavePath and that name on every read. Progress is computed on demand from the received and
 * total byte counts rather than stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MonoMac.Foundation;
using System.Web.Script.Serialization;
namespace quameVik.CoreFoundation
{
    /// <summary>
    /// State of one download task: address, save location, sizes, progress, speed, status, cookies
    /// and segments. Equality and hashing are by reference. Sorting uses Sort.
    /// </summary>
    public class MultiThreadDownloadItemInfo : IComparable<MultiThreadDownloadItemInfo>
    {
        /// <summary>
        /// An empty value lets the FileName getter derive and store a name from FileUrl on its next
        /// read.
        /// </summary>
        private string nFileName;
        private bool isUpdate;
        private string nDescription;
        private int nCheckState;
        private double nElapsedSecond;
        private double nStartSecond;
        private long nDownloadTime;
        /// <summary>
        /// The only value ToString prints; Equals does not use it.
        /// </summary>
        private long nTaskId;
        /// <summary>
        /// Ordering key read by CompareTo, where larger values sort first.
        /// </summary>
        private long nSort;
        /// <summary>
        /// Denominator of ProgressValue; a value of 0 or less makes progress read 0.
        /// </summary>
        private long nTotalBytes;
        /// <summary>
        /// Bytes received so far; this can exceed TotalBytes, and then ProgressValue is capped at
        /// 100.
        /// </summary>
        private long nReceivingBytes;
        private uint nBytesWritten;
        private long nPosition;
        private string nAppName;
        private string nIconfile;
        private string nIdentifier;
        private string nPackageinfo;
        /// <summary>
        /// Source of the derived file name; only the path part of this address is used.
        /// </summary>
        private string nFileUrl;
        /// <summary>
        /// 关联本地的文件的ID
        /// </summary>
        private string nUrlId;
        private string nReferUrl;
        private string nTag;
        /// <summary>
        /// Folder under which FilePath, TempPath and ConfigPath are combined.
        /// </summary>
        private string nSavePath;
        private string nErrorMsg;
        private NSTaskState nStatus;
        TaskSource nSource;
        private String nSourceUrl;
        private DateTime nCreatedTime;
        private DateTime nCompletedTime;
        /// <summary>
        /// Cookie name and value pairs, allocated empty by the constructor and replaceable only
        /// through the Cookies setter.
        /// </summary>
        Dictionary<String, String> nCookies;
        String nCookiesString;
        ResourceClass nClass;
        String nClassImageFile;
        ResourceType nType;
        bool nIsDelete;
        bool nIsBusy;
        NSData nReceivedData;
        NSDownloadStatus nLoadingStatus;
        int nStatusCode;
        bool nCancel;
        bool nCanUseHead;
        /// <summary>
        /// Per-segment state, allocated empty by the constructor but replaceable as a whole through
        /// the segmentList setter.
        /// </summary>
        private List<MultiThreadDownloadSubThreadInfo> nSegmentList;
        private String nRangeKey = String.Empty;
        /// <summary>
        /// The request method defaults to GET and can be changed through HttpMethod.
        /// </summary>
        private string nHttpMethod = "GET";
        /// <summary>
        /// Strings start empty and collections start allocated, so the derived paths and lists can
        /// be read right after construction.
        /// </summary>
        public MultiThreadDownloadItemInfo()
        {
            ElapsedSecond = 0;
            StartSecond = 0;
            CheckState = 0;
            TaskId = 0;
            Sort = 0;
            TotalBytes = 0;
            ReceivingBytes = 0;
            // New items are classed as software of type IPA until a caller changes Class and Type.
            Class = ResourceClass.Software;
            Type = ResourceType.IPA;
            FileUrl = string.Empty;
            ReferUrl = string.Empty;
            Iconfile = string.Empty;
            // Files go to Folder.DownloadFolder unless SavePath is changed.
            SavePath = Folder.DownloadFolder;
            ErrorMsg = string.Empty;
            CookiesString = string.Empty;
            Status = NSTaskState.Waiting;
            // Both timestamps start at DateTime.MinValue, not at the moment of construction.
            CreatedTime = DateTime.MinValue;
            CompletedTime = DateTime.MinValue;
            Cookies = new Dictionary<String, String>();
            // An empty NSData, so ReceivedData is not null before any data arrives.
            ReceivedData = new NSData();
            LoadingStatus = NSDownloadStatus.kUnknow;
            Cancel = false;
            IsDelete = false;
            // StatusCode starts at 500, an HTTP error code, not 0.
            StatusCode = 500;
            // The segment list starts empty, never null.
            segmentList = new List<MultiThreadDownloadSubThreadInfo>();
            // Empty, so the first read of FileName derives the name from FileUrl if FileUrl has
            // been set by then.
            nFileName = string.Empty;
            ClassImageFile = string.Empty;
            Position = 0;
            Description = string.Empty;
            CanInstall = true;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so Speed reads empty from the start
        /// even though this field is declared below the constructor.
        /// </summary>
        private string speed = string.Empty;
        public bool CanInstall
        {
            get;
            set;
        }
        /// <summary>
        /// 资源描述
        /// </summary>
        public String Description
        {
            get { return nDescription; }
            set { nDescription = value; }
        }
        public int CheckState
        {
            get { return nCheckState; }
            set { nCheckState = value; }
        }
        public double ElapsedSecond
        {
            set { nElapsedSecond = value; }
        }
        public double StartSecond
        {
            get { return nStartSecond; }
            set { nStartSecond = value; }
        }
        public long DownloadTime
        {
            get { return nDownloadTime; }
            set { nDownloadTime = value; }
        }
        public long TaskId
        {
            get { return nTaskId; }
            set { nTaskId = value; }
        }
        public long Sort
        {
            get { return nSort; }
            set { nSort = value; }
        }
        public long TotalBytes
        {
            get { return nTotalBytes; }
            set { nTotalBytes = value; }
        }
        public long ReceivingBytes
        {
            get { return nReceivingBytes; }
            set { nReceivingBytes = value; }
        }
        public uint BytesWritten
        {
            get { return nBytesWritten; }
            set { nBytesWritten = value; }
        }
        public long Position
        {
            get { return nPosition; }
            set { nPosition = value; }
        }
        /// <summary>
        /// Whole percent with truncation. Example: 512 of 2048 bytes gives 25, and 1999 of 2000
        /// gives 99. The result is 0 while TotalBytes is 0 or less, and it is capped at 100 when
        /// more bytes arrive than TotalBytes.
        /// </summary>
        public long ProgressValue
        {
            get
            {
                long result = 0;
                if (TotalBytes > 0)
                {
                    // Multiplying before dividing keeps precision: 512 / 2048 would truncate to 0
                    // before the multiplication, while 51200 / 2048 gives 25.
                    result = ReceivingBytes * 100 / TotalBytes;
                }
                // Reached only when ReceivingBytes exceeds TotalBytes. For example, 3000 of 2000
                // gives 150, which is reported as 100.
                if (result > 100)
                {
                    result = 100;
                }
                return result;
            }
        }
        public String FileName
        {
            get
            {
                // The name is derived only once, and a non-empty cached name, even one set
                // directly, takes precedence over FileUrl.
                if (string.IsNullOrEmpty(this.nFileName) && !string.IsNullOrEmpty(this.FileUrl))
                {
                    this.nFileName = System.IO.Path.GetFileName(NSUrl.FromString(this.FileUrl).Path);
                }
                // Reading FileName also fills an empty AppName with the file name, which may
                // itself be empty when FileUrl is empty.
                if (string.IsNullOrEmpty(this.AppName))
                {
                    this.AppName = this.nFileName;
                }
                return this.nFileName;
            }
            set { this.nFileName = value; }
        }
        public String AppName
        {
            get { return nAppName; }
            set { nAppName = value; }
        }
        public String Iconfile
        {
            get { return nIconfile; }
            set { nIconfile = value; }
        }
        public String Identifier
        {
            get { return nIdentifier; }
            set { nIdentifier = value; }
        }
        public String Packageinfo
        {
            get { return nPackageinfo; }
            set { nPackageinfo = value; }
        }
        public bool IsUpdate
        {
            set { isUpdate = value; }
        }
        public String FileUrl
        {
            get { return nFileUrl; }
            set { nFileUrl = value; }
        }
        public String UrlId
        {
            set { nUrlId = value; }
        }
        public String ReferUrl
        {
            get { return nReferUrl; }
            set { nReferUrl = value; }
        }
        public String Tag
        {
            get { return nTag; }
            set { nTag = value; }
        }
        public string SavePath
        {
            get { return nSavePath; }
            set { nSavePath = value; }
        }
        /// <summary>
        /// Going through FileName, this can set the cached name and AppName. Example: SavePath "/d"
        /// and FileName "b.ipa" give "/d/b.ipa".
        /// </summary>
        public string FilePath
        {
            // Path.Combine returns FileName alone when FileName is a rooted path, ignoring
            // SavePath.
            get { return System.IO.Path.Combine(SavePath, FileName); }
        }
        /// <summary>
        /// Partial data lives beside the target file. Example: "/d/b.ipa.temp".
        /// </summary>
        public string TempPath
        {
            get { return this.FilePath + ".temp"; }
        }
        /// <summary>
        /// Example: "/d/b.ipa.temp.itc". All three paths change whenever SavePath or FileName
        /// changes.
        /// </summary>
        public string ConfigPath
        {
            get { return this.TempPath + ".itc"; }
        }
        public string ErrorMsg
        {
            set { nErrorMsg = value; }
        }
        public NSTaskState Status
        {
            get { return nStatus; }
            set { nStatus = value; }
        }
        public TaskSource Source
        {
            set { nSource = value; }
        }
        public String SourceUrl
        {
            get { return nSourceUrl; }
            set { nSourceUrl = value; }
        }
        public DateTime CreatedTime
        {
            get { return nCreatedTime; }
            set { nCreatedTime = value; }
        }
        public DateTime CompletedTime
        {
            get { return nCompletedTime; }
            set { nCompletedTime = value; }
        }
        public Dictionary<String, String> Cookies
        {
            set { nCookies = value; }
        }
        public String CookiesString
        {
            set { nCookiesString = value; }
        }
        public ResourceClass Class
        {
            get { return nClass; }
            set { nClass = value; }
        }
        public String ClassImageFile
        {
            set { nClassImageFile = value; }
        }
        public ResourceType Type
        {
            get { return nType; }
            set { nType = value; }
        }
        public bool IsDelete
        {
            get { return nIsDelete; }
            set { nIsDelete = value; }
        }
        public bool IsBusy
        {
            get { return nIsBusy; }
            set { nIsBusy = value; }
        }
        public NSData ReceivedData
        {
            get { return nReceivedData; }
            set { nReceivedData = value; }
        }
        public NSDownloadStatus LoadingStatus
        {
            get { return nLoadingStatus; }
            set { nLoadingStatus = value; }
        }
        public int StatusCode
        {
            get { return nStatusCode; }
            set { nStatusCode = value; }
        }
        public bool Cancel
        {
            get { return nCancel; }
            set { nCancel = value; }
        }
        public bool CanUseHead
        {
            set { nCanUseHead = value; }
        }
        public List<MultiThreadDownloadSubThreadInfo> segmentList
        {
            get { return nSegmentList; }
            set { nSegmentList = value; }
        }
        public String RangeKey
        {
            set { nRangeKey = value; }
        }
        public string HttpMethod
        {
            get
            {
                return nHttpMethod;
            }
            set
            {
                nHttpMethod = value;
            }
        }
        private long nSpdRecvbytes;
        private long nLastRecvbytes;
        private long nLefttime;
        private string nVersion;
        public long Spd_recvbytes
        {
            get { return nSpdRecvbytes; }
            set { nSpdRecvbytes = value; }
        }
        public long Last_recvbytes
        {
            get { return nLastRecvbytes; }
            set { nLastRecvbytes = value; }
        }
        /// <summary>
        /// Speed is stored as a string, and nothing in this class computes it.
        /// </summary>
        public string Speed
        {
            get
            {
                return speed;
            }

            set
            {
                speed = value;
            }
        }
        public long Lefttime
        {
            get { return nLefttime; }
            set { nLefttime = value; }
        }
        public string version
        {
            get { return nVersion; }
            set { nVersion = value; }
        }
        /// <summary>
        /// A smaller Sort compares as greater, so an ascending sort puts larger Sort values first.
        /// A larger Sort compares as smaller, and equal Sort values report 0, so the relative
        /// order of items with equal Sort is not fixed.
        /// </summary>
        public int CompareTo(MultiThreadDownloadItemInfo other)
        {
            // The signs are reversed compared with a plain ascending comparison, so Sort 5 against
            // 9 returns 1 and the item with 9 is placed first.
            if (this.Sort < other.Sort)
            {
                return 1;
            }
            else if (this.Sort > other.Sort)
            {
                return -1;
            }
            else
            {
                // Equal Sort values give 0 even for items that Equals treats as distinct.
                return 0;
            }
        }
        /// <summary>
        /// After the type check, both remaining paths come down to object identity. Two items with
        /// the same TaskId are still different.
        /// </summary>
        public override bool Equals(object obj)
        {
            // GetType compares exact runtime types, so an instance of a derived class is never
            // equal to an instance of this class.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            if (object.ReferenceEquals(obj, this))
            {
                return true;
            }
            // This line is reached only when the references differ, and object.Equals compares
            // references, so it returns false.
            return base.Equals(obj);
        }
        /// <summary>
        /// Kept consistent with Equals by using the identity-based hash.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public override string ToString()
        {
            // Only TaskId appears, so two items with the same TaskId print the same text.
            return string.Format("MultiThreadDownloadItemInfo:taskId={0}", this.TaskId);
        }
    }
}
