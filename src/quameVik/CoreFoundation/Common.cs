/*
 * Static helpers used across the app: DES and MD5 byte transforms, hex conversion, synchronous URL
 * fetches through Foundation, a locked daily log file, Unix-epoch second conversions,
 * version-string comparison, EXIF GPS reading, and a byte-shifted BinaryFormatter file format.
 * Most helpers catch their own exceptions and fall back to null, empty, false, zero or the input
 * itself, so callers must check results rather than wait for exceptions. Every byte-array DES
 * overload ends in the same pipeline: a CryptoStream writing into a MemoryStream. The OS, Safari,
 * app version and MAC address getters keep their first non-empty result in static fields, so later
 * changes on the machine are not seen.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using System.Reflection;

using MonoMac;
using MonoMac.Foundation;

namespace quameVik.CoreFoundation
{
	public static class Common 
	{	
		/// <summary>
		/// Serializes LogException's folder creation and file appends, so concurrent callers
		/// neither interleave lines nor collide on the same daily log file.
		/// </summary>
		private static readonly object mLogLock = new object();
		private static string mReservedString = string.Empty;

		#region 微端SKU操作

		/// <summary>
		/// 根据是否Pad判断，获得微端Sku
		/// </summary>
		public static string GetTuiAppSKU(bool blnPad)
		{
			string SKU = string.Empty;
			// The pad flag alone picks one of the two TuiSKUConst category IDs.
			if(blnPad)
			{
				SKU = TuiSKUConst.IPADAPPCATEGORY_ID;
			}
			else
			{
				SKU = TuiSKUConst.IPHONEAPPCATEGORY_ID;
			}
			
			return SKU;
		}
		
		/// <summary>
		/// 根据设备类型，判断是否是Pad
		/// </summary>
		public static string GetTuiAppSKU(string strProductType)
		{
			bool blnIsPad = false;
			// Case-insensitive prefix test: "iPad8,1" lowers to "ipad8,1" and counts as a pad,
			// while "iPhone10,3" gets the phone SKU. A null strProductType throws here.
			if(strProductType.ToLower().StartsWith("ipad"))
			{
				blnIsPad = true;
			}
			
			return GetTuiAppSKU(blnIsPad);
		}

		#endregion
		
		#region MD5处理
		/// <summary>
		/// 对字符串进行MD5（并返回二进制）
		/// </summary>
		public static byte[] GetMd5Array(string text)
		{ 
			// Hashes the UTF-8 bytes, so a given text yields the same 16-byte digest whatever the
			// platform's default encoding is. A null text throws from GetBytes, before the
			// overload's try block.
			return GetMd5Array(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>
		/// 对字符串进行MD5（并返回二进制）
		/// </summary>
		public static byte[] GetMd5Array(byte[] arrData)
		{
		    byte[] bytHashCode=null;
		    try
		    {
				MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
				// On failure the error is logged and null is returned, so callers must check for
				// null.
				bytHashCode = md5.ComputeHash(arrData);
		    }
			catch(Exception ex)
			{
				LogException(ex.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
		    return bytHashCode;
		}
		#endregion
		
		#region DES加密（文件）
		
		/// <summary>
		/// 加密DES文件
		/// </summary>
		public static bool EncryptDESFile(string strFileOnPC, string strFileEncryptOnPC)
		{
			bool blnResult = false;
			// A missing source file returns false without creating the output file.
			if(!File.Exists(strFileOnPC)) return blnResult;
			
			try
			{
				byte[] arrayBuffer = null;
				
				//1)读取文件到Buffer
				using (FileStream fileStream = new FileStream(strFileOnPC, FileMode.Open, FileAccess.Read))
				{
					// Reads the whole file into memory in one call. Files too large for a byte
					// array or for Convert.ToInt32 throw here and end in the catch below.
					arrayBuffer = new byte[fileStream.Length];
					fileStream.Read(arrayBuffer, 0, Convert.ToInt32(fileStream.Length));
					fileStream.Flush();
				}
			
				//2)加密Buffer
				byte[] iv = System.Text.Encoding.UTF8.GetBytes(Utility.KeyArray[0]);//8位字符的初始化向量
			    byte[] key = System.Text.Encoding.UTF8.GetBytes(Utility.KeyArray[0]);//8位字符的密钥.
				byte[] arrayModify = EncryptDES(arrayBuffer, key, iv);
				
				//3)写入到文件
				using (FileStream fileStream = new FileStream(strFileEncryptOnPC, FileMode.Create, FileAccess.Write))
				{
					fileStream.Write(arrayModify, 0, arrayModify.Length);
				}
				
				// Success is judged only by whether the output file exists, not by its length or
				// content.
				blnResult = File.Exists(strFileEncryptOnPC);
			}
			catch(Exception ex)
			{
				LogException(ex.ToString(), System.Reflection.MethodInfo.GetCurrentMethod().Name);
			}
			
			return blnResult;
		}
		
		/// <summary>
		/// 将字节数组转化成16进制的字符串
		/// </summary>
		public static string ToHexString(byte[] arrData)
		{
			string strReturn = string.Empty;
			if(arrData!=null)
			{
				foreach(byte by in arrData)
				{
					// Each byte becomes two lowercase hex digits: 0x0A gives "a", padded to "0a",
					// and 0xFF gives "ff". Null input gives an empty string.
					strReturn += Convert.ToString(by, 16).PadLeft(2, '0');
				}
			}
			
			return strReturn;
		}
		
		#endregion DES加密（文件）
		
		#region DES加解密

		public static byte[] EncryptDES(byte[] buffer)
		{
			// Uses RgbKey as both key and IV, with CBC and PKCS7. This is the counterpart of the
			// one-argument DecryptDES.
			return EncryptDES(buffer, RgbKey, RgbKey, CipherMode.CBC, PaddingMode.PKCS7);
		}
		/// <summary>
		/// 进行DES加密。
		/// </summary>
		/// <param name="encryptString">待加密的字符串</param>
		/// <param name="pKey">加密密钥,要求为8位</param>
		/// <returns>加密成功返回加密后的字符串，失败返回源串</returns>
		public static string EncryptDES(string encryptString, string pKey,string iKey)
		{
			try
			{
				// The key string is right-padded with spaces and cut to 8 characters: "abc"
				// becomes "abc     " and "abcdefghij" becomes "abcdefgh". Non-ASCII characters can
				// make the UTF-8 key longer than 8 bytes. The IV gets no such padding, so iKey
				// itself must encode to a valid IV length.
				byte[] Key = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
				byte[] IV = Encoding.UTF8.GetBytes(iKey);
				byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
				DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
				MemoryStream mStream = new MemoryStream();
				CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(Key, IV),CryptoStreamMode.Write);
				cStream.Write(inputByteArray, 0, inputByteArray.Length);
				cStream.FlushFinalBlock();
				// Returns Base64 of the ciphertext. With the provider's default PKCS7 padding to
				// 8-byte blocks, 5 input bytes give 8 cipher bytes, a 12-character Base64 string.
				return Convert.ToBase64String(mStream.ToArray());
			}
			catch(Exception err)
			{
				Console.WriteLine(err.ToString());
			}
			// On any failure the plaintext comes back unchanged, so a string result alone does not
			// show whether encryption happened.
			return encryptString;
		}

		/// <summary>
		/// 使用指定的密钥和初始化向量对数据进行 DES 加密。
		/// </summary>
		/// <param name="buffer">待加密的数据</param>
		/// <param name="rgbKey">DES 算法的机密密钥</param>
		/// <param name="rgbIV">DES 算法的初始化向量</param>
		/// <returns>加密后的数据</returns>
		public static byte[] EncryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV)
		{
			return EncryptDES(buffer, rgbKey, rgbIV, CipherMode.CBC, PaddingMode.PKCS7);
		}

		/// <summary>
		/// 使用指定的密钥和初始化向量对数据进行 DES 加密。
		/// </summary>
		/// <param name="buffer">待加密的数据</param>
		/// <param name="rgbKey">DES 算法的机密密钥</param>
		/// <param name="rgbIV">DES 算法的初始化向量</param>
		/// <param name="ciperMode">运行模式</param>
		/// <param name="paddingMode">填充模式</param>
		/// <returns>加密后的数据</returns>
		public static byte[] EncryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV, CipherMode ciperMode, PaddingMode paddingMode)
		{
			// Returns null on any failure, such as a null buffer or a key or IV of the wrong
			// length, because the catch below swallows every exception.
			byte[] value = null;

			try
			{
				DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

				cryptoProvider.Key = rgbKey;
				cryptoProvider.IV = rgbIV;
				cryptoProvider.Mode = ciperMode;
				cryptoProvider.Padding = paddingMode;

				MemoryStream stream = new MemoryStream();
				CryptoStream stream2 = new CryptoStream(stream, cryptoProvider.CreateEncryptor(), CryptoStreamMode.Write);
				stream2.Write(buffer, 0, buffer.Length);
				// FlushFinalBlock emits the last padded block. Without it, the final partial block
				// would be missing from the output.
				stream2.FlushFinalBlock();
				stream2.Close();

				// MemoryStream.ToArray still works after closing the CryptoStream has closed the
				// underlying stream, which is why the result is read after Close.
				value = stream.ToArray();
				stream.Close();
			}
			catch
			{
			}

			return value;
		}

		/// <summary>
		/// 使用指定的密钥解密字符串
		/// </summary>
		/// <param name="decryptString">待解密的字符串</param>
		/// <param name="pKey">解密密钥,要求为8位,和加密密钥相同</param>
		/// <returns>解密成功返回解密后的字符串，失败返源串</returns>
		public static string DecryptDES(string decryptString, string pKey, string iKey)
		{
			try
			{
				// Uses the same padding rule for the key as EncryptDES. decryptString must be
				// valid Base64 produced with the same key and IV.
				byte[] Key = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));
				byte[] IV = Encoding.UTF8.GetBytes(iKey);
				byte[] inputByteArray = Convert.FromBase64String(decryptString);
				DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
				MemoryStream mStream = new MemoryStream();
				CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(Key, IV), CryptoStreamMode.Write);
				cStream.Write(inputByteArray, 0, inputByteArray.Length);
				cStream.FlushFinalBlock();
				return Encoding.UTF8.GetString(mStream.ToArray());
			}
			catch (Exception err)
			{
				Console.WriteLine(err.ToString());
			}
			// On bad Base64, a wrong key or invalid padding, the input string is returned as is.
			return decryptString;
		}

		public static byte[] DecryptDES(byte[] buffer)
		{
			// Counterpart of the one-argument EncryptDES, using the same key-as-IV and CBC/PKCS7
			// settings.
			return DecryptDES(buffer, RgbKey, RgbKey, CipherMode.CBC, PaddingMode.PKCS7);
		}

		/// <summary>
		/// 使用指定的密钥和初始化向量对数据进行 DES 解密。
		/// </summary>
		/// <param name="buffer">待解密的数据</param>
		/// <param name="rgbKey">DES 算法的机密密钥，该密钥必须和加密时密钥相同</param>
		/// <param name="rgbIV">DES 算法的初始化向量，该密钥必须和加密时密钥相同</param>
		/// <param name="ciperMode">运行模式</param>
		/// <param name="paddingMode">填充模式</param>
		/// <returns>解密后的数据</returns>
		public static byte[] DecryptDES(byte[] buffer, byte[] rgbKey, byte[] rgbIV, CipherMode ciperMode, PaddingMode paddingMode)
		{
			byte[] value = null;

			try
			{
				DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
				cryptoProvider.Key = rgbKey;
				cryptoProvider.IV = rgbIV;
				cryptoProvider.Mode = ciperMode;
				cryptoProvider.Padding = paddingMode;

				MemoryStream stream = new MemoryStream();
				CryptoStream stream2 = new CryptoStream(stream, cryptoProvider.CreateDecryptor(), CryptoStreamMode.Write);
				stream2.Write(buffer, 0, buffer.Length);
				// With PKCS7, a wrong key or IV usually surfaces here as a padding
				// CryptographicException, which the catch swallows, leaving null.
				stream2.FlushFinalBlock();
				stream2.Close();

				value = stream.ToArray();
				stream.Close();
			}
			catch
			{
			}

			return value;
		}

		public static byte[] RgbKey
		{
			get
			{
				// Built fresh on each access from RgbKeyString. Its 8 ASCII characters give the 8
				// bytes DES needs, and the one-argument DES overloads use them as both key and IV.
				return System.Text.Encoding.UTF8.GetBytes(RgbKeyString);
			}
		}
		
		public static string RgbKeyString
		{
			get
			{
				return "12345678";
			}
		}

		#endregion DES 加解密
		
		#region GetContentStringFromUrl
		
		#region file explorer

		/// <summary>
		/// 打开文件夹
		/// </summary>
		public static void OpenExplorer(string path)
		{
			System.Diagnostics.Process p = new System.Diagnostics.Process();
			// Backslashes become forward slashes, and a leading backslash gets an extra slash in
			// front: "\a\b" becomes "//a/b", while "a\b" becomes "a/b".
			if(path.StartsWith(@"\"))
			{
				path = "/" + path.Replace(@"\","/");
			}
			else
			{
				path = path.Replace(@"\", "/");
			}
			p.StartInfo.FileName = path;
			// Exceptions from Process.Start, for example for a missing path, propagate to the
			// caller.
			p.Start();
		}
		#endregion

		public static string GetContentStringFromUrl(string url,NSStringEncoding encoding, int iTime)
		{
			
			NSError strError = null;

			// This convenience overload discards the error, so an empty result can mean either no
			// data or a failed request.
			return GetContentStringFromUrl(url, encoding, iTime, ref strError);
		}
		
		public static string GetContentStringFromUrl(string url,NSStringEncoding encoding, int iTime,ref NSError strError)
		{
			string strResult = string.Empty;
			
			using (NSAutoreleasePool pool = new NSAutoreleasePool())
			{
				NSData nsData = GetContentStringFromUrlWithNSData(url, encoding, iTime,ref strError);
				if(nsData != null)
				{
					// The encoding argument is used only here, to decode the bytes. The fetch
					// itself does not use it.
					NSString nsResult = NSString.FromData(nsData, encoding);
					strResult = nsResult.ToString();
				}
			}
			
			return strResult;
		}
		
		public static NSData GetContentStringFromUrlWithNSData(string url,NSStringEncoding encoding, int iTime,ref NSError strError)
		{
			NSData data = null;

			try
			{
				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					NSUrl nsUrl = NSUrl.FromString(url);  
					// iTime is the timeout in seconds, and the local cache is ignored, so every
					// call goes to the network.
					NSUrlRequest request = new NSUrlRequest(nsUrl, NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, iTime);
					
					NSUrlResponse nsResponse = new NSUrlResponse();
					
					// Blocks the calling thread until a response arrives or the timeout passes. On
					// failure, data stays null and Foundation fills strError.
					data = NSUrlConnection.SendSynchronousRequest(request,out nsResponse,out strError);

					request.Dispose();
					nsResponse.Dispose();
				}
			}
			catch(Exception ex)
			{
				// Managed exceptions are wrapped into an NSError with code 0, so callers read
				// every failure from the same out parameter.
				strError = new NSError((NSString)ex.ToString(),0);
				Console.WriteLine(ex.ToString());
			}
			
			return data;
		}
		
		#endregion
		
		#region 替换非法字符
		
		/// <summary>
		/// 替换windows非法字符
		/// </summary>
		public static string ReplaceWinIllegalName(string strName)
		{
			// Removes the nine characters forbidden in Windows file names rather than replacing
			// them: "a:b?c" becomes "abc". Null or empty input gives an empty string.
			if(string.IsNullOrEmpty(strName)) return string.Empty;
			
			//	 \/:*?"<>| 
			strName = strName.Replace(@"\",string.Empty)
				.Replace(@"/",string.Empty)
				.Replace(@":",string.Empty)
				.Replace(@"*",string.Empty)
				.Replace(@"?",string.Empty)
				.Replace(@"""",string.Empty)
				.Replace(@"<",string.Empty)
				.Replace(@">",string.Empty)
				.Replace(@"|",string.Empty);
		
			return strName;
		}
		
		#endregion
		
		
		#region GetResourcePath

		/// <summary>    
		/// 程序Resources目录。   
		/// </summary>    
		public static string GetResourcePath()
		{
			string dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// Goes one level up from the folder that holds the executing assembly and appends
			// "Resources": an assembly in /X/Contents/Y gives /X/Contents/Resources. This relies
			// on '/' separators.
			dirPath = dirPath.Substring(0,dirPath.LastIndexOf("/")) + "/Resources";
			return dirPath;
		}

		/// <summary>    
		/// 增加子路径。   
		/// </summary>    
		public static string GetResourcePath(string subPath)   
		{      
			string dirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// subPath is appended as given, with no check for a leading separator, so "/img"
			// produces "Resources//img".
			dirPath = dirPath.Substring(0,dirPath.LastIndexOf("/")) + "/Resources/" + subPath;
			return dirPath;   
		}
		#endregion
		
		#region 资源文件操作
		
		public static string GetLocalStrings(string key)
		{
			// Looks up key in the main bundle's localized string tables. With an empty default
			// value, Foundation returns the key itself when no entry exists.
			return NSBundle.MainBundle.LocalizedString(key,string.Empty);
		}

		#endregion
		
		#region 数据转换

		/// <summary>
		/// 返回浮点值
		/// </summary>
		public static double GetDigit(string strValue)
		{
			double dblValue = 0;
			
			// Keeps only digits, dots and minus signs, then parses with the current culture:
			// "v12.5kg" becomes "12.5", which gives 12.5. Strings that still fail to parse, such
			// as "1.2.3" or "--5", give 0.
			string strOnlyDigit = GetNumber(strValue);
			double.TryParse(strOnlyDigit, out dblValue);
			
			return dblValue;
		}
		
		public static byte[] FromHexString(string strData)
		{
			byte[] arrResult = null;
			if(!string.IsNullOrEmpty(strData))
			{
				// An odd length drops the last character: "abc" gives one byte, 0xAB. A non-hex
				// pair throws FormatException out of this method. Null or empty input gives null,
				// not an empty array.
				int iLen = (int)Math.Floor(strData.Length/2.0);
				arrResult = new byte[iLen];
				for (int i = 0; i < iLen; i++)
				{
					arrResult[i] =Convert.ToByte(strData.Substring(i * 2,2), 16);
				}
			}
			
			return arrResult;
		}
		
		public static T GetValue<T>(object dbData)
		{
			return GetValue<T>(dbData, default(T));
		}

		public static T GetValue<T>(object dbData,T defaltValue)
		{
			T result = defaltValue;
			try
			{
				if(dbData != null && !(dbData is System.DBNull))
				{
					// Null and DBNull give the default value. Other values go through
					// Convert.ChangeType, so "42" becomes 42 for int. Conversions that throw also
					// end with the default.
					result = (T)Convert.ChangeType(dbData, typeof(T));
				}
				else
				{
					result = defaltValue;
				}
			}
			catch
			{
				//T类型是无法转化的类型
			}
			
			return result;
		}

		#endregion

		#region 数据日志处理

		/// <summary>
		/// 获取数字
		/// </summary>
		public static int GetInteger(string strValue)
		{
			int result = 0;
			// Dots are dropped before parsing, so "3.7" becomes "37", not 3, and "-12ab" becomes
			// -12. Overflow or misplaced minus signs make TryParse fail, leaving 0.
			string strOnlyDigit = GetNumber(strValue,false);
			
			int.TryParse(strOnlyDigit,out result);
			
			return result;
		}

		/// <summary>
		/// 记录日志
		/// </summary>
		/// <param name="ex">异常信息</param>
		/// <param name="funcTitle">方法标题</param>
		public static void Log(Exception ex, string funcTitle)
		{
			// Writes to the console only. The string overloads below also append to the log file.
			Console.WriteLine(string.Format("[{0}] error message = {1}", funcTitle,ex.Message));
			Console.WriteLine(string.Format("[{0}] error StackTrace = {1}", funcTitle,ex.StackTrace));
		}

		/// <summary>
		/// 记录日志
		/// </summary>
		/// <param name="msg">消息内容</param>
		public static void Log(string msg)
		{
			// Goes straight to LogException, which writes the message to both the console and the
			// log file.
			LogException(msg, string.Empty);
		}

		/// <summary>
		/// 记录日志
		/// </summary>
		/// <param name="msg">消息内容</param>
		/// <param name="funcTitle">方法名</param>
		public static void Log(string msg, string funcTitle)
		{
			// The message reaches the console twice: once here and once more inside LogException.
			Console.WriteLine(string.Format("[{0}] msg = {1}", funcTitle,msg));
			//记录到日志文件中
			LogException(msg, funcTitle);
		}

		/// <summary>
		/// 记录异常
		/// </summary>
		public static void LogException(string text)
		{
			LogException(text, string.Empty);
		}

		/// <summary>
		/// 记录异常
		/// </summary>
		public static void LogException(string text, string funcTitle)
		{
			Console.WriteLine(string.Format("text={0} funcTitle={1}", text, funcTitle));

			string strLogRootFolder = "Logs";
			// Logs go under a "Logs" folder inside Folder.DocumentFolder. The folder is created on
			// first use, inside the lock.
			string strLogFolder = Path.Combine(Folder.DocumentFolder, strLogRootFolder);
			
			lock(mLogLock)
			{
				try
				{
					if (!Directory.Exists(strLogFolder))
					{
						Directory.CreateDirectory(strLogFolder);
					}
					
					//Logs-2011-12-28.log
					string fileLogName = "Logs" + DateTime.Now.ToString("-yyyy-MM-dd") + ".log";
					// There is one file per local calendar day, and every call that day appends to
					// it.
					fileLogName = Path.Combine(strLogFolder, fileLogName);
						
					// Append mode creates the file when it does not yet exist.
					using(StreamWriter sw = new StreamWriter(fileLogName, true))   	//内容追加
					{
						sw.WriteLine("******************************" + DateTime.Now.ToString() + "******************************");
						if (!string.IsNullOrEmpty(funcTitle))
						{
							sw.WriteLine("FuncTitle: " + funcTitle);
						}
						sw.WriteLine(text);
					}
				}
				catch (Exception ex)
				{
					// Failures while writing the log are only printed and never rethrown, so
					// logging cannot break the caller.
					Console.WriteLine(ex.ToString());
				}
			}
		}

		#endregion
		
		#region 时间处理
		
		public static long ConvertToPhoneTime(DateTime pcTime)
		{
			// Counts seconds from 1970-01-01 00:00, parsed with Kind Unspecified. Subtraction
			// ignores Kind, so a local pcTime gives seconds counted on local clock time, not UTC.
			DateTime fromTime = DateTime.Parse("1970-01-01 0:00:00");
			return ConvertToPhoneTime(pcTime, fromTime);
			
		}
		public static long ConvertToPhoneTime(DateTime pcTime, DateTime fromTime)
		{
			// The cast truncates toward zero: 1.9 seconds becomes 1, and 1970-01-02 00:00 gives
			// 86400.
			return (long)(pcTime - fromTime).TotalSeconds;
			
		}
		
		/// <summary>
		/// 将电话时间转为PC时间
		/// </summary>
		public static DateTime ConvertToPcTime(long value)
		{
			DateTime fromTime = DateTime.Parse("1970-01-01 0:00:00");
			
			return ConvertToPcTime(value, fromTime);
		}
		
		/// <summary>
		/// 将电话时间转为PC时间
		/// </summary>
		public static DateTime ConvertToPcTime(long value, DateTime fromTime)
		{
			// Inverse of ConvertToPhoneTime: 86400 gives 1970-01-02 00:00, and negative values
			// land before 1970.
			return fromTime.AddSeconds(value);
		}
		
		#endregion
		
		#region 加密IPA

		/// <summary>
		/// 是否加密IPA
		/// </summary>
		public static bool CheckIPAIsEncrypted(System.IO.FileStream  fileStream)
		{
			bool isEncoded = false;
			byte[] headMarkBuffer = new byte[4];
			// Reads the last 4 bytes and compares them with a fixed ASCII marker. The stream is
			// left positioned at its end, so callers must seek back before reading again. A file
			// shorter than 4 bytes makes Seek throw.
			fileStream.Seek(-4, System.IO.SeekOrigin.End);
			fileStream.Read(headMarkBuffer, 0, headMarkBuffer.Length);
			if( Encoding.ASCII.GetString(headMarkBuffer) == "cHHE")
			{
				isEncoded = true;
			}
			return isEncoded;
			
		}
		#endregion
		
		#region 字符串处理
		/// <summary>
		/// 返回满足最大字符数的字符串
		/// </summary>
		public static string GetShortString(string value, int maxLength)
		{ 
			// By default keeps 3 characters from the end of the string after the ellipsis.
			return GetShortString(value, maxLength,3);
		}

		/// <summary>
		/// 返回满足最大字符数的字符串
		/// </summary>
		public static string GetShortString(string value, int maxLength, int rightPaddingLength)
		{ 
			string strValue = value.Trim();
			if(strValue.Length > maxLength)
			{
				// Strings.Left receives maxLength - rightPaddingLength - 3 and Strings.Right
				// receives rightPaddingLength, so with "..." the pieces add up to maxLength. For
				// example, maxLength 10 with padding 3 uses counts 4 and 3. A null value throws at
				// Trim.
				strValue = Strings.Left(strValue, maxLength - rightPaddingLength - 3) + "..." + Strings.Right(strValue, rightPaddingLength);
			}
			
			return strValue;
		}
		#endregion

		#region 序列化处理

		/// <summary>
		/// 反序列化对象
		/// </summary>
		public static T Deserialize<T>(string file)
		{
			T value = default(T);
			try
			{
				//BinaryFormatter(二进制) 
				global::System.Runtime.Serialization.IFormatter iFormatter = new global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				using (FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
				{
					//获得整个文件流的字节数组 
					byte[] array = new byte[fileStream.Length];
					fileStream.Read(array, 0, (int)fileStream.Length);

					if (array != null && array.Length > 0)
					{
						// Undoes Serialize's byte shift by subtracting one from each byte, with 0
						// wrapping to 255: 0x01 becomes 0x00 and 0x00 becomes 0xFF. This loop must
						// stay the exact inverse of the one in Serialize, or saved files will not
						// load.
						for (int i = 0; i <= array.Length - 1; i++)
						{
							if (array[i] == 0)
							{
								array[i] = 255;
							}
							else
							{
								array[i] = (Byte)(array[i] -1);
							}
						}

						MemoryStream stream2 = new MemoryStream(array);
						value = (T)iFormatter.Deserialize(stream2);
					}
					else
					{
						value = default(T);
					}
				}
			}
			catch (Exception)
			{
				// A missing file, an empty file or any deserialization error all give default(T),
				// which looks the same as a stored default value.
				value = default(T);
			}
			return value;
		}

		/// <summary>
		/// 序列化对象
		/// </summary>
		public static bool Serialize<T>(string file, T tObj)
		{
			try
			{

				global::System.Runtime.Serialization.IFormatter iFormatter = new global::System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

				// Serializes into memory first, so nothing is written to disk if formatting
				// throws.
				MemoryStream stream = new MemoryStream();
				iFormatter.Serialize(stream, tObj);
				byte[] array = new byte[stream.Length];
				stream.Seek(0, SeekOrigin.Begin);
				stream.Read(array, 0, array.Length);
				stream.Close();
				stream.Dispose();

				if (array == null || (array.Length == 0))
				{
					return false;
				}

				// Adds one to each byte, with 255 wrapping to 0: 0x41 becomes 0x42 and 0xFF
				// becomes 0x00. Deserialize reverses this.
				for (int i = 0; i <= array.Length - 1; i++)
				{
					if (array[i] == 255)
					{
						array[i] = 0;
					}
					else
					{
						array[i] = (Byte)(array[i]+1);
					}
				}

				// FileMode.Create truncates any existing file before writing.
				using (FileStream fileStream = new FileStream(file, FileMode.Create))
				{
					BinaryWriter binWriter = new BinaryWriter(fileStream);
					binWriter.Write(array);
					binWriter.Close();
				}


				return true;
			}
			catch
			{
				return false;
			}

		}

		#endregion

		#region 版本比较

		/// <summary>
		/// 获得图片经纬度
		/// </summary>
		public static double[] GetImageGPS(System.Drawing.Image objImage)
		{
		    // Returns {latitude, longitude} and stays {0, 0} when the image has no GPS tags or
		    // reading them throws.
		    double[] result = new double[2];

            try
            {
                char latType = 'N'; //North latitude or South latitude
                char lngType = 'E'; //East longitude or West longitude

                foreach (PropertyItem item in objImage.PropertyItems)
                {
                    // Only property IDs 0 through 30 take part, the range of the EXIF GPS tags
                    // handled in the switch.
                    if (item.Id < 0 || item.Id > 30)
                    {
                        continue;
                    }

                    switch (item.Id)
                    {
                        case 0x0: // GPSVersionID
                            break;
                        case 0x1: // GPSLatitudeRef
                            // ToChar reads two bytes as one UTF-16 character. An ASCII reference
                            // letter followed by its terminating zero byte, such as 'N' then 0,
                            // reads back as 'N'.
                            latType = BitConverter.ToChar(item.Value, 0);
                            break;
                        case 0x2: // GPSLatitude
                            if (item.Value.Length == 24)
                            {
                                // Three rationals, each a 32-bit numerator and denominator, make
                                // up the 24 bytes. For example, 39/1, 54/1 and 2700/100 give 39 +
                                // 54/60 + 27/3600 = 39.9075. A zero denominator yields Infinity or
                                // NaN instead of throwing.
                                double degree = BitConverter.ToUInt32(item.Value, 0) * 1.0 / BitConverter.ToUInt32(item.Value, 4);
                                double minute = BitConverter.ToUInt32(item.Value, 8) * 1.0 / BitConverter.ToUInt32(item.Value, 12);
                                double second = BitConverter.ToUInt32(item.Value, 16) * 1.0 / BitConverter.ToUInt32(item.Value, 20);
                                // The sign uses latType as it stands at this point. If the
                                // reference tag comes later in PropertyItems, the default 'N'
                                // applies; the same holds for longitude with 'E'.
                                result[0] = (degree + minute / 60 + second / 3600) * (latType.Equals('N') ? 1 : -1);
                            }
                            break;
                        case 0x3: // GPSLongitudeRef
                            lngType = BitConverter.ToChar(item.Value, 0);
                            break;
                        case 0x4: // GPSLongitude
                            if (item.Value.Length == 24)
                            {
                                double degree = BitConverter.ToUInt32(item.Value, 0) * 1.0 / BitConverter.ToUInt32(item.Value, 4);
                                double minute = BitConverter.ToUInt32(item.Value, 8) * 1.0 / BitConverter.ToUInt32(item.Value, 12);
                                double second = BitConverter.ToUInt32(item.Value, 16) * 1.0 / BitConverter.ToUInt32(item.Value, 20);
                                result[1] = (degree + minute / 60 + second / 3600) * (lngType.Equals('E') ? 1 : -1);
                            }
                            break;
                        case 0x5: // GPSAltitudeRef
                            {
                                string backValue = (BitConverter.ToBoolean(item.Value, 0)) ? "GE Level 0" : "湖拔";
                                break;
                            }
                        case 0x6: // GPSAltitude
                            if (item.Value.Length == 8)
                            {
                                double high = BitConverter.ToUInt32(item.Value, 0) * 1.0 / BitConverter.ToUInt32(item.Value, 4);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("error:" + ex.Message);
            }

		    return result;
		}
		
		/// <summary>
		/// 从文件创建图片
		/// </summary>
		public static Image ImageFromFile(string imgFile)
		{
			// A missing file or an image that cannot be decoded gives null.
			if(!File.Exists(imgFile)) return null;

			try
			{
				// From the file, not a stream: libgdiplus reads EXIF properties (GPS) only from a file,
				// and it keeps no handle open once loaded.
				return Image.FromFile(imgFile);
			}
			catch
			{
				return null;
			}
		}
		
		/// <summary>
		/// 返回两个版本号之间的差值\n小于返回负数,等于返回0,大于返回正数
		/// </summary>
		public static int CompareVer(string strVer1,string strVer2)
		{
			// Compares the first three numeric parts by default.
			return CompareVer(strVer1, strVer2, 3);
		}
		
		/// <summary>
		/// 返回两个版本号之间的差值\n小于返回负数,等于返回0,大于返回正数
		/// </summary>
		public static int CompareVer(string strVer1,string strVer2,int compareCount)
		{
			int result = 0;
			// An empty version sorts below a non-empty one, and two empty versions are equal.
			if(string.IsNullOrEmpty(strVer1))
			{
				if(!string.IsNullOrEmpty(strVer2))
				{
					result = -1;
				}
			}
			else
			{
				if(string.IsNullOrEmpty(strVer2))
				{
					result = 1;
				}
				else
				{
					//如果存在字母的话，先过滤掉
					string tempVer1 = GetNumber(strVer1);
					// GetNumber keeps digits, dots and minus signs, so "v1.2b" becomes "1.2".
					// Letters between digits merge them, so "1a2" becomes "12".
					string tempVer2 = GetNumber(strVer2);
					string[] arrVer1 = tempVer1.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries);
					string[] arrVer2 = tempVer2.Split(new char[]{'.'}, StringSplitOptions.RemoveEmptyEntries);					List<int> listVer1 = new List<int>();
					List<int> listVer2 = new List<int>();
					
					//目标的比较数目
					if(compareCount < 3 || compareCount > 6)
					{
						compareCount = 4;
					}

					// Missing parts are padded with 0, so "1.2" equals "1.2.0". Parts that fail to
					// parse, such as "-", also count as 0.
					for(int i = 0; i < compareCount; i++)
					{
						if(i < arrVer1.Length)
						{
							int temp1 = 0;
							int.TryParse(arrVer1[i], out temp1);
							listVer1.Add(temp1);
						}
						else
						{
							listVer1.Add(0);
						}

	                    if(i < arrVer2.Length)
	                    {
							int temp2 = 0;
							int.TryParse(arrVer2[i], out temp2);
							listVer2.Add(temp2);
	                    }
						else
						{
							listVer2.Add(0);
						}
					}
					
					for(int i = 0; i < compareCount; i++)
					{
						if(listVer1[i] == listVer2[i])
						{
						    continue;
						}
						else
						{
						    // Returns the difference of the first unequal part, not just its sign:
						    // "1.10" against "1.2" gives 8.
						    result = listVer1[i] - listVer2[i];
						    break;
						}
					}
				}
			}
			
			return result;
		}

		#endregion

		/// <summary>
		/// 仅保留数字（包括小数点）
		/// </summary>
		public static string GetNumber(string strValue)
		{
			return GetNumber(strValue, true);
		}
		
		/// <summary>
		/// 仅保留数字和负号
		/// </summary>
		public static string GetNumber(string strValue, bool includeDot)
		{
			// Minus signs are kept wherever they appear: "a-1-2" becomes "-1-2", which the numeric
			// parsers then reject.
			if(string.IsNullOrEmpty(strValue)) return string.Empty;

			string resultValue = string.Empty;
			char st;
			for(int i = 0; i < strValue.Length; i++)
			{
				st = strValue[i];

				if((st >= '0' && st <= '9') || (includeDot && st == '.') || st == '-')
				{
					resultValue +=  st;
				}
			}

			return resultValue;
		}

		#region 渠道ID

		/// <summary>
		/// 获得客户端渠道号
		/// </summary>
		public static string GetChannelID()
		{
			// Stays "-1" when the file is missing or reading it throws.
			string strChannelID = "-1";
			string strChannelIDFile = Path.Combine(Folder.AppResourceFolder,"channelid.txt");

			try
			{
				if(File.Exists(strChannelIDFile))
				{
					// The reader's encoding comes from Utility.CheckFileEncoding. The whole file
					// is read, and surrounding whitespace and newlines are trimmed.
					using(StreamReader sr = new StreamReader(strChannelIDFile,Utility.CheckFileEncoding(strChannelIDFile)))
					{
						strChannelID = sr.ReadToEnd().Trim();
					}	
				}
			}
			catch(Exception e)
			{
				Console.WriteLine(e.Source);

			}
			return strChannelID;
		}
		#endregion

		#region Mac基本信息


		#region 获取系统版本号
		private static int mReservedFlag = -1;
		private static string mOSVersion = string.Empty;

		/// <summary> 
		/// 获取系统版本号 
		/// </summary> 
		/// <returns>系统版本号</returns> 
		public static string getOSVersion()
		{
			// Cached after the first successful read. An empty result is looked up again on the
			// next call.
			if (mOSVersion.Length == 0)
			{
				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					NSString osVersionKey = new NSString("ProductVersion");
					// Reads the ProductVersion entry from the system version plist.
					NSDictionary versionDictionary = NSDictionary.FromFile("/System/Library/CoreServices/SystemVersion.plist");
					if (versionDictionary.ContainsKey(osVersionKey))
						mOSVersion = versionDictionary[osVersionKey].ToString();

					versionDictionary.Dispose();
					osVersionKey.Dispose();

				}


			}

			return mOSVersion;
		}

		#endregion

		#region safari版本号

		private static string mSafariVersion = string.Empty;

		/// <summary> 
		/// 获取safari版本号 
		/// </summary> 
		/// <returns>safari版本号</returns> 
		public static string getSafariVersion()
		{
			// Cached the same way as the OS version: only a non-empty value sticks.
			if (mSafariVersion.Length == 0)
			{
				string getWebKitVersion = @"/Applications/Safari.app/Contents/Frameworks/WebKit.framework/Resources/Info.plist";

				using (NSAutoreleasePool pool = new NSAutoreleasePool())
				{
					NSString osVersionKey = new NSString("CFBundleVersion");
					// Reads CFBundleVersion from the Info.plist of the WebKit framework inside
					// Safari.app.
					NSDictionary versionDictionary = NSDictionary.FromFile(getWebKitVersion);
					if (versionDictionary.ContainsKey(osVersionKey))
						mSafariVersion = versionDictionary[osVersionKey].ToString();
				}


			}

			return mSafariVersion;
		}

		#endregion

		private static string mSoftVersion = string.Empty;
		
		public static string GetSoftVersion()
		{
			if(string.IsNullOrEmpty(mSoftVersion))
			{
				//获得Info.plist的路径
				string strInfoPlistFilePath = getInfo_plistFile();
				
				//构建Info.list
				NSDictionary objInfoDictionary = NSDictionary.FromFile(strInfoPlistFilePath);
				// If the plist is missing or unreadable this is null, the empty version is
				// returned, and the next call tries again.
				if(objInfoDictionary != null)
				{
					NSString versionKey = new NSString("CFBundleVersion");
					
					if (objInfoDictionary.ContainsKey(versionKey))
						mSoftVersion = objInfoDictionary[versionKey].ToString();
				}
			}
			
			return mSoftVersion;
		}
		
		public static string getInfo_plistFile()
		{
			string strAppStartupPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);  
			// Takes the parent of the assembly's folder, the same step GetResourcePath uses, and
			// places Info.plist there.
			strAppStartupPath = strAppStartupPath.Substring(0,strAppStartupPath.LastIndexOf("/"));
			string infoPlistFilePath = strAppStartupPath +  "/Info.plist";

			return infoPlistFilePath;   
		}
		
		#region 获得Mac地址
		
		private static string mMacAddress = string.Empty;
		public static string GetMacAddress()
		{
			if(string.IsNullOrEmpty(mMacAddress))
			{
				try
				{
					System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
	                
					if(nics != null && nics.Length > 0)
					{
						foreach(System.Net.NetworkInformation.NetworkInterface adapter in nics) 
						{
						    // Adapters whose description contains "virtual" in any case are
						    // skipped.
						    if(true == adapter.Description.ToLower().Contains("virtual"))
						    {
						    	continue;	//去除虚拟网络
						    }
						    // Wi-Fi and Ethernet adapters pass. Adapters of any other type pass
						    // only if their type name contains "virtual".
						    if(adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211	//无线以太网
						       && adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)	//以太网
						    {
						    	if(false == adapter.NetworkInterfaceType.ToString().ToLower().Contains("virtual"))
						    	{
						    		continue;	//跳过其他类型网络
						    	}
						    }

						    System.Net.NetworkInformation.PhysicalAddress address = adapter.GetPhysicalAddress();
				            mMacAddress = address.ToString().Trim();
				            
				            // The first adapter with a non-empty address wins. The value is in
				            // PhysicalAddress.ToString form, uppercase hex without separators, and
				            // it is cached only when non-empty.
				            if(mMacAddress.Length > 0) break;	//获得一个即可
						}
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex.ToString());
				}
			}
			
			return mMacAddress;
		}
		#endregion
		
		#region 网络是否正常
		
		public static bool NetworkIsAvailable()
		{
			bool networkAvailable = false;
			try
			{
				// Any exception counts as offline.
				networkAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
			}
			catch{}
			return networkAvailable;
		}
		#endregion
		
		#region 获得微端标记（联网判断）

		public static string GetTuiMark(bool isHD)
		{
			string mark= string.Empty;

			// Two flags select among four fixed marks: Utility.IsPanda picks "-8" or "-1", and
			// isHD appends "_HD".
			if(Utility.IsPanda())
			{
				if(isHD)
				{
					mark = "-8_HD";
				}
				else
				{
					mark = "-8";
				}
			}
			else
			{
				if(isHD)
				{
					mark = "-1_HD";
				}
				else
				{
					mark = "-1";
				}
			}

			return mark;
		}
		
		#endregion
		#endregion
	}
}
