using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Claunia.PropertyList;
using quameVik.CoreFoundation;
using quameVik.Device;
using Xunit;

// D5-D11: the phone's services (installation_proxy, house_arrest, springboardservices,
// screenshotr, image mounter, notifications, AirTrafficHost) through iPhoneDevice, on a phone
// folder of the MobileDevice stand-in (TestPhone; its app list is apps/<User|System>/<id>/).
public class DeviceServicesTests
{
    [DllImport("libc", SetLastError = true)]
    private static extern int flock(int fd, int operation);

    private static Dictionary<string, object> Values(string version)
    {
        var values = TestPhone.DefaultValues();
        values["ProductVersion"] = version;
        return values;
    }

    /// <summary>An installed app in the phone's list: its bundle with Info.plist, and its container.</summary>
    private static string AddApp(TestPhone phone, string list, string id, string name, Dictionary<string, object> info = null)
    {
        string folder = Path.Combine(phone.Folder, list, id);
        WriteBundle(Path.Combine(folder, name + ".app"), id, name, info);
        Directory.CreateDirectory(Path.Combine(folder, "Container", "Documents"));
        return folder;
    }

    private static void WriteBundle(string bundle, string id, string name, Dictionary<string, object> info)
    {
        Directory.CreateDirectory(bundle);
        var plist = new NSDictionary { { "CFBundleIdentifier", id }, { "CFBundleName", name }, { "CFBundleVersion", "2.1" } };
        foreach (var entry in info ?? new Dictionary<string, object>())
            plist.Add(entry.Key, NSObject.Wrap(entry.Value));
        PropertyListParser.SaveAsXml(plist, new FileInfo(Path.Combine(bundle, "Info.plist")));
    }

    private static byte[] Png(Color color)
    {
        using (var bitmap = new Bitmap(4, 3))
        using (var stream = new MemoryStream())
        {
            using (Graphics g = Graphics.FromImage(bitmap))
                g.Clear(color);
            bitmap.Save(stream, ImageFormat.Png);
            return stream.ToArray();
        }
    }

    /// <summary>An .ipa with Payload/name.app and the given Info.plist values.</summary>
    private static string BuildIpa(string id, string name, Dictionary<string, object> info)
    {
        string work = TestHome.NewTempFolder();
        WriteBundle(Path.Combine(work, "Payload", name + ".app"), id, name, info);
        File.WriteAllText(Path.Combine(work, "Payload", name + ".app", name), "binary");
        string ipa = Path.Combine(TestHome.NewTempFolder(), name + ".ipa");
        ZipFile.CreateFromDirectory(work, ipa);
        Directory.Delete(work, true);
        return ipa;
    }

    private static byte[] Bytes(MonoMac.Foundation.NSData data)
    {
        byte[] bytes = new byte[data.Length];
        Marshal.Copy(data.Bytes, bytes, 0, bytes.Length);
        return bytes;
    }

    private static NSObject[] Recorded(TestPhone phone, string file)
    {
        string path = Path.Combine(phone.Folder, file);
        return File.Exists(path) ? ((NSArray)PropertyListParser.Parse(path)).ToArray() : new NSObject[0];
    }

