// Stand-in for MonoMac's NSDictionary (MonoMac.Foundation): keys and values read from a plist file
// (XML or binary) with plist-cil. String values come back as NSString, nested dictionaries as
// NSDictionary, other values as an object whose ToString gives the value's text.
using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace MonoMac.Foundation
{
	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

		/// <summary>Null when the file is missing or holds no dictionary, as Foundation gives nil.</summary>
		public static NSDictionary FromFile(string path)
		{
			try
			{
				if (!File.Exists(path))
					return null;
				return FromPlist(PropertyListParser.Parse(new FileInfo(path)) as Claunia.PropertyList.NSDictionary);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static NSDictionary FromPlist(Claunia.PropertyList.NSDictionary plist)
		{
			if (plist == null)
				return null;
			NSDictionary dict = new NSDictionary();
			foreach (KeyValuePair<string, Claunia.PropertyList.NSObject> kv in plist)
				dict.items[new NSString(kv.Key)] = FromPlistValue(kv.Value);
			return dict;
		}

		private static NSObject FromPlistValue(Claunia.PropertyList.NSObject value)
		{
			if (value is Claunia.PropertyList.NSString)
				return new NSString(value.ToString());
			if (value is Claunia.PropertyList.NSDictionary)
				return FromPlist((Claunia.PropertyList.NSDictionary)value);
			return new PlistValue(value);
		}

		public int Count
		{
			get { return items.Count; }
		}

		public NSObject[] Keys
		{
			get { return new List<NSObject>(items.Keys).ToArray(); }
		}

		public NSObject ValueForKey(NSString key)
		{
			return this[key];
		}

		public bool ContainsKey(NSObject key)
		{
			return items.ContainsKey(key);
		}

		public NSObject this[NSObject key]
		{
			get
			{
				NSObject value;
				return items.TryGetValue(key, out value) ? value : null;
			}
		}

		public NSObject this[string key]
		{
			get { return this[new NSString(key)]; }
		}

		public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key)
		{
			NSDictionary dict = new NSDictionary();
			dict.items[key] = obj;
			return dict;
		}

		private class PlistValue : NSObject
		{
			private readonly Claunia.PropertyList.NSObject value;

			public PlistValue(Claunia.PropertyList.NSObject value)
			{
				this.value = value;
			}

			public override string ToString()
			{
				return value.ToString();
			}
		}
	}
}
