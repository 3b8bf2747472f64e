using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Claunia.PropertyList;
using quameVik.Device;
using Xunit;

// D1-D4 and D13: the phone through iPhoneDevice, iPhoneFile and MobileDeviceManager, on a phone
// folder of the MobileDevice stand-in (TestPhone).
public class MobileDeviceTests
{
    [Fact]
    public void D1_ManagerListsThePhoneOnConnectAndDropsItOnDisconnect()
    {
        // Called before the manager is created, as the other tests that build one from scratch
        // also do.
        TestHome.Ensure();
        using (TestPhone phone = new TestPhone())
        using (MobileDeviceManager manager = new MobileDeviceManager())
        {
            var events = new List<ConnectionChangedEventArgs>();
            var changed = new AutoResetEvent(false);
            manager.ConnectionChanged += (sender, e) => { lock (events) events.Add(e); changed.Set(); };
            // The handler StartListen would subscribe (it does not get that far here, see below).
            var handler = (AMDeviceNotificationCallback)Delegate.CreateDelegate(typeof(AMDeviceNotificationCallback), manager, "MobileDeviceManagerNotification");

            // Hands the manager's own callback straight to the phone, so the connect path runs
            // without StartListen.
            IntPtr deviceRef = phone.Subscribe(handler);
            // The event comes from another thread, so the test waits on it. ConnectError,
            // IsConnected and the afc handle are read right after, so the device has finished
            // connecting before the event is raised.
            Assert.True(changed.WaitOne(20000));
            iPhoneDevice device = Assert.Single(manager.ConnectedDevices);
            Assert.Equal(DeviceAction.kConnected, events[0].Action);
            Assert.Same(device, events[0].Device);
            Assert.Equal(kAMDError.kAMDSuccess, device.ConnectError);
            Assert.True(device.IsConnected);
            Assert.NotEqual(IntPtr.Zero, device.MobileAfcHandle);
            // The ref the phone gave out maps back to the same device object, not to a copy.
            Assert.Same(device, manager.DeviceWithDeviceRef(deviceRef));

            phone.Unsubscribe();
            Assert.True(changed.WaitOne(5000));
            Assert.Equal(DeviceAction.kDisConnected, events[1].Action);
            Assert.Same(device, events[1].Device);
            Assert.Empty(manager.ConnectedDevices);
            // Unsubscribing sends the disconnect notification before the unsubscribed one, and the
            // manager reacts only to the first.
            Assert.Equal(new[] { ConnectNotificationMessage.Connected, ConnectNotificationMessage.Disconnected, ConnectNotificationMessage.Unsubscribed },
                phone.Notifications.Select(n => n.msg).ToArray());
        }
    }

    [Fact]
    public void D1_ConnectPairsOnceAndAPasswordLockedPhoneFailsWithItsError()
    {
        using (TestPhone phone = new TestPhone())
        {
            iPhoneDevice device = phone.Connect();
            Assert.Equal(kAMDError.kAMDSuccess, device.ConnectError);
            Assert.True(device.IsConnected);
            // Pairing wrote this host's id into the phone's values.
            var values = (NSDictionary)PropertyListParser.Parse(phone.ValuesPlist);
            Assert.True(values.ContainsKey("HostID"));
        }
        // Same values as the default phone, except that the lock flag makes pairing fail.
        var locked = TestPhone.DefaultValues();
        locked["PasswordProtected"] = true;
        using (TestPhone phone = new TestPhone(locked))
        {
            iPhoneDevice device = phone.Connect();
            Assert.Equal(kAMDError.kAMDPasswordProtectedError, device.ConnectError);
            Assert.False(device.IsConnected);
            // A device that failed to connect throws a plain Exception (Assert.Throws matches the
            // exact type) instead of listing nothing.
            Assert.Throws<Exception>(() => device.GetFiles("/"));
        }
    }