    [Fact]
    public void D5_InstalledAppsAreListedWithDetailsAndIcons()
    {
        using (TestPhone phone = new TestPhone())
        {
            byte[] icon = Png(Color.Teal);
            string notes = AddApp(phone, "apps/User", "com.example.notes", "Notes", new Dictionary<string, object>
            {
                { "CFBundleDisplayName", "My Notes" }, { "UIFileSharingEnabled", true }, { "UIDeviceFamily", new object[] { 1, 2 } },
                { "MinimumOSVersion", "11.0" }, { "CFBundleIconFiles", new object[] { "AppIcon60x60" } },
            });
            File.WriteAllBytes(Path.Combine(notes, "Notes.app", "AppIcon60x60@2x.png"), icon);
            var metadata = new NSDictionary { { "itemId", 123456 }, { "apple-id", "zoe@example.com" }, { "genre", "Productivity" }, { "genreId", 6007 }, { "bundleVersion", "2.1.0" } };
            PropertyListParser.SaveAsXml(metadata, new FileInfo(Path.Combine(notes, "iTunesMetadata.plist")));
            AddApp(phone, "apps/User", "com.example.game", "Game");
            AddApp(phone, "apps/System", "com.apple.mobilesafari", "MobileSafari");
            iPhoneDevice device = phone.Connect();

            var user = device.GetInstalledApplications(ApplicationType.User);
            Assert.Equal(new[] { "com.example.game", "com.example.notes" }, user.Keys.OrderBy(k => k));
            FileSharingPackageInfo info = user["com.example.notes"];
            Assert.Equal("Notes", info.Name);
            Assert.Equal("2.1", info.Version);
            Assert.Equal("11.0", info.MinimumOSVersion);
            Assert.True(info.UIFileSharingEnabled);
            Assert.Equal(UIDeviceFamily.iPhoneAndiPad, info.UIDeviceFamily);
            Assert.Equal("/private/var/containers/Bundle/Application/com.example.notes/Notes.app", info.ApplicationPath);
            Assert.Equal(ApplicationType.System, Assert.Single(device.GetInstalledApplications(ApplicationType.System)).Value.ApplicationType);
            Assert.Equal(3, device.GetInstalledApplications(ApplicationType.Any).Count);

            // The details come from each app's iTunesMetadata; a dotted bundleVersion stops none of them.
            info = device.GetInstalledApplicationsDetail(ApplicationType.User)["com.example.notes"];
            Assert.Equal("123456", info.ItemId);
            Assert.Equal("zoe@example.com", info.AppleId);
            Assert.Equal("Productivity", info.Genre);
            Assert.Equal("6007", info.GenreId);

            Assert.Equal(icon, Bytes(device.GetIconPNGImageData("com.example.notes")));
            Assert.Null(device.GetIconPNGImageData("com.example.missing"));
        }
    }

    [Fact]
    public void D6_InstallingAnIpaAddsTheAppAndReportsCompletion()
    {
        // 9.3.5: the installation_proxy path (from 10.0 the direct path needs a hidden service name).
        using (TestPhone phone = new TestPhone(Values("9.3.5")))
        {
            iPhoneDevice device = phone.Connect();
            Assert.Empty(device.GetInstalledApplications(ApplicationType.User));
            var completed = new List<InstallApplicationCompletedEventArgs>();
            device.InstallApplicationCompleted += (sender, e) => completed.Add(e);
            var progress = new List<InstallapplicationProgress>();
            var statuses = new List<kApplicationStatus>();
            string ipa = BuildIpa("com.example.todo", "Todo", new Dictionary<string, object> { { "UIDeviceFamily", new object[] { 1 } } });
            string id = null;

            Assert.True(device.InstallApplication(ipa, ref id, (s, e) => progress.Add(e.InstallProgress), null, null, null, e => statuses.Add(e.Status)));
            Assert.Equal("com.example.todo", id);
            Assert.Equal("com.example.todo", Assert.Single(completed).Info.Identifier);
            Assert.Equal("/private/var/mobile/Containers/Data/Application/com.example.todo", completed[0].Info.ContainerPath);
            Assert.Equal(new[] { InstallapplicationProgress.OnTransfer, InstallapplicationProgress.OnInstall, InstallapplicationProgress.Completed }, progress.ToArray());
            Assert.Contains(kApplicationStatus.InstallingApplication, statuses);
            Assert.Equal(kApplicationStatus.Complete, statuses.Last());
            Assert.True(File.Exists(Path.Combine(phone.Folder, "apps/User/com.example.todo/Todo.app/Todo")));
            Assert.Contains("com.example.todo", device.GetInstalledApplications(ApplicationType.User, true).Keys);

            // An iPad-only app on an iPhone: the phone refuses it with the code HandleInstall maps.
            var failures = new List<InstallApplicationEventArgs>();
            string ipad = BuildIpa("com.example.pad", "Pad", new Dictionary<string, object> { { "UIDeviceFamily", new object[] { 2 } } });
            Assert.False(device.InstallApplication(ipad, (s, e) => { if (e.InstallProgress == InstallapplicationProgress.InstallFailed) failures.Add(e); }, null, null, null));
            Assert.Equal(InstallFailureType.DeviceTypeNotConform, Assert.Single(failures).InstallFailureType);
            Assert.DoesNotContain("com.example.pad", device.GetInstalledApplications(ApplicationType.User, true).Keys);
            Assert.Single(completed);

            // A file of no package type: only FileNoMatch is reported, no transfer follows.
            var events = new List<InstallApplicationEventArgs>();
            string txt = Path.Combine(TestHome.NewTempFolder(), "x.txt");
            File.WriteAllText(txt, "text");
            Assert.False(device.InstallApplication(txt, ref id, (s, e) => events.Add(e), null, null, null));
            Assert.Equal(InstallFailureType.FileNoMatch, Assert.Single(events).InstallFailureType);

            // A status callback that cancels ends the status loop at the first status (never Complete).
            statuses.Clear();
            string memo = BuildIpa("com.example.memo", "Memo", new Dictionary<string, object> { { "UIDeviceFamily", new object[] { 1 } } });
            device.InstallApplication(memo, ref id, null, null, null, null, e => { statuses.Add(e.Status); e.Cancel = true; });
            Assert.Equal(kApplicationStatus.CreatingStagingDirectory, Assert.Single(statuses));
            Assert.Single(completed);
        }
    }

