// Stand-in for MonoMac's NSMutableDictionary (MonoMac.Foundation): entries added in memory, written to
// an XML plist file with plist-cil. Values the stand-ins hold as text (NSString), bytes (NSData) or
// dictionaries are written; an NSObject made from a native CoreFoundation handle cannot be read here.
using System;
using System.Collections.Generic;
using System.IO;

namespace MonoMac.Foundation
{
	public class NSMutableDictionary : NSDictionary
	{
		public void Add(NSObject key, NSObject value)
		{
			items[key] = value;
		}

		/// <summary>True once the file is written. With atomically, it is written beside and then moved.</summary>
		public bool WriteToFile(string path, bool atomically)
		{
			Claunia.PropertyList.NSDictionary plist = ToPlist(this);
			string target = atomically ? path + ".tmp" : path;
			Claunia.PropertyList.PropertyListParser.SaveAsXml(plist, new FileInfo(target));
			if (atomically)
			{
				if (File.Exists(path))
					File.Delete(path);
				File.Move(target, path);
			}
			return true;
		}

		/// <summary>The dictionary as XML plist text; empty when it has no entries.</summary>
		public override string ToString()
		{
			return items.Count == 0 ? string.Empty : ToPlist(this).ToXmlPropertyList();
		}

		private static Claunia.PropertyList.NSDictionary ToPlist(NSDictionary dict)
		{
			Claunia.PropertyList.NSDictionary plist = new Claunia.PropertyList.NSDictionary();
			foreach (KeyValuePair<NSObject, NSObject> kv in dict.items)
				plist.Add(kv.Key.ToString(), ToPlistValue(kv.Value));
			return plist;
		}

		private static Claunia.PropertyList.NSObject ToPlistValue(NSObject value)
		{
			if (value is NSString)
				return new Claunia.PropertyList.NSString(value.ToString());
			if (value is NSData)
				return new Claunia.PropertyList.NSData(((NSData)value).bytes);
			if (value is NSDictionary)
				return ToPlist((NSDictionary)value);
			throw new NotSupportedException("A value held only as a native handle cannot be written.");
		}
	}
}
