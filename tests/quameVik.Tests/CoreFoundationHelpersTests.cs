using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;
using quameVik.CoreFoundation;
using Xunit;

public class CoreFoundationHelpersTests
{
    [Fact]
    public void C1_NumberAndFormatHelpers()
    {
        // 10 ranks above 9, so parts compare as numbers, not as text.
        Assert.True(Common.CompareVer("1.10.0", "1.9.9") > 0);
        Assert.True(Common.CompareVer("v2.0", "2.0.1") < 0);
        Assert.Equal(-12.5, Common.GetDigit("ab-12.5kg"));
        // Digits are joined and the point is dropped: "12.5" gives 125.
        Assert.Equal(125, Common.GetInteger("12.5"));
        // The result keeps the first 4 and last 3 characters around "...", 10 characters in all.
        Assert.Equal("abcd...xyz", Common.GetShortString("abcdefghijklmnopqrstuvwxyz", 10));
        Assert.Equal("1:01:05", Utility.FormatDuration(3665));
        // 1,500,000 bytes give 1.5M, so a megabyte here is 1,000,000 bytes.
        Assert.Equal("1.5M", Utility.FormatFileSize(1500000));
        // Spaces, &nbsp;, CR, LF and tab are all removed.
        Assert.Equal("ab", StringExtension.removeCharacter(" a&nbsp;\r\nb\t"));
    }

    [Fact]
    public void C2_Md5DesAndHex()
    {
        // This is MD5("abc") as lowercase hex.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.ToHexString(Common.GetMd5Array("abc")));
        Assert.Equal(new byte[] { 0x0f, 0xa0, 0xff }, Common.FromHexString("0fa0ff"));

        byte[] data = Encoding.UTF8.GetBytes("同步 data");
        byte[] sealedData = Common.EncryptDES(data);
        Assert.NotEqual(data, sealedData);
        Assert.Equal(data, Common.DecryptDES(sealedData));
        string text = Common.EncryptDES("hello", "k3y", "12345678");
        Assert.Equal("hello", Common.DecryptDES(text, "k3y", "12345678"));

        // An encoded SKU: the marker, then DES (key and IV "19850129") as hex.
        byte[] key = Encoding.UTF8.GetBytes("19850129");
        // The same bytes serve as key and IV. The 15-byte SKU is padded to one 16-byte block.
        byte[] sku = new DESCryptoServiceProvider().CreateEncryptor(key, key).TransformFinalBlock(Encoding.UTF8.GetBytes("com.example.app"), 0, 15);
        string encoded = "315320f7" + Common.ToHexString(sku);
        Assert.True(Utility.CheckNeedDecodeSku(encoded));
        Assert.Equal("com.example.app", Utility.DecodeSku(encoded));
    }