    [Fact]
    public void D7_UninstallRemovesTheAppAndArchivesAreLookedUpAndRemoved()
    {
        using (TestPhone phone = new TestPhone())
        {
            AddApp(phone, "apps/User", "com.example.old", "Old");
            AddApp(phone, "apps/User", "com.example.older", "Older");
            AddApp(phone, "archives", "com.example.kept", "Kept");
            iPhoneDevice device = phone.Connect();
            Assert.Equal(2, device.GetInstalledApplications(ApplicationType.User).Count);
            var uninstalled = new List<UninstallApplicationCompletedEventArgs>();
            device.UninstallApplicationCompleted += (sender, e) => uninstalled.Add(e);
            string error = string.Empty;

            Assert.True(device.UninstallApplication("com.example.old", ref error));
            Assert.Single(uninstalled);
            Assert.False(Directory.Exists(Path.Combine(phone.Folder, "apps/User/com.example.old")));
            Assert.DoesNotContain("com.example.old", device.GetInstalledApplications(ApplicationType.User, true).Keys);
            Assert.False(device.UninstallApplication("com.example.old", ref error));
            Assert.Equal(kAMDError.kAMDNotFoundError.ToString(), error);
            Assert.Single(uninstalled);

            // The uninstall command sent as a message, with its status reports.
            var statuses = new List<kApplicationStatus>();
            Assert.True(device.InstProxy_Uninstall("com.example.older", "Older", e => statuses.Add(e.Status)));
            Assert.Equal(new[] { kApplicationStatus.UninstallingApplication, kApplicationStatus.Complete }, statuses.ToArray());
            Assert.False(Directory.Exists(Path.Combine(phone.Folder, "apps/User/com.example.older")));

            // A status callback that cancels stops at the first status, and the command reports failure.
            statuses.Clear();
            AddApp(phone, "apps/User", "com.example.oldest", "Oldest");
            Assert.False(device.InstProxy_Uninstall("com.example.oldest", "Oldest", e => { statuses.Add(e.Status); e.Cancel = true; }));
            Assert.Equal(kApplicationStatus.UninstallingApplication, Assert.Single(statuses));

            // A connection whose every receive fails gives no message, and the receive returns.
            using (FileStream notASocket = File.Create(Path.Combine(TestHome.NewTempFolder(), "not-a-socket")))
            {
                var receive = System.Threading.Tasks.Task.Run(() => device.receive_message(notASocket.SafeFileHandle.DangerousGetHandle().ToInt32()));
                Assert.True(receive.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(receive.Result);
            }

            Assert.Equal(new[] { "com.example.kept" }, device.LookupArchive().Keys);
            Assert.True(device.RemoveArchive("com.example.kept"));
            Assert.False(Directory.Exists(Path.Combine(phone.Folder, "archives/com.example.kept")));
            Assert.Null(device.LookupArchive());
            Assert.False(device.RemoveArchive("com.example.kept"));

            // Removing the older store client apps leaves the user's other apps.
            AddApp(phone, "apps/User", "com.tui.old", "OldClient");
            AddApp(phone, "apps/User", "com.example.keeper", "Keeper");
            device.GetInstalledApplications(ApplicationType.User, true);
            device.UninstallHistoryTuiApp("com.tui.new");
            Assert.False(Directory.Exists(Path.Combine(phone.Folder, "apps/User/com.tui.old")));
            Assert.Contains("com.example.keeper", device.GetInstalledApplications(ApplicationType.User, true).Keys);
        }
    }

    [Fact]
    public void D8_FileSharingOpensTheAppsContainer()
    {
        using (TestPhone phone = new TestPhone())
        {
            string app = AddApp(phone, "apps/User", "com.example.reader", "Reader", new Dictionary<string, object> { { "UIFileSharingEnabled", true } });
            File.WriteAllText(Path.Combine(app, "Container/Documents/book.txt"), "chapter one");
            iPhoneDevice device = phone.Connect();

            IntPtr afc = device.GetAfcByFileSharing("com.example.reader");
            Assert.NotEqual(IntPtr.Zero, afc);
            Assert.Equal(new[] { "book.txt" }, device.GetFiles(afc, "/Documents"));
            string local = Path.Combine(TestHome.NewTempFolder(), "notes.txt");
            File.WriteAllText(local, "margin notes");
            Assert.True(device.CopyToPhone(afc, local, "/Documents/notes.txt"));
            Assert.Equal("margin notes", File.ReadAllText(Path.Combine(app, "Container/Documents/notes.txt")));

            Assert.Equal(IntPtr.Zero, device.GetAfcByFileSharing("com.example.missing"));
        }
    }

    [Fact]
    public void D9_ScreenshotAndOrientationComeFromThePhone()
    {
        var values = TestPhone.DefaultValues();
        values["InterfaceOrientation"] = 3;
        using (TestPhone phone = new TestPhone(values))
        {
            iPhoneDevice device = phone.Connect();
            Assert.Null(device.GetScreenshotImageOfNSData());

            byte[] screen = Png(Color.Orange);
            File.WriteAllBytes(Path.Combine(phone.Folder, "screen.png"), screen);
            Assert.Equal(screen, Bytes(device.GetScreenshotImageOfNSData()));
            Assert.Equal(4, (int)device.GetScreenshotImage().Size.Width);
            Assert.Equal(3, device.GetInterfaceOrientation());
        }
    }

    [Fact]
    public void D10_SyncLocksThePhoneAndAnnouncesItsEnd()
    {
        using (TestPhone phone = new TestPhone())
        {
            iPhoneDevice device = phone.Connect();
            device.StartSync();
            device.StartSync(); // already holding the lock: nothing more is posted
            // The lock file's path and the first two notification names are hidden strings: the
            // stand-in gets their tokens.
            Assert.Equal(new[] { "#195032", "#195168" }, Recorded(phone, "notifications.plist").Select(n => n.ToString()));
            using (FileStream lockFile = File.OpenRead(phone.MediaPath("/#195110")))
            {
                Assert.Equal(-1, flock((int)lockFile.SafeFileHandle.DangerousGetHandle(), 2 | 4));
                device.EndSync();
                Assert.Equal(0, flock((int)lockFile.SafeFileHandle.DangerousGetHandle(), 2 | 4));
            }
            Assert.Equal("PostRestoreAction", Recorded(phone, "notifications.plist").Last().ToString());
        }
    }

    [Fact]
    public void D10_AirTrafficMessagesSetTheSyncFlags()
    {
        // A UDID of its own: the AirTrafficHost connection finds its phone by it.
        var values = TestPhone.DefaultValues();
        values["UniqueDeviceID"] = Guid.NewGuid().ToString("N");
        using (TestPhone phone = new TestPhone(values))
        {
            NSDictionary Message(string command, NSDictionary payload) => new NSDictionary { { "Command", command }, { "MessagePayload", payload } };
            var inbox = new NSArray(
                Message("CurrentIndex", new NSDictionary { { "processID", new NSArray(new NSString("springboard"), new NSString("afcd")) } }),
                Message("DeviceFamilyChanged", new NSDictionary
                {
                    { "SyncBackupKeyBagInfo", new NSDictionary { { "data", new NSData(new byte[] { 7, 8 }) } } },
                    { "SyncMediaSyncStateInfo", new NSDictionary { { "Media", 2 }, { "Photo", 1 } } },
                }),
                Message("GetAppBackupAssetsMessage", new NSDictionary
                {
                    { "GetAppBackupAssetsMessage", new NSDictionary { { "com.example.app", new NSArray(new NSDictionary { { "ApplicationSINF", "sinf-1" } }) } } },
                }),
                Message("ReplyHasClearedBackup", new NSDictionary()),
                Message("GetAppDeltaBackupAssetsMessage", new NSDictionary()),
                Message("TXStart", new NSDictionary()));
            Directory.CreateDirectory(Path.Combine(phone.Folder, "airtraffic"));
            PropertyListParser.SaveAsXml(inbox, new FileInfo(Path.Combine(phone.Folder, "airtraffic/inbox.plist")));
            iPhoneDevice device = phone.Connect();

            // The reader the sync calls (ATHostSendSyncRequest and the like) start.
            typeof(iPhoneDevice).GetMethod("StaticMessageHandler", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(device, null);
            ATHostMessage flags = device.ATHostMessage;
            Assert.True(flags.SyncAllowed);
            Assert.True(flags.ReadyForSync);
            Assert.Equal(new byte[] { 7, 8 }, flags.GrappaData);
            Assert.Equal(2, flags.Media);
            Assert.True(flags.AssetManifest);
            Assert.Equal("com.example.app", flags.DictAssetID["sinf-1"]);
            Assert.True(flags.SyncFailed);
            // GetAppDeltaBackupAssetsMessage ends the reading: the last message stays with the phone.
            Assert.Equal(1, Recorded(phone, "airtraffic/inbox.plist").Length);
            var calls = Recorded(phone, "airtraffic/log.plist").Select(c => ((NSDictionary)c)["Call"].ToString()).ToArray();
            Assert.Equal("ATHostConnectionCreateWithLibrary", calls.First());
            Assert.Equal(5, calls.Count(c => c == "ATHostConnectionReadMessage"));
            Assert.Equal("ATHostConnectionRelease", calls.Last());
        }
    }

    [Fact]
    public void D11_DeveloperImageIsSentToTheImageMounter()
    {
        using (TestPhone phone = new TestPhone())
        {
            string work = TestHome.NewTempFolder();
            byte[] image = Enumerable.Range(0, 100000).Select(i => (byte)(i % 253)).ToArray();
            File.WriteAllBytes(Path.Combine(work, "DeveloperDiskImage.dmg"), image);
            File.WriteAllBytes(Path.Combine(work, "DeveloperDiskImage.dmg.signature"), new byte[] { 1, 2, 3 });
            iPhoneDevice device = phone.Connect();

            Assert.True(device.SendMobileImageMounter(Path.Combine(work, "DeveloperDiskImage.dmg"), Path.Combine(work, "DeveloperDiskImage.dmg.signature")));
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(phone.Folder, "image_mounter/Developer.dmg")));
            var requests = Recorded(phone, "image_mounter/requests.plist").Cast<NSDictionary>().ToArray();
            Assert.Equal(new[] { "ReceiveBytes", "MountImage", "Goodbye" }, requests.Select(r => r["Command"].ToString()));
            // The image's path on the phone and the key it goes under are hidden strings.
            Assert.Equal("#176404#195954DeveloperDiskImage.dmg", requests[1]["#196012"].ToString());

            Assert.False(device.SendMobileImageMounter(Path.Combine(work, "DeveloperDiskImage.dmg"), Path.Combine(work, "missing.signature")));
            Directory.Delete(work, true);
        }
    }
}
