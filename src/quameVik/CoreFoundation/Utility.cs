/*
 * Static helpers for a desktop app on MonoMac: formatting durations and byte sizes, decrypting DES
 * hex strings, guessing a text file's encoding, grading an IPA package by its SC_Info entries and
 * provisioning profile, queuing log writes, packing and filtered extraction of zip archives,
 * reading plist text by key, and rotating or rounding NSImages. Filtered extraction runs through a
 * chain of unzip overloads into the List<UnzipInfo> version. That version finds matching entries
 * through the archive's central directory, then seeks to each one and streams it. It falls back to
 * unzipEX when the central directory cannot be opened or lists no entries. Logging goes
 * LogException, then CallWriteLog, which queues MacCallWriteLog; that method appends to the file
 * under syncKeysLocker. Most methods catch their own exceptions and return a default instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using Mono.Data.Sqlite;
using MonoMac.AppKit;
using MonoMac.Foundation;
using System.Drawing;
using System.Drawing.Drawing2D;
namespace quameVik.CoreFoundation
{
    /// <summary>
    /// 辅助类
    /// </summary>
    public static class Utility
    {
        #region 常用函数
        /// <summary>
        /// Keys的同步锁
        /// </summary>
        private static object syncKeysLocker = new object();
        /// <summary>
        /// 写日志的委托，异步调用
        /// </summary>
        private static Action<string[]> actionCallWriteLog = new Action<string[]>(MacCallWriteLog);

        /// <summary>
        /// Key组
        /// </summary>
        public static string[] KeyArray { get { return new string[] { "727cb05077ab47a7", "2e1e06e6f6f8d316", 
            "3a1581da797accd5", "490178c94b53b8c5","f5b112e89c63b34c","2c1ee6e19b33d4ce","c8fa970c2683e125","6c682355a4982727",
            "dae234b1347caaf3",  "4ccc6fd05f66f1b8" }; } }

        /// <summary>
        /// 随机Key的索引
        /// </summary>
        public static int KeyToken { get { return new Random().Next(10); } }

        /// <summary>
        /// 设置时间为好理解的字符串
        /// </summary>
        /// <param name="timeSeconds"></param>
        /// <returns></returns>
        public static string FormatDuration(int timeSeconds)
        {
            // The result is built as "h:mm:ss" when there are hours and "m:ss" otherwise; the
            // minutes field gets no leading zero unless an hour part comes before it.
            string time = string.Empty;

            // Negative input returns "00:00", which is not the same text that zero gives ("0:00").
            if (timeSeconds < 0)
            {
                return "00:00";
            }
            // Integer division splits the seconds; for 3725: hour = 1, mnt = (3725 - 3600) / 60 =
            // 2, sec = 5, giving "1:02:05". For 125 the result is "2:05".
            int hour = timeSeconds / 3600;
            int mnt = (timeSeconds - hour * 3600) / 60;
            int sec = timeSeconds - hour * 3600 - mnt * 60;

            if (hour > 0)
            {
                time = string.Format("{0}:", hour);
            }
            // The hour branch sets a non-empty string, so this length test picks the
            // padded-minutes form only when an hour part was written.
            if (time.Length > 0)
            {
                time = time + mnt.ToString().PadLeft(2, '0') + ":";
            }
            else
            {
                time = string.Format("{0}:", mnt);
            }

            time += sec.ToString().PadLeft(2, '0');


            return time;
        }

        /// <summary>
        /// 格式化文件大小
        /// </summary>
        /// <param name="filesize"></param>
        /// <returns></returns>
        public static string FormatFileSize(long filesize, bool showzero)
        {
            // Only an exact zero is replaced by "-" when showzero is false; every other value,
            // negative ones included, goes to the one-argument overload.
            if (!showzero && filesize == 0)
            {
                return "-";
            }

            return FormatFileSize(filesize);
        }

        /// <summary>
        /// 格式化文件大小
        /// </summary>
        /// <param name="filesize"></param>
        /// <returns></returns>
        public static string FormatFileSize(long filesize)
        {
            // Units are decimal powers of 1000, not 1024, and each threshold is inclusive; for
            // 1500000: 1500000 / 1000000.0 = 1.5, so the result is "1.5M".
            if (filesize >= 1000000000)
            {
                // The "#.##" pattern keeps at most two decimals and drops trailing zeros, so
                // 2000000000 gives "2G" and 1234567890 gives "1.23G".
                return string.Format("{0:#.##}G", filesize / 1000000000.0);
            }
            else
                if (filesize >= 1000000)
                {
                    return string.Format("{0:#.##}M", filesize / 1000000.0);
                }
                else
                    if (filesize >= 1000)
                    {
                        return string.Format("{0:#.##}K", filesize / 1000.0);
                    }
                    else
                    {
                        // Values below 1000 print as whole bytes, e.g. 999 gives "999B"; negative
                        // sizes also end up here, e.g. -5 gives "-5B".
                        return string.Format("{0}B", filesize);
                    }
        }

        /// <summary>
        /// 检查发送到服务器的SKU是否需要解密
        /// </summary>
        /// <param name="sku"></param>
        /// <returns></returns>
        public static bool CheckNeedDecodeSku(string sku)
        {
            // A null sku throws NullReferenceException here, because the string is used without a
            // check.
            return sku.StartsWith("315320f7");
        }

        /// <summary>
        /// 对发生到服务器的SKU解密
        /// </summary>
        /// <param name="sku"></param>
        /// <returns></returns>
        public static string DecodeSku(string sku)
        {
            // Replace removes every occurrence of the marker, not only the leading one, before the
            // rest is treated as hex ciphertext. The same eight-character literal serves as both
            // key and IV.
            return DecryptDESHex(sku.Replace("315320f7", string.Empty), "19850129", "19850129");
        }
        /// <summary>
        /// Key和Iv由双方约定，8字节
        /// </summary>
        /// <param name="decryptString"></param>
        /// <param name="pKey"></param>
        /// <param name="iKey"></param>
        /// <returns></returns>
        public static string DecryptDESHex(string decryptString, string pKey, string iKey)
        {
            try
            {
                // The key text is padded with spaces or cut to eight characters before UTF-8
                // encoding, so ASCII keys always give the eight bytes DES needs. The IV on the
                // next line gets no such adjustment, so it must already be eight bytes long.
                byte[] keyBytes = Encoding.UTF8.GetBytes(pKey.PadRight(8).Substring(0, 8));

                byte[] keyIV = Encoding.UTF8.GetBytes(iKey);
                // An empty input gives a null array, so the Write below throws; a non-hex
                // character throws FormatException inside FromHexString. Both are caught below.
                byte[] byEnc = FromHexString(decryptString);
                DESCryptoServiceProvider provider = new DESCryptoServiceProvider();
                using (MemoryStream ms = new MemoryStream())
                {
                    // DESCryptoServiceProvider works in CBC mode with PKCS7 padding by default.
                    // FlushFinalBlock checks the padding and strips it, so a wrong key or a
                    // corrupt input usually throws at that call.
                    CryptoStream cst = new CryptoStream(ms, provider.CreateDecryptor(keyBytes, keyIV), CryptoStreamMode.Write);
                    cst.Write(byEnc, 0, byEnc.Length);
                    cst.FlushFinalBlock();
                    // The plaintext bytes are read as UTF-8 once the memory stream holds the whole
                    // decrypted result.
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            // On any failure the input comes back unchanged, so callers get the hex text itself
            // rather than an error or null.
            return decryptString;
        }

        /// <summary>
        /// 从十六进制字符串，转为byte[]
        /// </summary>
        /// <param name="strData"></param>
        /// <returns></returns>
        public static byte[] FromHexString(string strData)
        {
            byte[] result = null;
            if (!string.IsNullOrEmpty(strData))
            {
                // An odd-length string loses its last character; for "ABC", byteCount = 1 and the
                // result is the single byte 0xAB.
                int byteCount = Convert.ToInt32(Math.Floor(strData.Length / 2.0));
                result = new byte[byteCount];
                for (int i = 0; i <= (byteCount - 1); i++)
                {
                    // Each pair is parsed as base 16 and the parse is not caught here, so a pair
                    // like "ZZ" throws FormatException to the caller.
                    result[i] = Convert.ToByte(strData.Substring(i * 2, 2), 0x10);
                    // Every decoded byte is written to the console as a decimal number.
                    Console.WriteLine((int)result[i]);
                }
            }
            return result;
        }

        /// <summary>
        ///  判断是否是不带BOM的UTF8格式
        /// </summary>
        /// <param name="fs">文件流</param>
        /// <returns></returns>
        public static bool CheckIsUTF8(FileStream fs)
        {
            // The checks stop once one valid multi-byte sequence has been seen (hadUTF8) or once
            // an invalid byte turns up, so a single good sequence early in the file settles the
            // answer.
            bool IsUTF8 = true;
            bool hadUTF8 = false;
            // encodeValue holds how many continuation bytes of a sequence fell past the end of the
            // previous chunk; they are checked at the start of the next one.
            int encodeValue = 0; //非法编码值
            int byteCount = 0;
            byte[] data = new byte[10000];

            // The scan always starts at offset 0 and leaves the stream position wherever reading
            // stopped.
            fs.Seek(0, SeekOrigin.Begin);
            // At most five chunks of 10000 bytes are examined, so only the first 50000 bytes of a
            // large file are checked.
            for (int k = 0; k < 5; k++)
            {
                if (hadUTF8 || IsUTF8 == false)
                {
                    break;
                }
                byteCount = 0; //字节数

                int i = 0, length = 0;
                length = fs.Read(data, 0, 10000);
                // This loop checks the carried-over continuation bytes from a sequence split
                // across the chunk boundary; each must be in 0x80–0xBF.
                while (i < encodeValue)
                {
                    if ((data[i] >= 0x80) && (data[i] <= 0xBF) && i < length)
                        i++;
                    else
                    {
                        IsUTF8 = false;
                        break;
                    }
                }
                // An empty file, or one that is pure ASCII, leaves IsUTF8 true, so both count as
                // UTF-8 without a BOM.
                while (i < length && IsUTF8 != false)
                {
                    byte ch = data[i];
                    // The lead byte sets the sequence length from its high bits: 0xC0–0xDF means 2
                    // bytes, 0xE0–0xEF means 3, 0xF0–0xF7 means 4, and higher values mean 5 or 6.
                    // A byte in 0x81–0xBF cannot start a sequence, so it marks the data invalid.
                    if (ch >= 0xFC) byteCount = 6;  //1111 110x 
                    else if ((ch >= 0xF8) && (ch <= 0xFB)) byteCount = 5; //1111 10xx
                    else if ((ch >= 0xF0) && (ch <= 0xF7)) byteCount = 4; //1111 0xxx
                    else if ((ch >= 0xE0) && (ch <= 0xEF)) byteCount = 3; //1110 xxxx
                    else if ((ch >= 0xC0) && (ch <= 0xDF)) byteCount = 2; //110x xxxx and 1100 000x
                    else if (ch <= 0x80) byteCount = 1;
                    else
                    {
                        byteCount = 0;
                        IsUTF8 = false;
                    }

                    // A sequence that fits in the chunk has its continuation bytes checked. For E4
                    // B8 AD: byteCount = 3, B8 and AD are in range, hadUTF8 becomes true, and the
                    // method returns true after this chunk.
                    if (i + byteCount <= length)
                    {
                        if (byteCount > 1) hadUTF8 = true;
                        for (int j = i + 1; j <= i + byteCount - 1; j++)
                        {
                            if (data[j] < 0x80 || data[j] > 0xBF)
                            {
                                IsUTF8 = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //不存在Boom时的分割读取过程中的字符截取
                        encodeValue = ((i + byteCount) - length);
                    }

                    // i jumps past the whole sequence, so continuation bytes are never read as
                    // lead bytes; a zero byteCount only occurs with IsUTF8 already false, which
                    // ends the loop.
                    i += byteCount;
                }
            }
            return IsUTF8;
        }
        /// <summary>
        /// 检测文件编码
        /// </summary>
        /// <param name="fs"></param>
        /// <returns></returns>
        public static Encoding CheckFileEncoding(FileStream fs)
        {
            // Encoding.Default is both the fallback result and the sentinel the BOM-less check
            // tests for further down.
            Encoding encode = Encoding.Default;
            try
            {
                byte[] bits = new byte[2];
                fs.Seek(0, SeekOrigin.Begin);
                // Only two bytes are compared, so "EFBB" counts as UTF-8 without checking the
                // third BOM byte. A file shorter than two bytes leaves zeros in the buffer, which
                // matches no BOM.
                fs.Read(bits, 0, 2);
                // The two bytes become uppercase hex text, e.g. 0xFF 0xFE gives "FFFE", which the
                // checks below compare against.
                string bit = bits[0].ToString("X2") + bits[1].ToString("X2");

                if (bit == "EFBB")
                {
                    encode = Encoding.UTF8; //UTF-8:编码序列（EF BB BF）
                }

                if (bit == "FEFF")
                {
                    encode = Encoding.BigEndianUnicode; //UTF-16BE
                }

                if (bit == "FFFE")
                {
                    encode = Encoding.Unicode; //UTF-16LE
                }

                //不带BOM的UTF-8

                if (encode == Encoding.Default)
                {
                    // Without a recognized BOM, the content scan decides between UTF-8 and the
                    // system default code page.
                    if (CheckIsUTF8(fs))
                    {
                        encode = Encoding.UTF8;
                    }
                }
            }
            catch (Exception ms)
            {
            }
            // Any exception while reading is swallowed and whatever encoding was chosen up to that
            // point is returned.
            return encode;
        }
        /// <summary>
        /// 检测文件编码，默认为当前操作系统的默认代码页
        /// </summary>
        /// <param name="fName"></param>
        /// <returns></returns>
        public static Encoding CheckFileEncoding(string fName)
        {
            // A missing or unopenable file only writes its message to the console and returns
            // Encoding.Default.
            Encoding encode = Encoding.Default;
            try { 
            // FileMode.Open without a FileAccess argument asks for read-write access, so a file
            // that can only be read fails here and falls back to the default.
            using (FileStream fs = new FileStream(fName, FileMode.Open))
            {
                encode = CheckFileEncoding(fs);
            }
            }catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return encode;
        }

        /// <summary>
        /// 检查IPA应用程序是否已经破解
        /// </summary>
        /// <param name="pInfo"></param>
        /// <param name="isNeedUnzipFile">是否强制解压文件检测</param>
        /// <returns></returns>
        public static CrakedInfo CheckIPAFileIsCracked(PackageInfo pInfo, bool isNeedUnzipFile)
        {
            // UnCraked is the result when nothing below changes it, and also when an exception
            // ends the checks early, such as a null acctHashId or AppleId.
            CrakedInfo result = CrakedInfo.UnCraked;

            try
            {
                //acctHashId不为空且AppleId为空时视为已授权的IPA
                if (pInfo.acctHashId.Length > 0 && pInfo.AppleId.Length == 0)
                {
                    // Package metadata with an account hash but no Apple ID is treated as
                    // authorized without touching the file.
                    result = CrakedInfo.UnCrakedWelmero;
                }
                else
                {
                    //IPA 权限文件
                    if (CheckIsAuthorizeIPA(pInfo.PackagePath))
                    {
                        result = CrakedInfo.UnCrakedWelmero;
                    }
                    else
                    {
                        //有SC_Info和SC_Info.sinf才破解，没有ipa从AppStore下载的
                        //SC_Info.sinf破解工具会自动补上
                        int cnt = 0;
                        // The cache path is the package folder plus the package file name without
                        // extension; e.g. PackagePath ".../Foo.ipa" gives
                        // "<CachePackagesFolder>/Foo/".
                        string unzipTo = Folder.CachePackagesFolder + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(pInfo.PackagePath) + Path.DirectorySeparatorChar;

                        //检测是否未解压
                        if (isNeedUnzipFile)
                        {
                            // When forced, the SC_Info markers are counted by reading entry names
                            // straight from the package, without extracting anything.
                            cnt = ReadScInfoCount(pInfo, ref result);
                        }
                        else
                        {
                            // Otherwise both marker names are checked as directories directly
                            // under the cache folder, each adding one to cnt.
                            if (Directory.Exists(unzipTo + "SC_Info"))
                            {
                                cnt += 1;
                            }

                            if (Directory.Exists(unzipTo + "SC_Info.sinf"))
                            {
                                cnt += 1;
                            }
                        }


                        // The package is graded Craked when fewer than two markers were found,
                        // when AppleId is empty, or when AppleId equals a fixed literal, ignoring
                        // case.
                        if (cnt < 2 || pInfo.AppleId.Length == 0 || string.Compare(pInfo.AppleId, "Caydex", true) == 0)
                        {
                            result = CrakedInfo.Craked;
                        }


                        if (result == CrakedInfo.Craked)
                        {
                            // The provisioning profile is expected flat in the cache folder, which
                            // matches the extraction below with keepExistingPath false.
                            string fileEmbedded = unzipTo + @"embedded.mobileprovision";

                            if (!File.Exists(fileEmbedded))
                            {
                                List<string> lstFolderPath = null;
                                List<UnzipInfo> listFilter = null;

                                if (isNeedUnzipFile)
                                {
                                    lstFolderPath = new List<string>();

                                    listFilter = new List<UnzipInfo>();
                                    // The only filter is embedded.mobileprovision, so this
                                    // extraction writes at most that one entry.
                                    listFilter.Add(new UnzipInfo("embedded.mobileprovision", true, false, true));


                                    // quitByAllFilterHasDecompressed is true, so scanning stops at
                                    // the first match; overWrite is true, and no progress callback
                                    // is passed.
                                    unzip(pInfo.PackagePath, unzipTo, listFilter, lstFolderPath, true, false, true, null);
                                }
                            }


                            // The profile can replace Craked with Enterprise or Personal. If the
                            // file is still missing, for example because extraction was not
                            // forced, Unknow comes back and the result stays Craked.
                            CrakedInfo tstResult = CheckIsCodeSignApp(fileEmbedded);

                            if (tstResult != CrakedInfo.Unknow)
                            {
                                result = tstResult;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        public static CrakedInfo CheckIsCodeSignApp(string fileEmbedded)
        {
            // Unknow means the file is absent or its text holds neither device marker; callers use
            // it as "no opinion".
            CrakedInfo result = CrakedInfo.Unknow;
            if (File.Exists(fileEmbedded))
            {
                // The whole profile is read as UTF-8 text, and the plist inside it is searched as
                // plain text, with no parsing.
                string strRet = File.ReadAllText(fileEmbedded, Encoding.UTF8);

                // A ProvisionsAllDevices key followed by <true/> takes priority and grades the
                // package as Enterprise.
                if (SearchXmlByKeyAsBoolean(strRet, "ProvisionsAllDevices"))
                {
                    result = CrakedInfo.Enterprise;
                }
                else if (SearchXmlByKeyAsArray(strRet, "ProvisionedDevices", "string").Count > 0)
                {
                    result = CrakedInfo.Personal;
                }
            }
            return result;
        }
        /// <summary>
        /// arrPara[0] is the log file path and arrPara[1] the text. The lock makes the thread-pool
        /// calls queued by BeginInvoke write one at a time, but it does not fix the order of
        /// entries.
        /// </summary>
        private static void MacCallWriteLog(string[] arrPara)
        {
            lock (syncKeysLocker)
            {
                try
                {
                    string strDir = Path.GetDirectoryName(arrPara[0]);
                    // The log folder is created on demand, before the file is opened for
                    // appending.
                    Folder.CheckFolder(strDir);
                    // Append mode with UTF-8; every call writes its text followed by one line
                    // break. Errors are dropped so logging never throws back into a worker thread.
                    using (StreamWriter sw = new StreamWriter(arrPara[0], true, Encoding.UTF8))
                    {
                        sw.WriteLine(arrPara[1]);
                    }
                }
                catch
                {
                }
            }

        }
        /// <summary>
        /// Anything other than a two-element array is ignored silently, which keeps arrPara[0] and
        /// arrPara[1] valid inside MacCallWriteLog.
        /// </summary>
        public static void CallWriteLog(string[] arrPara)
        {
            if (arrPara == null || arrPara.Length != 2)
            {
                return;
            }
            //异步写入日志，写文件时加锁
            actionCallWriteLog.BeginInvoke(arrPara, null, null);

        }
        /// <summary>
        /// 记录log文件
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="funcTitle"></param>
        public static void LogException(string strText, string funcTitle)
        {
            // Null or empty text writes nothing, even when a function title is given.
            if (string.IsNullOrEmpty(strText))
            {
                return;
            }

            try
            {
                // One file per day under the app folder's log directory, named "log_" followed by
                // the current year, month and day separated by underscores.
                string path = Folder.AppFolder + @"/log/";
                string fileName = Path.Combine(path, string.Format("log_{0}.txt", DateTime.Now.ToString("yyyy_MM_dd")));
                StringBuilder sb = new StringBuilder();

                // The entry is a dashed header with the local time, an optional line naming the
                // caller, and then the text. All of it is sent as one string, so entries from
                // different threads do not interleave.
                sb.AppendLine(string.Format("------------------  {0}  ------------------", DateTime.Now.ToString()));
                if (!string.IsNullOrEmpty(funcTitle))
                {
                    sb.AppendLine("调用方法: " + funcTitle);
                }
                sb.Append(strText);


                string[] arrPara = new string[] { fileName, sb.ToString() };
                // The write is queued and not awaited, so the entry may not be on disk yet when
                // this method returns.
                CallWriteLog(arrPara);
                sb = null;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 检查是否是推的应用
        /// </summary>
        /// <param name="strSKU"></param>
        /// <returns></returns>
        public static bool CheckIsTui(string strSKU)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(strSKU))
            {
                // The SKU is lowercased and then searched for both client SKUs as substrings; the
                // constants from GetTuiAppSKU are already lowercase, which makes the match
                // case-insensitive.
                strSKU = strSKU.ToLowerInvariant();
                if (strSKU.Contains(GetTuiAppSKU(false)) || strSKU.Contains(GetTuiAppSKU(true)))
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// 获取推客户端的SKU
        /// </summary>
        /// <param name="blnPad"></param>
        /// <returns></returns>
        public static string GetTuiAppSKU(bool blnPad)
        {
            string strSku = string.Empty;

            // blnPad chooses the "paid" identifier over the "release" one; the branch below swaps
            // the pair when IsPanda is true.
            if (blnPad)
            {
                strSku = "io.tui.paid";
            }
            else
            {
                strSku = "com.tui.release";
            }

            if (IsPanda())
            {
                if (blnPad)
                {
                    strSku = "io.pandatv.paid";
                }
                else
                {
                    strSku = "com.pandatv.release";
                }
            }
            return strSku;
        }

        /// <summary>
        /// 判断是否熊猫
        /// </summary>
        /// <returns></returns>
        public static bool IsPanda()
        {
            // The variant is judged only by whether Splash.png exists in the app folder, checked
            // again on each call.
            if (File.Exists(Path.Combine(Folder.AppFolder, "Splash.png")))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 创建目录或文件时，如果包含了不合法字符，Windows系统会直接报错退出，对非法字符进行处理
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static string ReplaceWinIllegalName(string strName)
        {
            if (string.IsNullOrEmpty(strName))
            {
                return string.Empty;
            }
            // Every listed character, including the non-breaking space (0xA0), '#', '%' and '~',
            // becomes '_'; e.g. "a:b?c" gives "a_b_c".
            strName = strName.Replace("\\", "_")
                  .Replace("/", "_")
                  .Replace(":", "_")
                  .Replace("*", "_")
                  .Replace("?", "_")
                  .Replace("|", "_")
                  .Replace(">", "_")
                  .Replace("<", "_")
                  .Replace("~", "_")
                  .Replace(Convert.ToChar(0xa0).ToString(), "_")
                  .Replace("#", "_")
                  .Replace("%", "_")
                  .Replace("\"", "_");

            return strName;
        }

        public static string ReplaceWinIllegalPath(string strPath)
        {
            if (string.IsNullOrEmpty(strPath))
            {
                return string.Empty;
            }
            // Splitting on the separator means separators are never replaced; only the text
            // between them is cleaned.
            string[] arrPath = strPath.Split(Path.DirectorySeparatorChar);
            // Index 0 is skipped, so the first segment keeps its characters; for "/tmp/a:b" on a
            // '/' system: ["", "tmp", "a:b"] gives "/tmp/a_b", and a leading "C:" drive keeps its
            // colon.
            for (int i = 1; i <= arrPath.Length - 1; i++)
            {
                arrPath[i] = ReplaceWinIllegalName(arrPath[i]);
            }
            return string.Join(Path.DirectorySeparatorChar.ToString(), arrPath);
        }
        #endregion
        /// <summary>
        /// 文件打包函数
        /// </summary>
        /// <param name="zipfile">生成的压缩文件名</param>
        /// <param name="sourceDirectory">压缩文件的路径</param>
        public static bool PackFiles(string zipfile, string sourceDirectory)
        {
            // bufferSize 0 is passed on, and the three-argument overload never reads it.
            return PackFiles(zipfile, sourceDirectory, 0);
        }
        /// <summary>
        /// 文件打包函数
        /// </summary>
        /// <param name="zipfile">生成的压缩文件名</param>
        /// <param name="sourceDirectory">压缩文件的路径</param>
        public static bool PackFiles(string zipfile, string sourceDirectory, int bufferSize)
        {
            try
            {
                FastZip fz = new FastZip();
                // Empty directories from the source tree are written as directory entries too.
                fz.CreateEmptyDirectories = true;
                // The recursive flag is true, so subfolders are included; on failure the error is
                // logged and false is returned instead of throwing.
                fz.CreateZip(zipfile, sourceDirectory, true, string.Empty);
                fz = null;
                return true;
            }
            catch (Exception ex)
            {


                LogException(ex.ToString(), "压缩函数:Sys_PackFiles(string zipfile, string sourceDirectory, int bufferSize)");

                return false;
            }
        }
        public static int unzip(string zipfile, string unzipTo, string[] arrFilters)
        {
            // Defaults: keep the archive's folder structure and overwrite existing files.
            return unzip(zipfile, unzipTo, arrFilters, true, true);
        }
        public static int unzip(string zipfile, string unzipTo, string[] arrFilters, bool keepExistingPath, bool overWrite)
        {
            return unzip(zipfile, unzipTo, arrFilters, keepExistingPath, overWrite, null);
        }

        public static int unzip(string zipfile, string unzipTo, string[] arrFilters, bool keepExistingPath, bool overWrite, UnZipEventHandler AddressofUnzipEvent)
        {
            // quitByAllFilterHasDecompressed is false here, so the whole archive is scanned and
            // every match is extracted.
            return unzip(zipfile, unzipTo, arrFilters, false, keepExistingPath, overWrite, AddressofUnzipEvent);
        }
        /// <summary>
        /// 逐条读取压缩流的方式解压符合过滤条件的文件
        /// </summary>
        /// <param name="zipfile"></param>
        /// <param name="unzipTo"></param>
        /// <param name="listInfoFilters"></param>
        /// <param name="quitByAllFilterHasDecompressed"></param>
        /// <param name="keepExistingPath"></param>
        /// <param name="overWrite"></param>
        /// <param name="AddressofUnzipEvent"></param>
        /// <returns></returns>
        public static int unzipEX(string zipfile, string unzipTo, List<UnzipInfo> listInfoFilters, bool quitByAllFilterHasDecompressed, bool keepExistingPath, bool overWrite, UnZipEventHandler AddressofUnzipEvent)
        {
            try
            {
                // This version reads entries one after another from the raw stream. It is reached
                // when the central directory cannot be opened or lists no entries.
                FileStream zfsi = File.OpenRead(zipfile);
                ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(zfsi, StringCodec.FromEncoding(Encoding.UTF8));
                ICSharpCode.SharpZipLib.Zip.ZipEntry ze;
                List<string> indexFilterUnzipExists = new List<string>();

                byte[] buffer = new byte[4096];
                bool flcancel = false;
                int cntOfUnzipSuccess = 0;

                // With no filters nothing is extracted and 0 is returned.
                if (listInfoFilters == null || listInfoFilters.Count == 0)
                {
                    return 0;
                }

                // Filter names are lowercased in place, so the caller's UnzipInfo objects are
                // changed as well.
                foreach (UnzipInfo s in listInfoFilters)
                {
                    s.FilterName = s.FilterName.ToLower();
                }
                try
                {
                    // The target always ends in exactly one separator; e.g. "out" and "out//" both
                    // become "out/".
                    unzipTo = unzipTo.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                    while ((ze = zis.GetNextEntry()) != null)
                    {
                        // A name matches when it equals the filter exactly or, for vague filters,
                        // when the filter ends it, starts it as a first folder, or appears as a
                        // middle folder. E.g. "sc_info" matches "Payload/App.app/SC_Info/x"
                        // through "/sc_info/".
                        string zeName = ze.Name.ToLower();
                        bool mustUnzip = false;
                        UnzipInfo filterExists = null;
                        foreach (UnzipInfo tmp in listInfoFilters)
                        {
                            if (zeName == tmp.FilterName || (tmp.VagueMatch && (
                                zeName.EndsWith(tmp.FilterName)
                                || zeName.EndsWith("/" + tmp.FilterName)
                                || zeName.StartsWith(tmp.FilterName + "/")
                                || zeName.Contains(string.Format("/{0}/", tmp.FilterName)))))
                            {
                                // Payload-bound filters need the grandparent path to end with
                                // "Payload"; e.g. "Payload/App.app/Info.plist" gives
                                // "Payload/App.app", then "Payload". The break also stops later
                                // filters from being tried for this entry.
                                if (tmp.ParentDirIsPayload && GetDirectoryName(GetDirectoryName(ze.Name)).EndsWith("Payload") == false)
                                {
                                    break;
                                }

                                mustUnzip = true;
                                filterExists = tmp;

                                // Each distinct filter name is recorded once; the early stop below
                                // compares this count with the length of the filter list.
                                if (!indexFilterUnzipExists.Contains(tmp.FilterName))
                                {
                                    indexFilterUnzipExists.Add(tmp.FilterName);
                                }
                                break;
                            }
                        }

                        if (mustUnzip == false)
                        {
                            continue;
                        }

                        {
                            //把目录中的/转换为当前操作系统的目录符号
                            string zipFilePath = string.Empty;
                            //保留压缩包内的目录结构
                            if (keepExistingPath || filterExists.KeepExistingPath)
                            {
                                zipFilePath = unzipTo + ze.Name.Replace("/", Path.DirectorySeparatorChar.ToString());
                            }
                            else
                            {
                                // Flattening keeps only the last name and trims a trailing '/' so
                                // directory entries also give a name. Two entries with the same
                                // file name end up at the same target path.
                                zipFilePath = unzipTo + Path.GetFileName(ze.Name.TrimEnd(new char[] { '/' }));
                            }

                            // Entries whose resolved path leaves the target folder, such as
                            // "../x", are skipped.
                            if (!IsPathInFolder(unzipTo, zipFilePath))
                            {
                                continue;
                            }

                            if (ze.IsFile)
                            {
                                //如果文件已经存在，则判断覆盖，不覆盖就退出这个循环
                                if (File.Exists(zipFilePath) && overWrite == false)
                                {
                                    continue;
                                }
                                // The callback sees the entry before it is written; a CancelUnzip
                                // it sets ends the loop after this entry is written.
                                if (AddressofUnzipEvent != null)
                                {
                                    UnzipEventArgs inArgs = new UnzipEventArgs(ze.Name, zipFilePath, mustUnzip, false);
                                    AddressofUnzipEvent(inArgs);

                                    mustUnzip = inArgs.MustUnzip;
                                    flcancel = inArgs.CancelUnzip;
                                }
                                try
                                {
                                    // The parent folder is created first, because File.Create does
                                    // not create missing folders.
                                    Folder.CheckFolder(zipFilePath.Substring(0, zipFilePath.LastIndexOf(Path.DirectorySeparatorChar)));


                                    using (FileStream streamWriter = File.Create(zipFilePath))
                                    {
                                        // ZipInputStream.Read returns the current entry's
                                        // decompressed bytes and 0 at the end of that entry, so
                                        // this loop copies exactly one entry.
                                        int size = zis.Read(buffer, 0, buffer.Length);

                                        while (size > 0)
                                        {
                                            streamWriter.Write(buffer, 0, size);

                                            size = zis.Read(buffer, 0, buffer.Length);
                                        }
                                        streamWriter.Close();
                                    }
                                    // Only completed writes are counted; a failed write is
                                    // swallowed and any partly written file stays on disk.
                                    cntOfUnzipSuccess++;
                                }
                                catch (Exception ex)
                                {
                                }

                                if (AddressofUnzipEvent != null)
                                {
                                    UnzipEventArgs inArgs = new UnzipEventArgs(ze.Name, zipFilePath, mustUnzip, true);
                                    AddressofUnzipEvent(inArgs);

                                    mustUnzip = inArgs.MustUnzip;
                                    flcancel = inArgs.CancelUnzip;
                                }
                            }
                            else if (ze.IsDirectory)
                            {
                                Folder.CheckFolder(zipFilePath);
                            }

                            // The loop stops on cancel, or when every filter name has matched
                            // once. Matches are counted by distinct name against the list length,
                            // so duplicate filter names keep the scan running to the end of the
                            // archive.
                            if (flcancel || (quitByAllFilterHasDecompressed && indexFilterUnzipExists.Count >= listInfoFilters.Count))
                            {
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                zis.Close();

                // The result is the number of files written; a failure to open the archive returns
                // 0 through the outer catch.
                return cntOfUnzipSuccess;
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// 解压缩一个 zip 文件中符合过滤条件的文件。
        /// </summary>
        /// <param name="zipfile">The path of the zip file.</param>
        /// <param name="unzipTo">The path to unzip to.</param>
        /// <param name="quitByAllFilterHasDecompressed">所有的过滤条件都处理后就退出</param>
        public static int unzip(string zipfile, string unzipTo, string[] arrFilters, bool quitByAllFilterHasDecompressed, bool keepExistingPath, bool overWrite, UnZipEventHandler AddressofUnzipEvent)
        {
            // A new, empty folder list is passed, so no extra directories are created.
            return unzip(zipfile, unzipTo, arrFilters, new List<string>(), quitByAllFilterHasDecompressed, keepExistingPath, overWrite, AddressofUnzipEvent);
        }

        public static int unzip(string zipfile, string unzipTo, string[] arrFilters, List<string> lstFolders, bool quitByAllFilterHasDecompressed, bool keepExistingPath, bool overWrite, UnZipEventHandler AddressofUnzipEvent)
        {
            Dictionary<string, bool> dictFilters = new Dictionary<string, bool>();
            foreach (string s in arrFilters)
            {
                // Each name maps to true, so string filters always use vague matching, and
                // repeated names collapse into one key.
                dictFilters[s] = true;
            }
            return unzip(zipfile, unzipTo, dictFilters, lstFolders, quitByAllFilterHasDecompressed, keepExistingPath, overWrite, AddressofUnzipEvent);
        }
        public static int unzip(string zipfile, string unzipTo, Dictionary<string, bool> dictFilters, List<string> lstFolders, bool quitByAllFilterHasDecompressed, bool keepExistingPath, bool overWrite, UnZipEventHandler AddressofUnzipEvent)
        {
            // A null or empty dictionary returns 0 before the archive is opened.
            if (dictFilters == null || dictFilters.Count == 0)
            {
                return 0;
            }

            List<UnzipInfo> listInfoFilters = new List<UnzipInfo>();
            foreach (KeyValuePair<string, bool> k in dictFilters)
            {
                // The dictionary value becomes the filter's vague-match flag, and the call's
                // keepExistingPath is copied into every filter.
                UnzipInfo info = new UnzipInfo(k.Key, k.Value, keepExistingPath);
                listInfoFilters.Add(info);
            }
            return unzip(zipfile, unzipTo, listInfoFilters, lstFolders, quitByAllFilterHasDecompressed, keepExistingPath, overWrite, AddressofUnzipEvent);

        }
        public static int unzip(string zipfile, string unzipTo, List<UnzipInfo> listInfoFilters, List<string> lstFolders, bool quitByAllFilterHasDecompressed, bool keepExistingPath, bool overWrite, UnZipEventHandler AddressofUnzipEvent = null)
        {
            ICSharpCode.SharpZipLib.Zip.ZipFile zzf = null;
            try
            {
                // The central directory is read with UTF-8 entry names; an exception only gets
                // logged, and control goes on to the fallback check.
                zzf = new ICSharpCode.SharpZipLib.Zip.ZipFile(zipfile, StringCodec.FromEncoding(Encoding.UTF8));
            }
            catch (Exception ex)
            {
                LogException(zipfile + "\r\n" + ex.ToString(), "quameVikUtil.Utility.unzip");
            }

            // An archive that could not be opened, or that lists no entries, is handed to the
            // streaming reader, which does not use lstFolders.
            if (zzf == null || zzf.Count == 0)
            {
                if (zzf != null)
                {
                    zzf.Close();
                }

                return unzipEX(zipfile, unzipTo, listInfoFilters, quitByAllFilterHasDecompressed, keepExistingPath, overWrite, AddressofUnzipEvent);
            }

            //搜索结果要求全部不为空
            if (listInfoFilters == null || listInfoFilters.Count == 0)
            {
                return 0;
            }


            // Distinct filter names matched so far; used for the early stop once every filter has
            // matched.
            List<string> indexUnzipedFilterExists = new List<string>();
            // One entry per matched zip entry, so a vague filter that matches several entries
            // (a folder's files) extracts all of them.
            List<UnzipInfo> listMatches = new List<UnzipInfo>();
            // The target is normalized to end in a single separator before paths are built from
            // it.
            unzipTo = unzipTo.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            //转换全部为小写
            foreach (UnzipInfo s in listInfoFilters)
            {
                // Filters and folder names are lowercased in place, for matching against lowercase
                // entry names. lstFolders must not be null, because .Count is read here outside
                // any try.
                s.FilterName = s.FilterName.ToLower();
            }
            for (int i = 0; i <= lstFolders.Count - 1; i++)
            {
                lstFolders[i] = lstFolders[i].ToLower();
            }

            // First pass: walk the central directory without decompressing anything, recording
            // where each matching entry starts.
            foreach (ZipEntry ze in zzf)
            {
                string zeName = ze.Name;
                string zeLowerName = zeName.ToLower();
                // Every entry name is echoed to the console during the scan.
                Console.WriteLine(zeName);
                //目录和文件资源

                //1.搜索全部文件
                foreach (UnzipInfo filter in listInfoFilters)
                {
                    if (zeLowerName == filter.FilterName || (filter.VagueMatch && (zeLowerName.EndsWith(filter.FilterName) || zeLowerName.EndsWith("/" + filter.FilterName) || zeLowerName.StartsWith(filter.FilterName + "/") || zeLowerName.Contains(string.Format("/{0}/", filter.FilterName)))))
                    {
                        // The grandparent, trimmed of '/', must equal "Payload" exactly, which is
                        // stricter than the EndsWith test in unzipEX: "X/Payload/A.app/Info.plist"
                        // gives "X/Payload" and is rejected here.
                        if (filter.ParentDirIsPayload && (GetDirectoryName(GetDirectoryName(zeName)).Trim(new char[] { '/' }) != "Payload"))
                        {
                            break;
                        }

                        // The shared filter object is also stamped with the last matching entry's
                        // offset and name, so the caller can see them afterwards.
                        filter.Offset = ze.Offset;
                        filter.EntryName = zeName;
                        // A separate copy is kept for each matching entry, so a vague filter that
                        // matches several files gets all of them extracted.
                        UnzipInfo match = new UnzipInfo(filter.FilterName, filter.VagueMatch, filter.KeepExistingPath);
                        match.Offset = ze.Offset;
                        match.EntryName = zeName;
                        listMatches.Add(match);


                        if (!indexUnzipedFilterExists.Contains(filter.FilterName))
                        {
                            indexUnzipedFilterExists.Add(filter.FilterName);
                        }
                        break;
                    }
                }


                //2.搜索需要创建的目录
                try
                {
                    // Second search: if the entry name contains a requested folder, that folder is
                    // created even if none of its files match a filter.
                    foreach (string dirSearch in lstFolders)
                    {
                        if (zeLowerName.Contains(dirSearch))
                        {
                            string rd = Path.GetFileName(dirSearch);
                            string lastFolderName = string.Empty;
                            int posStr = zeLowerName.IndexOf(rd);

                            // The prefix runs in the entry's original case up to the end of the
                            // folder's last component; e.g. "payload/a.app/plugins" in
                            // "Payload/A.app/PlugIns/x" gives "Payload/A.app/PlugIns".
                            lastFolderName = zeName.Substring(0, posStr + rd.Length);

                            string strPath = string.Empty;

                            //保留压缩包内的目录结构
                            if (keepExistingPath)
                            {
                                strPath = unzipTo + lastFolderName.Replace("/", Path.DirectorySeparatorChar.ToString());
                            }
                            else
                            {
                                strPath = unzipTo + Path.GetFileName(lastFolderName.TrimEnd(new char[] { '/' }));
                            }
                            if (IsPathInFolder(unzipTo, strPath))
                            {
                                Folder.CheckFolder(strPath);
                            }
                            // Each folder is created once and then dropped from the caller's list;
                            // the break that follows keeps the foreach from continuing over the
                            // changed list, which would throw.
                            lstFolders.Remove(dirSearch);

                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException(zipfile + "\r\n" + ex.ToString(), "遍历是否已经创建目录列表");
                }


                //所有的过滤条件都处理后就退出
                if (quitByAllFilterHasDecompressed && indexUnzipedFilterExists.Count >= listInfoFilters.Count)
                {
                    break;
                }
            }

            // The central-directory reader is closed before the file is opened again as a stream.
            zzf.Close();

            {

                // Second pass: seek to each recorded local header and start a fresh stream there,
                // so only matched entries are decompressed.
                FileStream zfsi = File.OpenRead(zipfile);
                ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(zfsi, StringCodec.FromEncoding(Encoding.UTF8));
                ICSharpCode.SharpZipLib.Zip.ZipEntry ze;

                byte[] buffer = new byte[4096];
                bool flcancel = false;
                int cntOfUnzipSuccess = 0;


                try
                {
                    foreach (UnzipInfo filter in listMatches)
                    {
                        // A negative offset means no usable position was recorded, so the entry is
                        // skipped.
                        if (filter.Offset < 0)
                        {
                            continue;
                        }
                        zfsi.Seek(filter.Offset, SeekOrigin.Begin); zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(zfsi, StringCodec.FromEncoding(Encoding.UTF8));
                        ze = zis.GetNextEntry();

                        // A position that holds no entry header ends the whole extraction loop,
                        // not just this entry.
                        if (ze == null)
                        {
                            break;
                        }

                        // The local header's name must match the recorded name, ignoring case,
                        // before anything is written; this keeps a wrong offset from writing the
                        // wrong entry.
                        bool eq = string.Compare(ze.Name, filter.EntryName, true) == 0;
                        if (!eq)
                        {
                            continue;
                        }

                        string zeName = ze.Name;
                        string zipFilePath = string.Empty;
                        //保留压缩包内的目录结构
                        if (keepExistingPath || filter.KeepExistingPath)
                        {
                            zipFilePath = unzipTo + zeName.Replace("/", Path.DirectorySeparatorChar.ToString());
                        }
                        else
                        {
                            zipFilePath = unzipTo + Path.GetFileName(zeName.TrimEnd(new char[] { '/' }));
                        }

                        // Same traversal guard as the first pass: targets outside unzipTo are
                        // skipped.
                        if (!IsPathInFolder(unzipTo, zipFilePath))
                        {
                            continue;
                        }

                        if (ze.IsFile)
                        {
                            //如果文件已经存在，则判断覆盖，不覆盖就退出这个循环
                            if (File.Exists(zipFilePath) && overWrite == false)
                            {
                                continue;
                            }
                            if (AddressofUnzipEvent != null)
                            {
                                // eq is passed as MustUnzip; the callback's CancelUnzip is checked
                                // once this entry is done.
                                UnzipEventArgs inArgs = new UnzipEventArgs(ze.Name, zipFilePath, eq, false);
                                AddressofUnzipEvent(inArgs);

                                eq = inArgs.MustUnzip;
                                flcancel = inArgs.CancelUnzip;
                            }
                            try
                            {
                                Folder.CheckFolder(zipFilePath.Substring(0, zipFilePath.LastIndexOf(Path.DirectorySeparatorChar)));


                                using (FileStream streamWriter = File.Create(zipFilePath))
                                {
                                    int size = zis.Read(buffer, 0, buffer.Length);

                                    while (size > 0)
                                    {
                                        streamWriter.Write(buffer, 0, size);

                                        size = zis.Read(buffer, 0, buffer.Length);
                                    }
                                    streamWriter.Close();
                                }
                                // A file is counted only when its copy loop finishes; a failed
                                // write is logged and not counted.
                                cntOfUnzipSuccess++;
                            }
                            catch (Exception ex)
                            {
                                LogException(zipfile + "\r\n" + ex.ToString(), "解压文件");
                            }

                            if (AddressofUnzipEvent != null)
                            {
                                UnzipEventArgs inArgs = new UnzipEventArgs(ze.Name, zipFilePath, eq, true);
                                AddressofUnzipEvent(inArgs);

                                eq = inArgs.MustUnzip;
                                flcancel = inArgs.CancelUnzip;
                            }
                        }
                        else if (ze.IsDirectory)
                        {
                            Folder.CheckFolder(zipFilePath);
                            // Unlike unzipEX, matched directory entries add to the returned count
                            // here.
                            cntOfUnzipSuccess++;
                        }

                        if (flcancel)
                        {
                            break;
                        }

                    }
                }
                catch (Exception ex)
                {
                    LogException(zipfile + "\r\n" + ex.ToString(), "quameVikUtil.Utility.unzip---2");
                }

                zis.Close();

                // The result counts files, and directory entries, written in the second pass.
                return cntOfUnzipSuccess;
            }
        }
        /// <summary>
        /// 解开压缩包函数.
        /// </summary>
        public static int unzip(string zipfile, string unzipTo)
        {
            // Extracts every entry, with no filters.
            return unzip(zipfile, unzipTo, true);
        }
        public static int unzip(string zipfile, string unzipTo, bool isUtf8Encoding)
        {
            // Buffer size 0 is replaced by the 1 MB default inside the four-argument overload.
            return unzip(zipfile, unzipTo, isUtf8Encoding, 0);

        }
        public static int unzip(string zipfile, string unzipTo, bool isUtf8Encoding, int bufferSize)
        {
            // The stream is opened outside the try, so a missing archive throws to the caller
            // instead of returning -1.
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipfile), StringCodec.FromEncoding(Encoding.UTF8));
            ICSharpCode.SharpZipLib.Zip.ZipEntry ze;
            int cntOfUnzipSuccess = 0;

            if (bufferSize <= 0)
            {
                bufferSize = 1024 * 1024; //默认读取缓冲区大小1MB
            }

            try
            {
                unzipTo = unzipTo.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // isFixEncode turns on after the first directory that cannot be created; from then
                // on every later entry's path is cleaned of the listed illegal characters.
                bool isFixEncode = false;
                do
                {
                    ze = zis.GetNextEntry();
                    if (ze != null)
                    {
                        string zipFilePath;

                        if (isFixEncode)  //目录创建失败后，对路径中的非法字符进行替换
                        {
                            // The entry-relative path is cleaned before unzipTo is added, so the
                            // target folder itself is untouched and the entry's first segment
                            // keeps its characters.
                            zipFilePath = unzipTo + ReplaceWinIllegalPath(ze.Name.Replace("/", Path.DirectorySeparatorChar.ToString()));
                        }
                        else
                        {
                            zipFilePath = unzipTo + ze.Name.Replace("/", Path.DirectorySeparatorChar.ToString());
                        }

                        // Entries whose resolved path leaves unzipTo are skipped, before any
                        // folder or file is created.
                        if (!IsPathInFolder(unzipTo, zipFilePath))
                        {
                            continue;
                        }

                        if (ze.IsFile)
                        {
                            //如果是文件先判断下目录在不在，如果不在，就先创建
                            try
                            {
                                Folder.CheckFolder(zipFilePath.Substring(0, zipFilePath.LastIndexOf(Path.DirectorySeparatorChar)));


                                using (FileStream streamWriter = File.Create(zipFilePath))
                                {
                                    // A new buffer of bufferSize bytes is allocated for each file.
                                    byte[] buffer = new byte[bufferSize];
                                    int size = zis.Read(buffer, 0, buffer.Length);

                                    while (size > 0)
                                    {
                                        streamWriter.Write(buffer, 0, size);

                                        size = zis.Read(buffer, 0, buffer.Length);
                                    }
                                    // The count goes up once the copy loop ends, just before the
                                    // stream is closed.
                                    cntOfUnzipSuccess++;
                                    streamWriter.Close();
                                    buffer = null;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        else if (ze.IsDirectory)
                        {
                            //如果是目录，就先判断目录在不在，如果没有就创建
                            if (!Folder.CheckFolder(zipFilePath))
                            {
                                isFixEncode = true;
                                zipFilePath = ReplaceWinIllegalPath(zipFilePath);
                                Folder.CheckFolder(zipFilePath);
                            }
                        }
                    }
                } while (ze != null);
            }
            catch (Exception ex)
            {
                // An exception while walking the archive, such as a corrupt entry, returns -1;
                // files already extracted stay on disk.
                cntOfUnzipSuccess = -1;
            }

            zis.Close();

            return cntOfUnzipSuccess;
        }

        #region 自定义函数
        public static bool zipContains(string zipfile, string value)
        {
            // Without the flag, entry names are read as UTF-8 by the central-directory reader and
            // with StringCodec.Default only in the stream fallback.
            return zipContains(zipfile, value, false);
        }
        /// <summary>
        /// 搜索压缩包内是否存在为指定开头的文件名
        /// </summary>
        /// <param name="zipfile"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool zipContains(string zipfile, string value, bool isEncodingUTF8)
        {
            List<string> rd = new List<string>();
            rd.Add(value);
            return zipContains(zipfile, rd, isEncodingUTF8);
        }
        public static bool zipContains(string zipfile, List<string> listValue, bool isEncodingUTF8)
        {
            bool flFind = false;

            try
            {
                // The search terms are lowercased into a copy, so the caller's list is never
                // changed.
                List<string> listSearch = new List<string>();
                foreach (string rd in listValue)
                {
                    listSearch.Add(rd.ToLower());
                }

                // This reader always uses UTF-8 names; isEncodingUTF8 only affects the stream
                // fallback. If the constructor throws, the catch returns false and the fallback is
                // never tried.
                ICSharpCode.SharpZipLib.Zip.ZipFile zf = new ZipFile(zipfile, StringCodec.FromEncoding(Encoding.UTF8));
                if (zf.Count > 0)
                {

                    foreach (ZipEntry entry in zf)
                    {
                        string entryLowerName = entry.Name.ToLower();

                        foreach (string rd in listSearch)
                        {
                            // A term counts as found when it is the entry's first folder, the end
                            // of its name, its last folder, or any middle folder.
                            if (entryLowerName.StartsWith(rd + "/")
                                || entryLowerName.EndsWith(rd)
                                || entryLowerName.EndsWith(rd + "/")
                                || entryLowerName.Contains("/" + rd + "/")
                                )
                            {
                                // Each entry can satisfy only one term. For
                                // ["payload","info.plist"], the entry "Payload/A.app/Info.plist"
                                // removes only "payload", so a second matching entry is needed.
                                // The break keeps the enumeration from continuing over the list
                                // just changed.
                                listSearch.Remove(rd);
                                break;
                            }
                        }


                        // Success requires every term to be found. An empty term list also returns
                        // true, but only after the first entry has been read.
                        if (listSearch.Count == 0)
                        {
                            flFind = true;
                            break;
                        }
                    }

                    zf.Close();
                }
                else
                {
                    zf.Close();
                    // An archive that lists no entries is scanned again as a raw stream.
                    flFind = ZipStreamContains(zipfile, listSearch, isEncodingUTF8);
                }
            }
            catch (Exception ex)
            {
            }

            return flFind;
        }

        private static bool ZipStreamContains(string zipfile, List<string> list, bool isEncodingUTF8)
        {
            // The flag chooses between UTF-8 and the library's default codec for entry names.
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zis = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(File.OpenRead(zipfile), isEncodingUTF8 ? StringCodec.FromEncoding(Encoding.UTF8) : StringCodec.Default);
            ICSharpCode.SharpZipLib.Zip.ZipEntry ze;
            bool flFind = false;

            try
            {
                do
                {

                    // Only headers are read; GetNextEntry skips the data of the entry before it,
                    // so nothing is written anywhere.
                    ze = zis.GetNextEntry();
                    if (ze != null)
                    {
                        string zeNameLower = ze.Name.ToLower();

                        foreach (string rd in list)
                        {
                            if (zeNameLower.StartsWith(rd + "/")
                                || zeNameLower.EndsWith(rd)
                                || zeNameLower.EndsWith(rd + "/")
                                || zeNameLower.Contains("/" + rd + "/")
                                )
                            {
                                // The matched term is removed from the list passed in, and the
                                // break ends the loop over that list right after the removal.
                                list.Remove(rd);
                                break;
                            }

                        }

                        if (list.Count == 0)
                        {
                            flFind = true;
                            break;
                        }
                    }

                } while (ze != null);
            }
            catch (Exception ex)
            {
                LogException(ex.ToString(), "遍历压缩zip文件是否存在某些目录和文件名是否存在");
                // A read error is logged and reported as not found, even if some terms had already
                // matched.
                flFind = false;
            }

            zis.Close();


            return flFind;
        }
        #endregion

        private static bool IsPathInFolder(string folder, string path)
        {
            try
            {
                // The base is resolved and given one trailing separator, so a sibling such as
                // "/out2/x" does not pass as being inside "/out/".
                string baseFull = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The candidate is resolved too, so "/out/../etc/x" becomes "/etc/x" and fails the
                // prefix test.
                string full = Path.GetFullPath(path);
                // The comparison is ordinal and case-sensitive; the second test lets a path equal
                // to the base folder itself pass, which is how the root directory entry is
                // allowed.
                return full.StartsWith(baseFull, StringComparison.Ordinal)
                    || string.Equals(full + Path.DirectorySeparatorChar, baseFull, StringComparison.Ordinal);
            }
            catch
            {
                // Paths that cannot be resolved are treated as outside the folder, so the caller
                // skips the entry.
                return false;
            }
        }

        private static int ReadScInfoCount(PackageInfo pInfo, ref CrakedInfo ci)
        {
            int j = 0;
            try
            {
                ZipEntry ze;
                FileStream zfsi = File.OpenRead(pInfo.PackagePath);
                ZipInputStream zis = new ZipInputStream(zfsi);
                // Files shorter than eight bytes are not read and give 0.
                if (zfsi.Length >= 8)
                {
                    //读取文件尾部的标记

                    byte[] str4 = new byte[4];
                    // The last four bytes are compared with a fixed ASCII marker. When they match,
                    // the four bytes before the marker are read as an Int32 in machine byte order
                    // and passed, with a fixed byte string, to the stream's UpdateParamters.
                    zfsi.Seek(-4, SeekOrigin.End);
                    zfsi.Read(str4, 0, str4.Length);

                    if (Encoding.ASCII.GetString(str4) == "ATHX")
                    {
                        byte[] str5 = new byte[5];
                        // Five bytes are read from eight bytes before the end, but
                        // BitConverter.ToInt32 uses only the first four.
                        zfsi.Seek(-8, SeekOrigin.End);
                        zfsi.Read(str5, 0, str5.Length);
                        int cbctlen = BitConverter.ToInt32(str5, 0);
                        zis.UpdateParamters((long)cbctlen, Encoding.UTF8.GetBytes("yANYMAhiYWh1YUNiVQ=="));
                    }


                    // The stream is rewound after reading the trailer, so entries are read from
                    // the beginning.
                    zfsi.Seek(0, SeekOrigin.Begin);

                    try
                    {
                        while ((ze = zis.GetNextEntry()) != null)
                        {
                            try
                            {
                                //把目录中的/转换为当前操作系统的目录符号
                                string filePath = ze.Name;
                                // Separators are converted and any trailing one trimmed, so
                                // Path.GetFileName gives the last component of both file and
                                // directory entries.
                                string lastFolderName = filePath.Replace("/", Path.DirectorySeparatorChar.ToString()).TrimEnd(Path.DirectorySeparatorChar);

                                lastFolderName = Path.GetFileName(lastFolderName);


                                // Entries, not distinct names, are counted, so two entries both
                                // ending in SC_Info also reach 2.
                                if (string.Compare(lastFolderName, "SC_Info", true) == 0 || string.Compare(lastFolderName, "SC_Info.sinf", true) == 0)
                                {
                                    j += 1;
                                }

                                // Two markers are all the caller needs, so reading stops there.
                                if (j >= 2)
                                {
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                zis.Close();
            }
            catch (Exception ex)
            {
            }
            // Any failure leaves the count as far as it got, and 0 if the file could not be
            // opened.
            return j;
        }


        /// <summary>
        /// 等待N秒
        /// </summary>
        /// <param name="timer"></param>
        public static void WaitSeconds(double timer)
        {
            // UTC is used so that local clock changes do not stretch or cut short the wait.
            DateTime t = DateTime.UtcNow;
            do
            {
                // The calling thread is blocked, in 50 ms steps, until strictly more than the
                // requested time has passed. Zero or negative input still sleeps once; 0.1 sleeps
                // three times, since 100 ms is not more than 0.1 s.
                Thread.Sleep(50);
            } while (!((DateTime.UtcNow - t).TotalSeconds > timer));
        }
        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="key"></param>
        /// <param name="url"></param>
        /// <param name="strSeparator">分割符号</param>
        /// <returns></returns>
        public static string GetParamValueFromQuery(string key, string url, string strSeparator)
        {
            // The value stops at the first separator and is not URL-decoded.
            return GetParamValueFromQuery(key, url, strSeparator, false, false);
        }
        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="key"></param>
        /// <param name="url"></param>
        /// <param name="strSeparator">分割符号</param>
        /// <param name="isDecode">URL解码</param>
        /// <returns></returns>
        public static string GetParamValueFromQuery(string key, string url, string strSeparator, bool isDecode)
        {
            return GetParamValueFromQuery(key, url, strSeparator, isDecode, false);
        }
        public static string GetParamValueFromQuery(string key, string url, string strSeparator, bool isDecode, bool isToEnd)
        {
            string result = string.Empty;
            // An empty key returns an empty string.
            if (key.Length > 0)
            {
                // This is a plain substring search and takes the first match, so for key "id" the
                // text "uid=7&id=5" gives "7".
                int seckeyIndex = url.IndexOf(key + "=");
                int secIndex = -1;
                if (seckeyIndex > -1)
                {
                    secIndex = url.IndexOf(strSeparator, seckeyIndex);
                    // Without a separator after the key, or with isToEnd, the value runs to the
                    // end of the text.
                    if (secIndex == -1 || isToEnd)
                    {
                        secIndex = url.Length;
                    }
                    // An empty separator is found at seckeyIndex itself, which fails the > test
                    // and gives an empty result.
                    if (secIndex > -1 && secIndex > seckeyIndex)
                    {
                        // For key "id", "a?id=5&x=1" and "&": seckeyIndex = 2, secIndex = 6, so
                        // the substring starts at 2 + 2 + 1 = 5 with length 6 - 2 - 2 - 1 = 1,
                        // giving "5".
                        result = url.Substring(seckeyIndex + key.Length + 1, secIndex - seckeyIndex - key.Length - 1);
                        if (isDecode)
                        {
                            // When requested, the extracted value is passed through Http's
                            // UrlDecode before it is returned.
                            result = Http.GetInstance().UrlDecode(result);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 保存授权IPA
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static bool SaveAuthorizeIPA(string strFile)
        {
            bool result = false;
            try
            {
                // The file must already exist; any failure gives false and nothing is appended.
                using (FileStream fs = new FileStream(strFile, FileMode.Open))
                {
                    //写入授权IPA文件参数
                    fs.Seek(0, SeekOrigin.End);
                    // The two CJK characters take three bytes each in UTF-8, so six bytes are
                    // appended. CheckIsAuthorizeIPA reads back exactly six, so calling this twice
                    // still passes that check.
                    byte[] bAuthorizeIPA = Encoding.UTF8.GetBytes("授权");
                    fs.Write(bAuthorizeIPA, 0, bAuthorizeIPA.Length);
                }
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// 搜索XML文档中key对应的string值
        /// </summary>
        /// <param name="strPlist"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static string SearchXmlByKeyAsString(string strPlist, string strKey)
        {
            // An empty typeValue means the closing </string> is accepted with no text required
            // after it.
            return SearchXmlByKeyAsString(strPlist, strKey, string.Empty);
        }
        /// <summary>
        /// 搜索XML文档中key对应的string值
        /// </summary>
        /// <param name="strPlist"></param>
        /// <param name="strKey"></param>
        /// <param name="typeValue"></param>
        /// <returns></returns>
        public static string SearchXmlByKeyAsString(string strPlist, string strKey, string typeValue)
        {
            string result = string.Empty;
            try
            {
                string startPos1 = string.Format("<key>{0}</key>", strKey);
                string startPos2 = "<string>";
                // typeValue is text that must follow </string> at once, which lets callers narrow
                // where the value may end.
                string endPos = @"</string>" + typeValue;
                int pos = 0;
                int startPointPos = 0;
                pos = strPlist.IndexOf(startPos1);
                // pos > 0, not >= 0, so a key tag at the very start of the text is treated as not
                // found.
                if (pos > 0)
                {
                    // The first <string> after the key is taken even if it belongs to a later key;
                    // e.g. "<key>Name</key><string>Demo</string>" gives "Demo".
                    startPointPos = strPlist.IndexOf(startPos2, pos + startPos1.Length);
                    if (startPointPos > pos)
                    {
                        startPointPos += startPos2.Length;
                        pos = strPlist.IndexOf(endPos, startPointPos);
                        if (pos > startPointPos)
                        {
                            result = strPlist.Substring(startPointPos, pos - startPointPos);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// 搜索XML文档中key对应的数组
        /// </summary>
        /// <param name="strPlist"></param>
        /// <param name="strKey"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public static List<string> SearchXmlByKeyAsArray(string strPlist, string strKey, string itemType)
        {
            List<string> result = new List<string>();
            try
            {
                // itemType names the element collected from the array, e.g. "string".
                string startPos2 = string.Format("<{0}>", itemType);
                string endPos2 = string.Format("</{0}>", itemType);

                // The text between the key's <array> and </array>, whatever whitespace stands between the items.
                int keyPos = strPlist.IndexOf(string.Format("<key>{0}</key>", strKey));
                // Here a key at index 0 is found; the first <array> after the key and the first
                // </array> after that limit the search, so a nested array cuts the range at its
                // own end.
                int arrayStart = keyPos < 0 ? -1 : strPlist.IndexOf("<array>", keyPos);
                int arrayEnd = arrayStart < 0 ? -1 : strPlist.IndexOf("</array>", arrayStart);
                // A missing key, array or closing tag leaves empty text, and the result is an
                // empty list.
                string arrayText = arrayEnd < 0 ? string.Empty : strPlist.Substring(arrayStart, arrayEnd - arrayStart);
                int pos = 0;
                int startPointPos = 0;
                int endPointPos = 0;
                do
                {
                    // Each pass finds the next opening tag and takes the text up to its closing
                    // tag. For "<array><string>a</string><string>b</string></array>" the list is
                    // ["a","b"].
                    pos = arrayText.IndexOf(startPos2, pos);
                    if (pos >= 0)
                    {
                        pos += startPos2.Length;
                        endPointPos = arrayText.IndexOf(endPos2, pos);
                        if (endPointPos >= 0)
                        {
                            result.Add(arrayText.Substring(pos, endPointPos - pos));
                            // The search continues from the closing tag just found, so no item is
                            // read twice.
                            pos = endPointPos;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                } while (pos >= 0 && endPointPos >= 0);
            }
            catch (Exception ex)
            {
            }
            return result;
        }

        /// <summary>
        /// 搜索XML文档中key对应的布尔值
        /// </summary>
        /// <param name="strPlist"></param>
        /// <param name="strKey"></param>
        /// <returns></returns>
        public static bool SearchXmlByKeyAsBoolean(string strPlist, string strKey)
        {
            bool result = false;
            try
            {
                string startPos1 = string.Format("<key>{0}</key>", strKey);
                string startPos2 = "<";
                string endBoolTag = @"/>";
                int pos = 0;
                int startPointPos = 0;
                pos = strPlist.IndexOf(startPos1);
                // As with the string search, a key tag at index 0 is treated as not found.
                if (pos > 0)
                {
                    startPointPos = strPlist.IndexOf(startPos2, pos + startPos1.Length);
                    if (startPointPos > pos)
                    {
                        startPointPos += startPos2.Length;
                        // The text between the next '<' and the next "/>" is parsed, so "<true/>"
                        // gives "true". If the next element is not self-closing, the text is
                        // longer and fails to parse.
                        pos = strPlist.IndexOf(endBoolTag, startPointPos);
                        if (pos > startPointPos)
                        {
                            string strMayBeBool = strPlist.Substring(startPointPos, pos - startPointPos);
                            // A failed parse leaves result false, so a missing key, a non-boolean
                            // value and "<false/>" all return false.
                            bool.TryParse(strMayBeBool, out result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }
        /// <summary>
        /// 检查IPA应用程序是否已经授权同步
        /// </summary>
        /// <param name="strFile"></param>
        /// <returns></returns>
        public static bool CheckIsAuthorizeIPA(string strFile)
        {
            bool result = false;
            try
            {
                // Read-only access; a file shorter than six bytes makes the Seek throw, which
                // gives false.
                using (FileStream fs = new FileStream(strFile, FileMode.Open, FileAccess.Read))
                {
                    fs.Seek(-6, SeekOrigin.End);
                    byte[] bAuthorizeIPA = new byte[6];
                    fs.Read(bAuthorizeIPA, 0, bAuthorizeIPA.Length);
                    // The last six bytes must decode to the same two characters that
                    // SaveAuthorizeIPA appends.
                    if (Encoding.UTF8.GetString(bAuthorizeIPA) == "授权")
                    {
                        result = true;
                    }
                }
            }
            catch
            { }
            return result;
        }


        /// <summary>
        /// 旋转图片
        /// </summary>
        /// <param name="image"></param>
        /// <param name="deg"></param>
        /// <returns></returns>
        public static NSImage rotateImage(NSImage image, float deg)
        {
            NSImage localImage = null;
            try
            {
                NSImage existingImage = image;//原图像

                SizeF size = existingImage.Size;
                float imageWidth = size.Width;
                float imageHeight = size.Height;
                RectangleF finalRect = RectangleF.Empty;

                // At up to 90° or in (180°, 270°], width and height swap and the rectangle is
                // offset to stay centered; e.g. 200x100 gives (50, -50, 100, 200). Other angles up
                // to 360° keep the original rectangle.
                if (deg <= 90)
                {
                    finalRect = new RectangleF(.5f * (imageWidth - imageHeight), .5f * (imageHeight - imageWidth), imageHeight, imageWidth);
                }
                else if (deg <= 180)
                {
                    finalRect = new RectangleF(0, 0, imageWidth, imageHeight);
                }
                else if (deg <= 270)
                {
                    finalRect = new RectangleF(.5f * (imageWidth - imageHeight), .5f * (imageHeight - imageWidth), imageHeight, imageWidth);
                }
                else if (deg <= 360)
                {
                    // An angle above 360° matches no branch, so finalRect stays empty and the
                    // result is 0x0.
                    finalRect = new RectangleF(0, 0, imageWidth, imageHeight);

                }

                existingImage.LockFocus();
                //高清
                if (NSGraphicsContext.CurrentContext != null)
                {
                    NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;
                    NSGraphicsContext.CurrentContext.ShouldAntialias = true;
                }

                existingImage.UnlockFocus();

                // The new image starts at the source size, and drawing happens with focus locked
                // on it.
                localImage = new NSImage(existingImage.Size);
                localImage.LockFocus();

                NSAffineTransform shift = new NSAffineTransform();

                // Translate to the center, rotate, and translate back, so the rotation turns
                // around the image's center and not its origin.
                shift.Translate(.5f * size.Width, .5f * size.Height);
                shift.RotateByDegrees(deg);
                shift.Translate(-.5f * size.Width, -.5f * size.Height);
                // Concat applies the transform to the current context, which is the new image's
                // context while its focus is locked.
                shift.Concat();

                // The whole source is drawn into finalRect with Copy, so the pixels replace what
                // is under them and are not blended.
                existingImage.DrawInRect(finalRect
                                    , new RectangleF(0, 0, size.Width, size.Height)
                                    , NSCompositingOperation.Copy
                                    , 1.0f);

                localImage.UnlockFocus();
                // The reported size is set to the rotated rectangle, so quarter turns swap width
                // and height.
                localImage.Size = new SizeF(finalRect.Width, finalRect.Height);
            }
            catch (Exception ex)
            {
                Console.WriteLine("旋转图片失败:" + ex.Message);
            }
            // Any exception prints a message and returns null.
            return localImage;
        }

        /// <summary>
        /// 图片圆角化
        /// </summary>
        /// <param name="sourceImage"></param>
        /// <param name="radius"></param>
        /// <param name="radiusColor"></param>
        /// <returns></returns>
        public static NSImage radiusImage(NSImage sourceImage, float radius, NSColor radiusColor)
        {
            NSImage localImage = null;
            // An image that cannot be drawn comes back as it is.
            if (!sourceImage.IsValid)
            {
                return sourceImage;
            }
            try
            {
                //修正不同分辨率的圆角大小问题
                float wrFixSize = sourceImage.Size.Width / 42;
                SizeF frameSize = new SizeF(sourceImage.Size.Width, sourceImage.Size.Height);
                // The context current at entry is saved here and restored at the end, so clip and
                // color changes do not stay in the caller's drawing state.
                NSGraphicsContext gc = NSGraphicsContext.CurrentContext;
                if (gc != null)
                {
                    gc.SaveGraphicsState();
                }


                // With a bitmap as first representation, the canvas uses its pixel size, which can
                // be larger than the point size; a 42x42-point image backed by 84x84 pixels gives
                // an 84x84 canvas.
                NSBitmapImageRep sourceImageRep = sourceImage.Representations()[0] as NSBitmapImageRep;

                if (sourceImageRep != null)
                {
                    frameSize = new SizeF(sourceImageRep.PixelsWide, sourceImageRep.PixelsHigh);
                }
                else
                {
                    frameSize = new SizeF(sourceImage.Size.Width, sourceImage.Size.Height);
                }
                localImage = new NSImage(frameSize);
                // The corner radius is scaled by width / 42; with an 84-pixel frame and radius 4
                // the corners are 4 * 2 = 8 wide, so corners look the same at any resolution.
                wrFixSize = frameSize.Width / 42;


                localImage.LockFocus();

                if (gc != null)
                {
                    //高清
                    gc.ImageInterpolation = NSImageInterpolation.Medium;
                    gc.ShouldAntialias = true;
                }

                RectangleF imageFrame = new RectangleF(0, 0, frameSize.Width, frameSize.Height);

                NSBezierPath clipPath = new NSBezierPath();

                clipPath.AppendPathWithRoundedRect(imageFrame, radius * wrFixSize, radius * wrFixSize);

                clipPath.WindingRule = NSWindingRule.EvenOdd;

                // Everything drawn after this point is limited to the rounded rectangle, which
                // cuts off the source's corners.
                clipPath.AddClip();



                // The full source is scaled into the pixel-sized frame, under the rounded clip.
                sourceImage.DrawInRect(new RectangleF(0, 0, frameSize.Width, frameSize.Height), new RectangleF(0, 0, sourceImage.Size.Width, sourceImage.Size.Height), NSCompositingOperation.SourceOver, 1.0f);



                radiusColor.Set();

                // The border is drawn in radiusColor along the same path; the stroke is centered
                // on the path, so the clip hides its outer half.
                clipPath.Stroke();



                localImage.UnlockFocus();

                clipPath.Dispose();
                if (gc != null)
                {
                    gc.RestoreGraphicsState();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("转换图片圆角失败:" + ex.Message);
                // On failure the original image is returned, not null.
                localImage = sourceImage;
            }
            return localImage;
        }
        public static void ClearDirectory(string dirname)
        {
            try
            {

                // Subfolders are cleared first, depth first, so each folder is empty before
                // Directory.Delete is called on it.
                string[] strDir = Directory.GetDirectories(dirname);
                if (strDir.Length > 0)
                {
                    for (int i = 0; i < strDir.Length; i++)
                    {
                        ClearDirectory(strDir[i]);
                    }
                }
                string[] strFile = Directory.GetFiles(dirname);
                if (strFile.Length > 0)
                {
                    for (int i = 0; i < strFile.Length; i++)
                    {
                        File.Delete(strFile[i]);
                    }
                }
                // If a file in a subfolder cannot be deleted, that subfolder's error is caught in
                // its own call. Deleting this folder then fails as not empty, and the message is
                // printed here.
                Directory.Delete(dirname);
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }

        }

        public static bool IsDate(string StrSource)
        {
            bool ReturnFlag = false;
            try
            {
                DateTime dt1;
                // Parsing follows the current culture's date formats; null or empty text gives
                // false.
                if (DateTime.TryParse(StrSource, out dt1))
                {
                    ReturnFlag = true;
                }
            }
            catch (Exception)
            {


            }
            return ReturnFlag;
        }

        /// <summary>
        /// 获取前一级目录名称
        /// </summary>
        /// <param name="strPath"></param>
        /// <returns></returns>
        public static string GetDirectoryName(string strPath)
        {
            // Only forward slashes are trimmed from the end before the last separator is found.
            strPath = strPath.TrimEnd(new char[] { '/' });
            // A forward slash is looked for first; a backslash is used only when no '/' exists. So
            // "Payload/App.app/" gives "Payload", and "a/b\c" gives "a".
            int eBackSlash = strPath.LastIndexOf("/");
            if (eBackSlash < 0)
            {
                eBackSlash = strPath.LastIndexOf(@"\");
            }

            if (eBackSlash >= 0)
            {
                return strPath.Substring(0, eBackSlash);
            }

            // A name with no separator has no parent, so an empty string is returned.
            return string.Empty;
        }
    }

}
