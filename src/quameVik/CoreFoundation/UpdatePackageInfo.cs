/*
 * Extends the package record with update data: the previous version's path, version and id, a
 * selected SoftUpdatePara, a dictionary of them keyed by string, the update source and an attached
 * NSMenu. The constructor starts with an empty dictionary, no selected parameters, source None and
 * no menu, so callers must check SoftUpdatePara and Menu for null before use.
 */
using System;
using System.Collections.Generic;
using MonoMac.AppKit;

namespace quameVik.CoreFoundation
{
	public class UpdatePackageInfo : PackageInfo
	{
		public NSMenu Menu {
			get {
				return this.menu;
			}
			set {
				this.menu = value;
			}
		}

		public String OldPackagePath {
			set {
				this.oldPackagePath = value;
			}
		}

		public Int32 OldVersionId {
			set {
				this.oldVersionId = value;
			}
		}

		public String OldVersion {
			get {
				return this.oldVersion;
			}
			set {
				this.oldVersion = value;
			}
		}

		public SoftUpdateSource SoftUpdateSource {
			set {
				this.softUpdateSource = value;
			}
		}

		public SoftUpdatePara SoftUpdatePara {
			get {
				return this.softUpdatePara;
			}
			set {
				this.softUpdatePara = value;
			}
		}

		public Dictionary<String, SoftUpdatePara> DicSoftUpdatePara {
			get {
				return this.dicSoftUpdatePara;
			}
			set {
				this.dicSoftUpdatePara = value;
			}
		}

		public UpdatePackageInfo()
		{
			// Created here so DicSoftUpdatePara reads as non-null until a caller assigns another
			// value through the setter.
			this.DicSoftUpdatePara = new Dictionary<String, SoftUpdatePara>();
			this.OldPackagePath = String.Empty;
			this.OldVersion = String.Empty;
			this.OldVersionId = 0;
			this.SoftUpdatePara = null;
			this.SoftUpdateSource = SoftUpdateSource.None;
			this.Menu = null;
		}
	    private NSMenu menu;

	    private String oldPackagePath;

	    private String oldVersion;

	    private Int32 oldVersionId;

	    private SoftUpdatePara softUpdatePara;

	    private SoftUpdateSource softUpdateSource;

	    private Dictionary<String, SoftUpdatePara> dicSoftUpdatePara;
	}
}