    [Fact]
    public void D1_StartListenReportsWhatStopsIt()
    {
        var messages = new List<string>();
        using (MobileDeviceManager manager = new MobileDeviceManager())
        {
            // The callback runs before StartListen returns: messages is checked after Dispose with
            // no wait.
            manager.StartListen((sender, e) => messages.Add(e.Message));
        }
        // No macOS framework folder here: StartListen reports that and subscribes nothing.
        Assert.Equal(new[] { "The MobileDevice framework is not installed." }, messages);
    }

    [Fact]
    public void D2_DeviceValuesAreReadAndWritten()
    {
        using (TestPhone phone = new TestPhone())
        {
            iPhoneDevice device = phone.Connect();
            Assert.Equal("iPhone10,3", device.ProductType);
            Assert.Equal("12.4.1", device.ProductVersion);
            // Derived from "12.4.1" by joining its digits: 1, 2, 4, 1 gives 1241.
            Assert.Equal(1241, device.VersionNumber);
            Assert.Equal("0123456789abcdef0123456789abcdef01234567", device.UniqueDeviceID);
            // Identifier is the same value as UniqueDeviceID.
            Assert.Equal("0123456789abcdef0123456789abcdef01234567", device.Identifier);
            Assert.Equal("Zoë's phone", device.DeviceName);
            Assert.Equal("F2LVX0AAJCL6", device.SerialNumber);
            // In seconds: 3600 is one hour east of UTC.
            Assert.Equal(3600, device.TimeZoneOffsetFromUTC);
            // A null domain with an unknown key gives null rather than throwing.
            Assert.Null(device.GetDeviceValue((string)null, "NoSuchKey"));

            // A value under a domain is stored in a nested dictionary named after the domain
            // (checked in the plist below).
            Assert.True(device.SetDeviceValue("com.apple.mobile.wireless_lockdown", "EnableWifiDebugging", true));
            // A null domain writes the key at the top level of the values.
            Assert.True(device.SetDeviceValue(null, "DeviceName", "Renamed"));
            // The cast makes both sides objects, so the boxed bool is compared by value.
            Assert.Equal((object)true, device.GetDeviceValue("com.apple.mobile.wireless_lockdown", "EnableWifiDebugging"));
            Assert.Equal("Renamed", device.GetDeviceValue(DeviceInfoKey.DeviceName));
            var values = (NSDictionary)PropertyListParser.Parse(phone.ValuesPlist);
            Assert.True(((NSNumber)((NSDictionary)values["com.apple.mobile.wireless_lockdown"])["EnableWifiDebugging"]).ToBool());
        }
    }

