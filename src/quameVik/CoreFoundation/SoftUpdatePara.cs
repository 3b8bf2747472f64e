/*
 * Bundles the parameters of one software update: a type string, display text, icon and update
 * URLs, version strings, a size, a CrakedInfo value and several flags. The constructor sets all
 * fourteen fields through their properties, with Type starting as "jailbreak", the strings empty,
 * the flags false and the size zero. Several properties have only setters, so those values can be
 * assigned from outside but not read back through this class.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class SoftUpdatePara
	{

        private String appStoreVersion;

        private Boolean isChinaNet;

        private Boolean isChannel;

        private Boolean isBackInfo;

        private Boolean isComeFromSeller;

        private String softId;

        private String welmeroVersion;


		public String Type {
			get {
				return this.type;
			}
			set {
				this.type = value;
			}
		}

		public String TypeText {
			get {
				return this.typeText;
			}
			set {
				this.typeText = value;
			}
		}

		public String IconUrl {
			get {
				return this.iconUrl;
			}
			set {
				this.iconUrl = value;
			}
		}

		public Boolean IsChinaNet {
			set {
				this.isChinaNet = value;
			}
		}

		public Boolean IsChannel {
			set {
				this.isChannel = value;
			}
		}

		public Boolean IsBackInfo {
			set {
				this.isBackInfo = value;
			}
		}

		public Boolean IsComeFromSeller {
			set {
				this.isComeFromSeller = value;
			}
		}

		public CrakedInfo CrackedInfo {
			get {
				return this.crackedInfo;
			}
			set {
				this.crackedInfo = value;
			}
		}

		public String AppStoreVersion {
			set {
				this.appStoreVersion = value;
			}
		}

		public String ShortHand {
			set {
				this.shortHand = value;
			}
		}

		public String SoftId {
			set {
				this.softId = value;
			}
		}

		public String SoftUpdateUrl {
			get {
				return this.softUpdateUrl;
			}
			set {
				this.softUpdateUrl = value;
			}
		}

		public Int64 FileSize {
			set {
				this.fileSize = value;
			}
		}

		public String WelmeroVersion {
			get {
				return this.welmeroVersion;
			}
			set {
				this.welmeroVersion = value;
			}
		}

		public SoftUpdatePara()
		{
			// Type starts as the literal "jailbreak" while TypeText stays empty, so a reader of
			// TypeText gets no label until one is assigned.
			this.Type = "jailbreak";
			this.TypeText = String.Empty;
			this.IconUrl = String.Empty;
			this.FileSize = 0L;
			this.CrackedInfo = CrakedInfo.Unknow;
			this.AppStoreVersion = String.Empty;
			this.IsBackInfo = false;
			this.IsChannel = false;
			this.IsChinaNet = false;
			this.IsComeFromSeller = false;
			this.SoftId = String.Empty;
			this.SoftUpdateUrl = String.Empty;
			this.ShortHand = String.Empty;
			this.WelmeroVersion = String.Empty;
		}
	    private String type;

	    private String typeText;

	    private String iconUrl;

	    private String softUpdateUrl;

	    private String shortHand;

	    private CrakedInfo crackedInfo;

	    private Int64 fileSize;
	}
}
