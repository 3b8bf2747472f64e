// Stand-in for MonoMac's NSJsonSerialization (MonoMac.Foundation): JSON through JavaScriptSerializer.
// Objects come back as NSMutableDictionary with NSString keys; strings as NSString; other values as an
// object whose ToString gives the value's text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web.Script.Serialization;

namespace MonoMac.Foundation
{
	public enum NSJsonReadingOptions
	{
		MutableContainers = 1,
		MutableLeaves = 2,
		AllowFragments = 4,
	}

	public enum NSJsonWritingOptions
	{
		PrettyPrinted = 1,
	}

	public static class NSJsonSerialization
	{
		/// <summary>Null for bytes that are no JSON, as Foundation gives nil.</summary>
		public static NSObject Deserialize(NSData data, NSJsonReadingOptions opt, NSError error)
		{
			try
			{
				return FromJson(new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(data.bytes)));
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>Writes a dictionary of NSString (or nested dictionary) values as a JSON object.</summary>
		public static NSData Serialize(NSObject obj, NSJsonWritingOptions opt, out NSError error)
		{
			error = null;
			return new NSData(Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(ToJson(obj))));
		}

		private static NSObject FromJson(object value)
		{
			if (value == null)
				return null;
			if (value is string)
				return new NSString((string)value);
			IDictionary<string, object> members = value as IDictionary<string, object>;
			if (members == null)
				return new JsonValue(value);
			NSMutableDictionary dict = new NSMutableDictionary();
			foreach (KeyValuePair<string, object> member in members)
				dict.Add(new NSString(member.Key), FromJson(member.Value));
			return dict;
		}

		private static object ToJson(NSObject value)
		{
			NSDictionary dict = value as NSDictionary;
			if (dict == null)
				return value == null ? null : value.ToString();
			Dictionary<string, object> members = new Dictionary<string, object>();
			foreach (KeyValuePair<NSObject, NSObject> item in dict.items)
				members[item.Key.ToString()] = ToJson(item.Value);
			return members;
		}

		private class JsonValue : NSObject
		{
			private readonly object value;

			public JsonValue(object value)
			{
				this.value = value;
			}

			public override string ToString()
			{
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}
	}
}
