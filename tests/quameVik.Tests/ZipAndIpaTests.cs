/*
 * Checks the zip and IPA helpers of Utility against archives built in new temp folders. MakeZip
 * writes the test archives. C3 packs a folder tree with a non-ASCII subfolder, then unzips it in
 * several ways and checks what is extracted: whole, through filters, by a folder filter, with an
 * event handler and with a handler that cancels. C4 builds four IPAs that differ only in their
 * signing entries, then checks the crack state each one gets, the container check, the profile XML
 * lookups, and how an authorize marker changes the state of a bare package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using quameVik.CoreFoundation;
using Xunit;

public class ZipAndIpaTests
{
    private static string MakeZip(string dir, string name, params string[] entries)
    {
        string zip = Path.Combine(dir, name);
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            foreach (string entry in entries)
            {
                // Each entry is "path=content", split at the first '=' only, so the content may
                // itself contain '='. An entry with no '=' gets empty content, as the "SC_Info/"
                // folder entry in C4 does.
                string[] parts = entry.Split(new[] { '=' }, 2);
                using (StreamWriter w = new StreamWriter(archive.CreateEntry(parts[0]).Open()))
                    w.Write(parts.Length > 1 ? parts[1] : string.Empty);
            }
        return zip;
    }

    [Fact]
    public void C3_PackUnzipAllFilteredWithEventsAndContains()
    {
        string dir = TestHome.NewTempFolder();
        // Parent is "src", so the packed tree holds 歌曲/一.txt and two.txt at its top.
        string source = Directory.CreateDirectory(Path.Combine(dir, "src", "歌曲")).Parent.FullName;
        File.WriteAllText(Path.Combine(source, "歌曲", "一.txt"), "one");
        File.WriteAllText(Path.Combine(source, "two.txt"), "two");
        string zip = Path.Combine(dir, "packed.zip");
        Assert.True(Utility.PackFiles(zip, source));

        string all = Path.Combine(dir, "all");
        // The count is of extracted files: 2 for the two text files.
        Assert.Equal(2, Utility.unzip(zip, all));
        Assert.Equal("one", File.ReadAllText(Path.Combine(all, "歌曲", "一.txt")));
        // zipContains also matches the folder name 歌曲, not only file names.
        Assert.True(Utility.zipContains(zip, "歌曲"));
        Assert.False(Utility.zipContains(zip, "three.txt"));

        // The device layer's form: filters and folders, no event handler.
        string some = Path.Combine(dir, "some");
        var filters = new List<UnzipInfo> { new UnzipInfo("一.txt", true, false) };
        Assert.Equal(1, Utility.unzip(zip, some, filters, new List<string>(), true, false, true));
        // The filtered file lands directly in "some", without its 歌曲 folder.
        Assert.Equal("one", File.ReadAllText(Path.Combine(some, "一.txt")));
        Assert.False(File.Exists(Path.Combine(some, "two.txt")));
        // A vague filter naming a folder extracts each of its files.
        string folderZip = MakeZip(dir, "folder.zip", "歌曲/一.txt=one", "歌曲/二.txt=two");
        Assert.Equal(2, Utility.unzip(folderZip, Path.Combine(dir, "folder"), new[] { "歌曲" }, false, false, true, null));
        Assert.Equal("one", File.ReadAllText(Path.Combine(dir, "folder", "一.txt")));

        var events = new List<bool>();
        Assert.Equal(2, Utility.unzip(zip, Path.Combine(dir, "ev"), new[] { "一.txt", "two.txt" }, false, true, true, e => events.Add(e.MustUnzip)));
        // The handler runs twice for each extracted file: 2 files give 4 events.
        Assert.Equal(4, events.Count);

        // A handler that cancels stops the unzip after that file.
        string cancel = Path.Combine(dir, "cancel");
        // Cancelling in the first event leaves one file, and the check after this counts it across
        // all subfolders.
        Assert.Equal(1, Utility.unzip(zip, cancel, new[] { "一.txt", "two.txt" }, false, true, true, e => e.CancelUnzip = true));
        Assert.Single(Directory.GetFiles(cancel, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void C4_CrackStateSigningAndAuthorizeMarker()
    {
        string dir = TestHome.NewTempFolder();
        // The tag keeps the package names unique, so the per-package cache folder checked below
        // cannot hold files from another run.
        string tag = Guid.NewGuid().ToString("N");
        const string profileHead = "<plist version=\"1.0\">\n<dict>\n\t<key>Name</key>\n\t<string>dev</string>\n";
        string personal = profileHead + "\t<key>ProvisionedDevices</key>\n\t<array>\n\t\t<string>0123abcd</string>\n\t</array>\n</dict>\n</plist>";
        string enterprise = profileHead + "\t<key>ProvisionsAllDevices</key>\n\t<true/>\n</dict>\n</plist>";

        // store carries the SC_Info folder, the sinf and iTunesMetadata. adhoc's profile lists
        // devices, inhouse's provisions all devices, and bare has neither.
        string store = MakeZip(dir, "store" + tag + ".ipa", "Payload/A.app/SC_Info/", "Payload/A.app/SC_Info.sinf=s", "iTunesMetadata.plist=m");
        string adhoc = MakeZip(dir, "adhoc" + tag + ".ipa", "Payload/A.app/A=x", "Payload/A.app/embedded.mobileprovision=" + personal);
        string inhouse = MakeZip(dir, "inhouse" + tag + ".ipa", "Payload/A.app/embedded.mobileprovision=" + enterprise);
        string bare = MakeZip(dir, "bare" + tag + ".ipa", "Payload/A.app/A=x");
        Func<string, PackageInfo> info = path => new PackageInfo { PackagePath = path, AppleId = "someone@example.com" };

        Assert.Equal(CrakedInfo.UnCraked, Utility.CheckIPAFileIsCracked(info(store), true));
        Assert.Equal(CrakedInfo.Personal, Utility.CheckIPAFileIsCracked(info(adhoc), true));
        Assert.True(File.Exists(Path.Combine(Folder.CachePackagesFolder, "adhoc" + tag, "embedded.mobileprovision")));
        Assert.Equal(CrakedInfo.Enterprise, Utility.CheckIPAFileIsCracked(info(inhouse), true));
        Assert.Equal(CrakedInfo.Craked, Utility.CheckIPAFileIsCracked(info(bare), true));
        // With acctHashId set, the bare package is read as UnCrakedWelmero instead of Craked.
        Assert.Equal(CrakedInfo.UnCrakedWelmero, Utility.CheckIPAFileIsCracked(new PackageInfo { PackagePath = bare, acctHashId = "h" }, true));

        Assert.True(info(store).ContainerExist());
        Assert.False(info(bare).ContainerExist());
        Assert.Equal(new List<string> { "0123abcd" }, Utility.SearchXmlByKeyAsArray(personal, "ProvisionedDevices", "string"));
        Assert.Equal("dev", Utility.SearchXmlByKeyAsString(personal, "Name"));

        Assert.False(Utility.CheckIsAuthorizeIPA(bare));
        Assert.True(Utility.SaveAuthorizeIPA(bare));
        Assert.True(Utility.CheckIsAuthorizeIPA(bare));
        // Once the authorize marker is saved, bare gets UnCrakedWelmero even though no acctHashId
        // is set.
        Assert.Equal(CrakedInfo.UnCrakedWelmero, Utility.CheckIPAFileIsCracked(info(bare), true));
    }
}
