// Stand-in for MonoMac's NSString (MonoMac.Foundation): a .NET string; FromData decodes bytes with the
// .NET Encoding that matches the Foundation string encoding.
using System;
using System.Text;

namespace MonoMac.Foundation
{
	public enum NSStringEncoding : uint
	{
		ASCIIStringEncoding = 1,
		UTF8 = 4,
		ISOLatin1 = 5,
		Unicode = 10,
	}

	public class NSString : NSObject
	{
		private readonly string value;

		public NSString(string str)
		{
			if (str == null)
				throw new ArgumentNullException("str");
			value = str;
		}

		public static explicit operator NSString(string str)
		{
			return str == null ? null : new NSString(str);
		}

		/// <summary>Null when the bytes are not valid in the encoding, as Foundation gives nil.</summary>
		public static NSString FromData(NSData data, NSStringEncoding encoding)
		{
			Encoding enc;
			switch (encoding)
			{
				case NSStringEncoding.ASCIIStringEncoding: enc = Encoding.GetEncoding("us-ascii", EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback); break;
				case NSStringEncoding.UTF8: enc = new UTF8Encoding(false, true); break;
				case NSStringEncoding.ISOLatin1: enc = Encoding.GetEncoding("iso-8859-1"); break;
				case NSStringEncoding.Unicode: enc = new UnicodeEncoding(false, true, true); break;
				default: throw new NotSupportedException("NSStringEncoding " + encoding);
			}
			try
			{
				string text = enc.GetString(data.bytes);
				return new NSString(text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text);
			}
			catch (DecoderFallbackException)
			{
				return null;
			}
		}

		public override string ToString()
		{
			return value;
		}

		public override bool Equals(object obj)
		{
			NSString other = obj as NSString;
			return other != null && other.value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}
	}
}
