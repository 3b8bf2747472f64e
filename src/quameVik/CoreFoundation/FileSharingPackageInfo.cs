/*
 * Extends the package record with per-app file-sharing data: a container path, two disk-usage byte
 * counts, the application path and a flag for loaded iTunes metadata. Setting either usage count
 * also refreshes its paired display text through Utility.FormatFileSize, so each number and its
 * text stay in step as long as both are set through the properties. The constructor starts the
 * strings empty, the counts at zero with text "0", and sets the inherited TuiType to None.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class FileSharingPackageInfo : PackageInfo
	{
		public Object ContainerPath {
			get {
				return this.containerPath;
			}
			set {
				// Any object is accepted but stored as text through Convert.ToString, which turns
				// null into an empty string, so the getter hands back a String typed as Object.
				this.containerPath = Convert.ToString(value);
			}
		}

		public String ApplicationDSID {
			get {
				return this.applicationDSID;
			}
			set {
				this.applicationDSID = value;
			}
		}

		public Int64 AppDiskUsage {
			get {
				return this.appDiskUsage;
			}
			set {
				this.appDiskUsage = value;
				this.appDiskUsageText = Utility.FormatFileSize(value);
			}
		}

		public Int64 AppDocumentDiskUsage {
			get {
				return this.appDocumentDiskUsage;
			}
			set {
				this.appDocumentDiskUsage = value;
				this.appDocumentDiskUsageText = Utility.FormatFileSize(value);
			}
		}

		public String ApplicationPath {
			get {
				return this.applicationPath;
			}
			set {
				this.applicationPath = value;
			}
		}

		public Boolean HasLoadiTunesMetadata {
			get {
				return this.hasLoadiTunesMetadata;
			}
			set {
				this.hasLoadiTunesMetadata = value;
			}
		}

		public String PackageInfoPath {
			get {
				return this.packageInfoPath;
			}
			set {
				this.packageInfoPath = value;
			}
		}

		public Int32 Index {
			set {
				this.index = value;
			}
		}

		public FileSharingPackageInfo()
		{
			this.applicationDSID = String.Empty;
			this.containerPath = String.Empty;
			this.appDiskUsage = 0L;
			this.appDiskUsageText = "0";
			this.appDocumentDiskUsage = 0L;
			this.appDocumentDiskUsageText = "0";
			this.applicationPath = String.Empty;
			this.HasLoadiTunesMetadata = false;
			base.TuiType = tbTuiType.None;
		}
	    private String applicationDSID;

	    private Int64 appDiskUsage;

	    private String appDiskUsageText;

	    private Int64 appDocumentDiskUsage;

	    private String appDocumentDiskUsageText;

	    private String applicationPath;

	    private Boolean hasLoadiTunesMetadata;

	    private String containerPath;

	    private String packageInfoPath;

	    private Int32 index;
	}
}