    [Fact]
    public void C9_FoldersSettingsSerializeAndLog()
    {
        string home = TestHome.Ensure();
        // GetFullPath makes the comparison independent of how the path is spelled.
        Assert.Equal(home + "/Documents/91help", Path.GetFullPath(Folder.DocumentFolder));
        Assert.True(Directory.Exists(Folder.CachePackagesFolder));

        string file = Path.Combine(TestHome.NewTempFolder(), "state.dat");
        // The non-ASCII key checks that keys survive the round trip.
        var value = new Dictionary<string, int> { { "runTimes", 3 }, { "状态", 255 } };
        Assert.True(Common.Serialize(file, value));
        Assert.Equal(value, Common.Deserialize<Dictionary<string, int>>(file));

        string marker = "log line " + Guid.NewGuid();
        Common.Log(marker, "C9");
        string log = Path.Combine(Folder.DocumentFolder, "Logs", "Logs" + DateTime.Now.ToString("-yyyy-MM-dd") + ".log");
        Assert.Contains(marker, File.ReadAllText(log));

        // Exceptions go to <AppFolder>/log/log_yyyy_MM_dd.txt, written on a worker thread.
        Utility.LogException(marker, "C9");
        string exceptionLog = Path.Combine(Folder.AppFolder, "log", "log_" + DateTime.Now.ToString("yyyy_MM_dd") + ".txt");
        // The log is read with write sharing: a plain read would make the writer's open fail, and it drops the line.
        Func<bool> logged = () =>
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(exceptionLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    return reader.ReadToEnd().Contains(marker);
            }
            catch (IOException) { return false; }
        };
        // The worker thread is given up to 10 seconds to write the line.
        Assert.True(SpinWait.SpinUntil(logged, 10000));
    }

    [Fact]
    public void C11_ImageGpsAndDrawing()
    {
        string jpeg = Path.Combine(TestHome.NewTempFolder(), "photo.jpg");
        File.WriteAllBytes(jpeg, JpegWithGps(40, 20, 30, 15, 36, 120, 9, 0));

        using (Image image = Common.ImageFromFile(jpeg))
        {
            Assert.Equal(new Size(40, 20), image.Size);
            double[] gps = Common.GetImageGPS(image);
            // 30°15'36" is 30 + 15/60 + 36/3600 = 30.26. 120°9'0" is 120.15.
            Assert.Equal(30.26, gps[0], 6);
            Assert.Equal(120.15, gps[1], 6);
        }
        Assert.Null(Common.ImageFromFile(jpeg + ".missing"));

        NSImage icon = new NSImage(jpeg);
        // A quarter turn swaps width and height, 40×20 becoming 20×40. A half turn keeps the size.
        Assert.Equal(new SizeF(20, 40), Utility.rotateImage(icon, 90).Size);
        Assert.Equal(new SizeF(40, 20), Utility.rotateImage(icon, 180).Size);
        Assert.Equal(new SizeF(40, 20), Utility.radiusImage(icon, 6, NSColor.FromCalibratedRgba(1, 0, 0, 1)).Size);

        // A white square with its top right quarter red: turned a quarter (counterclockwise), a half, and kept.
        string png = Path.Combine(Path.GetDirectoryName(jpeg), "mark.png");
        using (Bitmap bmp = new Bitmap(40, 40))
        {
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Red, 20, 0, 20, 20);
            }
            bmp.Save(png, ImageFormat.Png);
        }
        NSImage mark = new NSImage(png);
        // This reads NSImage's private bitmap field by reflection and fails if that field is
        // renamed.
        Func<NSImage, int, int, int> pixel = (image, x, y) => ((Bitmap)typeof(NSImage).GetField("bitmap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(image)).GetPixel(x, y).ToArgb();
        // The red quarter covers x 20–39 and y 0–19. A counterclockwise quarter turn moves it top
        // left, and a half turn moves it bottom left.
        Assert.Equal(Color.Red.ToArgb(), pixel(Utility.rotateImage(mark, 90), 10, 10));
        Assert.Equal(Color.Red.ToArgb(), pixel(Utility.rotateImage(mark, 180), 10, 30));
        NSImage framed = Utility.radiusImage(mark, 6, NSColor.FromCalibratedRgba(0, 0, 1, 1));
        Assert.Equal(Color.Red.ToArgb(), pixel(framed, 30, 10));
        Assert.Equal(Color.White.ToArgb(), pixel(framed, 30, 30));
    }

    [Fact]
    public void C12_NetworkStatusAndReachability()
    {
        Assert.True(Common.NetworkIsAvailable());
        // The MAC is written as 12 uppercase hex digits with no separators.
        Assert.Matches("^[0-9A-F]{12}$", Common.GetMacAddress());

        // The first reachability callback arrives on a worker thread.
        SCNetworkReachability local = new SCNetworkReachability("127.0.0.1");
        Assert.True(SpinWait.SpinUntil(() => local.IsNetworkConnected, 5000));
    }

    [Fact]
    public void C13_TextFileEncoding()
    {
        string dir = TestHome.NewTempFolder();
        Func<string, byte[], string> write = (name, bytes) => { string f = Path.Combine(dir, name); File.WriteAllBytes(f, bytes); return f; };
        byte[] chinese = Encoding.UTF8.GetBytes("歌曲 song");

        Assert.Equal(Encoding.UTF8, Utility.CheckFileEncoding(write("bom8.txt", new byte[] { 0xEF, 0xBB, 0xBF }.Concat(chinese).ToArray())));
        Assert.Equal(Encoding.Unicode, Utility.CheckFileEncoding(write("utf16.txt", Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("歌曲")).ToArray())));
        Assert.Equal(Encoding.BigEndianUnicode, Utility.CheckFileEncoding(write("utf16be.txt", Encoding.BigEndianUnicode.GetPreamble().Concat(Encoding.BigEndianUnicode.GetBytes("歌曲")).ToArray())));
        // Without a BOM, valid UTF-8 is still reported as UTF8.
        Assert.Equal(Encoding.UTF8, Utility.CheckFileEncoding(write("plain8.txt", chinese)));

        // 歌曲 in GBK: no valid UTF-8.
        using (FileStream fs = File.OpenRead(write("gbk.txt", new byte[] { 0xB8, 0xE8, 0xC7, 0xFA })))
            Assert.False(Utility.CheckIsUTF8(fs));
        using (FileStream fs = File.OpenRead(write("ascii.txt", Encoding.ASCII.GetBytes("plain text"))))
            Assert.True(Utility.CheckIsUTF8(fs));
    }

    [Fact]
    public void GetContentStringFromUrl_ReadsPageFromLocalServer()
    {
        int port;
        // Port 0 makes the system pick a free port, which is then released for the HttpListener.
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        using (HttpListener server = new HttpListener())
        {
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                // The server answers exactly one request. The later /gone call runs after it is
                // disposed, so it yields an empty string and an error.
                HttpListenerContext ctx = server.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("版本 " + ctx.Request.Url.AbsolutePath);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            });
            Assert.Equal("版本 /settings", Common.GetContentStringFromUrl("http://127.0.0.1:" + port + "/settings", NSStringEncoding.UTF8, 5));
        }

        NSError error = null;
        Assert.Equal(string.Empty, Common.GetContentStringFromUrl("http://127.0.0.1:" + port + "/gone", NSStringEncoding.UTF8, 5, ref error));
        Assert.NotNull(error);
    }

    /// <summary>A JPEG whose EXIF block holds a GPS latitude (north) and longitude (east).</summary>
    private static byte[] JpegWithGps(int width, int height, uint latD, uint latM, uint latS, uint lngD, uint lngM, uint lngS)
    {
        byte[] jpeg;
        using (Bitmap bmp = new Bitmap(width, height))
        using (MemoryStream ms = new MemoryStream())
        {
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.SteelBlue);
            bmp.Save(ms, ImageFormat.Jpeg);
            jpeg = ms.ToArray();
        }
        MemoryStream tiff = new MemoryStream();
        BinaryWriter w = new BinaryWriter(tiff);
        // Each IFD entry is 12 bytes (tag 2, type 2, count 4, value 4), little-endian as "II"
        // declares.
        Action<ushort, ushort, uint, uint> entry = (tag, type, count, value) => { w.Write(tag); w.Write(type); w.Write(count); w.Write(value); };
        w.Write(Encoding.ASCII.GetBytes("II")); w.Write((ushort)42); w.Write(8u);
        // IFD0 takes 2 + 12 + 4 = 18 bytes after the 8-byte header, so the GPS IFD starts at 26.
        // That IFD takes 2 + 4 × 12 + 4 = 54 bytes, so its data starts at 80. Latitude is 3
        // rationals of 8 bytes, so longitude starts at 104.
        w.Write((ushort)1); entry(0x8825, 4, 1, 26); w.Write(0u);              // IFD0: pointer to the GPS IFD
        w.Write((ushort)4);                                                   // GPS IFD at 26, its data at 80
        // 'N' and 'E' with count 2 fit in the 4-byte value field, so they are stored inline.
        entry(1, 2, 2, 'N'); entry(2, 5, 3, 80); entry(3, 2, 2, 'E'); entry(4, 5, 3, 104); w.Write(0u);
        // Each value is written as the rational v/1.
        foreach (uint v in new[] { latD, latM, latS, lngD, lngM, lngS }) { w.Write(v); w.Write(1u); }
        byte[] exif = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff.ToArray()).ToArray();
        // The APP1 length counts its own 2 length bytes but not the FF E1 marker.
        int len = exif.Length + 2;
        // APP1 goes right after the 2-byte start marker.
        return jpeg.Take(2).Concat(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len }).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
    }
}
