/*
 * Holds five text fields describing a download item and converts them to and from a tag string.
 * The tag constructor accepts either a semicolon-separated key=value form or a JSON object parsed
 * with NSJsonSerialization, and it reads each JSON key through GetDictionaryObject. ToString
 * writes the fields back out as pretty-printed JSON with the keys update, type, bid, name and sku,
 * or returns an empty string if serialization fails.
 */
using System;
using MonoMac.Foundation;
namespace quameVik.CoreFoundation
{
    public class MultiThreadDownloadItemInfoTagObject
    {
        private string update;
        private string type;
        private string identifier;
        private string name;
        private string sku;

        /// <summary>
        /// Starts every field as an empty string, so keys that a tag lacks read back as empty
        /// rather than null.
        /// </summary>
        public MultiThreadDownloadItemInfoTagObject()
        {
            Update = string.Empty;
            Type = "";
            Sku = string.Empty;
            Identifier = string.Empty;
            Name = string.Empty;
        }
        public MultiThreadDownloadItemInfoTagObject(string name, string update)
            : this()
        {
            this.Name = name;
            this.Update = update;
        }

        /// <summary>
        /// 构造函数，将数据绑定在一起
        /// </summary>
        public MultiThreadDownloadItemInfoTagObject(string tag)
            : this()
        {
            // A null tag leaves all five fields empty.
            if (tag == null)
            {
                return;
            }
            // The key=value form is chosen when "upd=" or "type=" appears anywhere in the tag. A
            // tag holding only "sku=" or "bid=" pairs falls through to the JSON branch instead.
            if (tag.IndexOf("upd=") >= 0 || tag.IndexOf("type=") >= 0)
            {
                // For example, "upd=2;bid=abc;x=1" gives Update "2" and Identifier "abc", and
                // "x=1" is ignored. A key must start its segment exactly, so " upd=2" is skipped,
                // and a repeated key keeps its last value. This form has no name key, so Name
                // stays empty.
                string[] kvs = tag.Split(';');
                foreach (string kv in kvs)
                {
                    if (kv.StartsWith("upd="))
                    {
                        this.Update = kv.Substring("upd=".Length);
                    }
                    else if (kv.StartsWith("type="))
                    {
                        this.Type = kv.Substring("type=".Length);
                    }
                    else if (kv.StartsWith("sku="))
                    {
                        this.Sku = kv.Substring("sku=".Length);
                    }
                    else if (kv.StartsWith("bid="))
                    {
                        this.Identifier = kv.Substring("bid=".Length);
                    }
                }
            }
            else
            {
                // If the tag is invalid JSON or is not a JSON object, the cast yields null and
                // every field stays empty. The error object is never inspected.
                NSData data = NSData.FromString(tag);
                NSError error = new NSError();
                NSMutableDictionary jsonObject = NSJsonSerialization.Deserialize(data, NSJsonReadingOptions.MutableContainers | NSJsonReadingOptions.AllowFragments, error) as NSMutableDictionary;
                if (jsonObject != null)
                {
                    NSObject obj = null;
                    // Each value passes through ToString, so a JSON number such as 3 is stored as
                    // the text "3". A missing key keeps the empty default.
                    obj = GetDictionaryObject(jsonObject, "update");
                    if (obj != null)
                    {
                        this.Update = obj.ToString();
                    }

                    obj = GetDictionaryObject(jsonObject, "type");
                    if (obj != null)
                    {
                        this.Type = obj.ToString();
                    }

                    obj = GetDictionaryObject(jsonObject, "bid");
                    if (obj != null)
                    {
                        this.Identifier = obj.ToString();
                    }

                    obj = GetDictionaryObject(jsonObject, "name");
                    if (obj != null)
                    {
                        this.Name = obj.ToString();
                    }
                    obj = GetDictionaryObject(jsonObject, "sku");
                    if (obj != null)
                    {
                        this.Sku = obj.ToString();
                    }
                }
            }
        }

        public string Update
        {
            get { return update; }
            set { update = value; }
        }

        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        public string Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Sku
        {
            get { return sku; }
            set { sku = value; }
        }

        /// <summary>
        /// Produces the same five keys that the JSON branch of the tag constructor reads, with
        /// Identifier written under "bid".
        /// </summary>
        public override string ToString()
        {
            string jsonString = string.Empty;
            try
            {
                NSMutableDictionary dictionary = new NSMutableDictionary();
                NSError error = new NSError();
                dictionary.Add(new NSString("update"), new NSString(Update));
                dictionary.Add(new NSString("type"), new NSString(Type));
                dictionary.Add(new NSString("bid"), new NSString(Identifier));
                dictionary.Add(new NSString("name"), new NSString(Name));
                dictionary.Add(new NSString("sku"), new NSString(Sku));

                // PrettyPrinted output spans several lines. If the result is null, the empty
                // string is returned.
                NSData jsonData = NSJsonSerialization.Serialize(dictionary, NSJsonWritingOptions.PrettyPrinted, out error);
                if (jsonData != null)
                {
                    NSString jsonValue = NSString.FromData(jsonData, NSStringEncoding.UTF8);
                    jsonString = jsonValue.ToString();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("json serialize error:" + e.Message);
            }
            return jsonString;
        }
        /// <summary>
        /// Returns null when the key is absent or the lookup throws, which lets the constructor
        /// keep its defaults.
        /// </summary>
        private NSObject GetDictionaryObject(NSMutableDictionary dict, string key)
        {
            NSObject result = null;
            try
            {
                NSString nsKey = new NSString(key);
                if (dict.ContainsKey(nsKey))
                {
                    result = dict.ValueForKey(nsKey);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("get {0} error:{1}", key, e.Message);
            }
            return result;
        }

    }
}
