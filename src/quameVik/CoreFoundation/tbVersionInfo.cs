/*
 * Holds a set of version and environment values as plain read/write properties and turns them into
 * text by putting each value into a template fetched from EncryptedStrings. The constructor sets
 * defaults, so most string properties start empty rather than null. ToString reads the properties
 * when it is called, so callers should set them first.
 */
namespace quameVik.CoreFoundation
{
	
	
	public class tbVersionInfo
	{
		private string key;
		
		private int softIdValue;
		
		private string macValue;
		
		private string version;
		
		private string ieVersion;
		
		private string channelValue;
		
		private string language;
		
		private string osTypeValue;
		
		private int uidValue;
		
		private System.DateTime startTimeValue;
		
		private int runTimesValue;
		
		private int soft91Status;
		
		private string functionMapping;
		
		public tbVersionInfo()
		{
			this.key = string.Empty;
			// softId starts at 11, unlike uid, runTimes and Soft91Status, which keep the int
			// default of 0.
			this.softIdValue = 11;
			this.macValue = string.Empty;
			this.version = string.Empty;
			this.ieVersion = string.Empty;
			this.channelValue = string.Empty;
			// Language is the only string property whose default comes from the string store
			// rather than being empty.
			this.language = EncryptedStrings.Get(12154);
			this.osTypeValue = string.Empty;
			// startTime starts at DateTime.MinValue, which ToString still formats if the property
			// is never set.
			this.startTimeValue = System.DateTime.MinValue;
			this.functionMapping = string.Empty;
		}
		
		public string Key
		{
			get
			{
				return this.key;
			}
			set
			{
				this.key = value;
			}
		}
		
		public int softId
		{
			get
			{
				return this.softIdValue;
			}
			set
			{
				this.softIdValue = value;
			}
		}
		
		public string mac
		{
			get
			{
				return this.macValue;
			}
			set
			{
				this.macValue = value;
			}
		}
		
		public string Version
		{
			get
			{
				return this.version;
			}
			set
			{
				this.version = value;
			}
		}
		
		public string ieVer
		{
			get
			{
				return this.ieVersion;
			}
			set
			{
				this.ieVersion = value;
			}
		}
		
		public string channel
		{
			get
			{
				return this.channelValue;
			}
			set
			{
				this.channelValue = value;
			}
		}
		
		public string Language
		{
			get
			{
				return this.language;
			}
			set
			{
				this.language = value;
			}
		}
		
		public string osType
		{
			get
			{
				return this.osTypeValue;
			}
			set
			{
				this.osTypeValue = value;
			}
		}
		
		public int uid
		{
			get
			{
				return this.uidValue;
			}
			set
			{
				this.uidValue = value;
			}
		}
		
		public System.DateTime startTime
		{
			get
			{
				return this.startTimeValue;
			}
			set
			{
				this.startTimeValue = value;
			}
		}
		
		public int runTimes
		{
			get
			{
				return this.runTimesValue;
			}
			set
			{
				this.runTimesValue = value;
			}
		}
		
		public int Soft91Status
		{
			get
			{
				return this.soft91Status;
			}
			set
			{
				this.soft91Status = value;
			}
		}
		
		public string FunctionMapping
		{
			get
			{
				return this.functionMapping;
			}
			set
			{
				this.functionMapping = value;
			}
		}
		
		public override string ToString()
		{
			// The template comes from the string store, and each Replace below swaps one
			// placeholder token in it for a property value.
			string result = EncryptedStrings.Get(12168);
			// Replace changes every occurrence, and the chain runs left to right, so any later
			// token that appears inside an already inserted value is replaced too. A null property
			// removes its token. runTimes is formatted with the current culture, and startTime
			// with a format string from the store.
			result = result.Replace(EncryptedStrings.Get(12510), this.mac).Replace(EncryptedStrings.Get(12526), this.Version).Replace(EncryptedStrings.Get(12542), this.osType).Replace(EncryptedStrings.Get(12564), this.startTime.ToString(EncryptedStrings.Get(12592))).Replace(EncryptedStrings.Get(12634), this.runTimes.ToString()).Replace(EncryptedStrings.Get(12660), this.ieVer).Replace(EncryptedStrings.Get(12680), this.channel).Replace(EncryptedStrings.Get(12704), this.Language);
			return result;
		}
	}
}