    [Fact]
    public void D3_PhoneFilesAreListedReadWrittenCopiedAndRemoved()
    {
        using (TestPhone phone = new TestPhone())
        {
            Directory.CreateDirectory(phone.MediaPath("/Books/sub/deeper"));
            File.WriteAllText(phone.MediaPath("/Books/a.txt"), "alpha");
            File.WriteAllText(phone.MediaPath("/Books/Grüße.txt"), "beta");
            File.WriteAllText(phone.MediaPath("/Books/sub/deeper/c.txt"), "gamma");
            iPhoneDevice device = phone.Connect();

            // GetFiles lists files only, so "sub" is missing. Ordinal order puts "Grüße.txt" first
            // because 'G' sorts before 'a'.
            Assert.Equal(new[] { "Grüße.txt", "a.txt" }, device.GetFiles("/Books").OrderBy(n => n, StringComparer.Ordinal));
            // With true, folders are listed too, and a trailing slash on the path is accepted.
            Assert.Equal(new[] { "Grüße.txt", "a.txt", "sub" }, device.GetFilesByAFC("/Books/", true).OrderBy(n => n, StringComparer.Ordinal));
            Assert.True(device.IsDirectory("/Books/sub"));
            Assert.False(device.IsDirectory("/Books/a.txt"));
            Assert.True(device.ExistsByAFC("/Books/Grüße.txt"));
            Assert.False(device.Exists("/Books/missing.txt"));
            // A missing folder lists as empty instead of throwing.
            Assert.Empty(device.GetFiles("/Missing"));

            // Streams: write, then read back with seek and tell.
            using (iPhoneFile file = iPhoneFile.OpenWrite(device, "/Books/new.bin"))
                file.Write(new byte[] { 9, 1, 2, 3, 4, 5 }, 1, 5);
            // Offset 1 and count 5 skip the leading 9.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(phone.MediaPath("/Books/new.bin")));
            using (iPhoneFile file = iPhoneFile.OpenByAFC(device, "/Books/new.bin", FileAccess.Read))
            {
                Assert.Equal(3, file.Seek(3, SeekOrigin.Begin));
                byte[] buffer = new byte[8];
                // Seven bytes are asked for but only two remain (5 - 3), and they land from index
                // 1, so buffer[0] stays 0.
                Assert.Equal(2, file.Read(buffer, 1, 7));
                Assert.Equal(new byte[] { 0, 4, 5 }, buffer.Take(3));
                // 3 + 2 bytes read.
                Assert.Equal(5, file.Position);
            }
            using (iPhoneFile file = iPhoneFile.Open(device, device.MobileAfcHandle, "/Books/new.bin", FileAccess.ReadWrite))
                file.SetLength(2);
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(phone.MediaPath("/Books/new.bin")));
            // Opening a missing file for reading throws, unlike Exists and GetFiles.
            Assert.Throws<IOException>(() => iPhoneFile.OpenByAFC(device, "/Books/missing.bin", FileAccess.Read));
            // OpenRead's stream (opened read-write) can be wrapped in a reader.
            using (StreamReader reader = new StreamReader(iPhoneFile.OpenRead(device, device.MobileAfcHandle, "/Books/Grüße.txt")))
                Assert.Equal("beta", reader.ReadToEnd());

            // Copies both ways.
            string work = TestHome.NewTempFolder();
            // 200000 bytes of varied content, so a dropped or repeated block changes the
            // comparison.
            byte[] bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(work, "up.bin"), bytes);
            Assert.True(device.CopyToPhoneByAFC(Path.Combine(work, "up.bin"), "/Books/up.bin"));
            Assert.Equal(bytes, File.ReadAllBytes(phone.MediaPath("/Books/up.bin")));
            Assert.True(device.DownFromPhoneByAFC("/Books/up.bin", Path.Combine(work, "down.bin")));
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(work, "down.bin")));
            // A failed download reports false instead of throwing.
            Assert.False(device.DownFromPhone("/Books/missing.bin", Path.Combine(work, "missing.bin")));
            Directory.Delete(work, true);

            // Folders, removal, rename.
            Assert.True(device.CreateDirectoryByAFC("/Made"));
            // Missing parents are not created here.
            Assert.False(device.CreateDirectoryByAFC("/No/Parent"));
            // Creates every missing folder on the path.
            device.CheckFolderByAFC("/No/Parent");
            Assert.True(Directory.Exists(phone.MediaPath("/No/Parent")));
            Assert.True(device.RenameByAFC("/Books/a.txt", "/Made/a2.txt"));
            Assert.Equal("alpha", File.ReadAllText(phone.MediaPath("/Made/a2.txt")));
            Assert.True(device.DeleteFileByAFC("/Made/a2.txt"));
            Assert.False(File.Exists(phone.MediaPath("/Made/a2.txt")));
            // A folder is not removed by the file delete.
            Assert.False(device.DeleteFileByAFC("/Books/sub"));
            // The folder goes with its subfolder and the file inside it.
            Assert.True(device.DeleteDirectoryByAFC("/Books/sub"));
            Assert.False(Directory.Exists(phone.MediaPath("/Books/sub")));
            // A path may not climb out of the media folder to the phone's values file.
            Assert.False(device.Exists("/../values.plist"));
        }
    }

    [Fact]
    public void D3_JailbrokenPhoneSeesTheRootFileSystemWithMediaInIt()
    {
        var values = TestPhone.DefaultValues();
        values["Jailbroken"] = true;
        using (TestPhone phone = new TestPhone(values))
        {
            // Written under the phone's root, outside the media folder.
            Directory.CreateDirectory(Path.Combine(phone.Root, "Applications/Cydia.app"));
            File.WriteAllText(phone.MediaPath("/song.txt"), "la");
            iPhoneDevice device = phone.Connect();

            Assert.True(device.Jailbreaked);
            Assert.Equal(new[] { "Cydia.app" }, device.GetFiles("/Applications", true));
            // A media-relative path still lands in the media folder on a jailbroken phone.
            Assert.True(device.RenameByAFC("/song.txt", "/tune.txt"));
            Assert.Equal("la", File.ReadAllText(phone.MediaPath("/tune.txt")));
        }
    }

    [Fact]
    public void D4_UnzipFileToPhoneLandsEntriesWithTheirUtf8Names()
    {
        using (TestPhone phone = new TestPhone())
        {
            iPhoneDevice device = phone.Connect();
            string zip = Path.Combine(TestHome.NewTempFolder(), "photos.zip");
            // 150000 bytes counting up by one modulo 251, so the data never holds "PK" followed by
            // a header signature for the loop below to match.
            byte[] big = Enumerable.Range(0, 150000).Select(i => (byte)(i % 251)).ToArray();
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // A trailing slash makes this a folder entry with no data.
                archive.CreateEntry("Fotos/Übersicht/");
                using (Stream s = archive.CreateEntry("Fotos/Grüße aus Köln.txt", CompressionLevel.NoCompression).Open())
                    s.Write(Encoding.UTF8.GetBytes("Hallo"), 0, 5);
                using (Stream s = archive.CreateEntry("写真/大きい.bin", CompressionLevel.NoCompression).Open())
                    s.Write(big, 0, big.Length);
            }
            // UTF-8 names without the zip's UTF-8 flag (bit 11 of the local and central headers'
            // flags), as many archivers write them.
            byte[] data = File.ReadAllBytes(zip);
            // Finds local ("PK\3\4") and central ("PK\1\2") headers. Their flags start at offset 6
            // and 8, so bit 11 is bit 3 of the byte at 7 or 9, and 0xF7 clears it. Stopping at i +
            // 10 keeps i + 9 in range.
            for (int i = 0; i + 10 < data.Length; i++)
                if (data[i] == 'P' && data[i + 1] == 'K' && (data[i + 2] == 3 && data[i + 3] == 4 || data[i + 2] == 1 && data[i + 3] == 2))
                    data[i + (data[i + 2] == 3 ? 7 : 9)] &= 0xF7;
            File.WriteAllBytes(zip, data);
            var progress = new List<long>();

            // The archive unzips fully with a result of 1.
            Assert.Equal(1, device.UnzipFileToPhoneByAFC(zip, "/Unzipped", e => progress.Add(e.TransSize)));
            Assert.Equal("Hallo", File.ReadAllText(phone.MediaPath("/Unzipped/Fotos/Grüße aus Köln.txt")));
            Assert.Equal(big, File.ReadAllBytes(phone.MediaPath("/Unzipped/写真/大きい.bin")));
            Assert.True(Directory.Exists(phone.MediaPath("/Unzipped/Fotos/Übersicht")));
            // Progress counts bytes of the archive, so the last report is its whole size.
            Assert.Equal(new FileInfo(zip).Length, progress.Last());
            Directory.Delete(Path.GetDirectoryName(zip), true);
        }
    }

    [Fact]
    public void D13_PhoneTimeStatsAFreshTmpFolderAndRemovesIt()
    {
        using (TestPhone phone = new TestPhone())
        {
            // A file named tmp is in the way of the folder PhoneTime needs.
            File.WriteAllText(phone.MediaPath("/tmp"), "a file in the way");
            iPhoneDevice device = phone.Connect();
            // iPhoneFileInfo's attribute keys are hidden strings, so the folder's st_mtime is never
            // read and the time stays at its zero, 1970-01-01 (README).
            Assert.Equal(new DateTime(1970, 1, 1), device.PhoneTime);
            // The file in the way is gone, and so is the folder made in its place.
            Assert.False(File.Exists(phone.MediaPath("/tmp")) || Directory.Exists(phone.MediaPath("/tmp")));
        }
    }
}
