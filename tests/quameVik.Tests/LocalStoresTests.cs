/*
 * Tests the local stores, each a process-wide singleton on a file under the test home: the package
 * store SoftManageDB, the music catalogue MusicDB and the usage cache tbVersionInfoCache. Lazy
 * fields delete a store's file once, before its first GetInstance, and every test in the class
 * then shares that instance through Value. Helpers build fixed PackageInfo values, write real MP3
 * files with TagLib tags, and run the full music query. The package tests insert, query by watch
 * state, change state and delete; one test rewrites the stored version stamp to check the
 * background recheck run by Reload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mono.Data.Sqlite;
using quameVik.CoreFoundation;
using Xunit;

// The stores are process-wide singletons on fixed files under $HOME/Documents/91help (TestHome); the
// first use of each store in this class starts it on a fresh file.
public class LocalStoresTests
{
    /// <summary>
    /// Lazy runs the delete-then-create only once, so a later test reuses the instance instead of
    /// wiping its file again; File.Delete does nothing when the file is absent.
    /// </summary>
    private static readonly Lazy<SoftManageDB> SoftDB = new Lazy<SoftManageDB>(() =>
    {
        TestHome.Ensure();
        File.Delete(Path.Combine(Folder.DocumentFolder, "quameVik_soft_info.db"));
        return SoftManageDB.GetInstance();
    });

    /// <summary>
    /// Same pattern for the music catalogue, whose file name comes from DBKey.Name.
    /// </summary>
    private static readonly Lazy<MusicDB> Music = new Lazy<MusicDB>(() =>
    {
        TestHome.Ensure();
        File.Delete(Path.Combine(Folder.DocumentFolder, DBKey.Name));
        return MusicDB.Instance();
    });

    /// <summary>
    /// ItemId is "9" followed by the identifier's length: com.example.second has 18 characters,
    /// giving "918" as checked below. The other fields are fixed so that round trips can compare
    /// exact values.
    /// </summary>
    private static PackageInfo Package(string path, string identifier, UIDeviceFamily family)
    {
        PackageInfo package = new PackageInfo();
        package.PackagePath = path;
        package.Name = "Bob's " + identifier;
        package.Version = "2.1.0";
        package.Identifier = identifier;
        package.ItemId = "9" + identifier.Length;
        package.GenreId = "6014";
        package.Genre = "Games";
        package.UIDeviceFamily = family;
        package.CrackedInfo = CrakedInfo.UnCraked;
        package.SoftWatchState = SoftWatchState.UserAdd;
        package.LastModifyDate = new DateTime(2020, 5, 6, 7, 8, 9);
        return package;
    }

    [Fact]
    public void C5_AddFindChangeStateRemovePackages()
    {
        SoftManageDB db = SoftDB.Value;
        string dir = TestHome.NewTempFolder();
        string first = Path.Combine(dir, "First.ipa"), second = Path.Combine(dir, "Second.ipa"), third = Path.Combine(dir, "Third.ipa");
        // Three packages cover three device families; the batch insert returns true once all three
        // are written.
        Assert.True(db.Insert_soft_info(new List<PackageInfo> { Package(first, "com.example.first", UIDeviceFamily.iPad), Package(second, "com.example.second", UIDeviceFamily.iPhoneAndiPad), Package(third, "com.example.third", UIDeviceFamily.Unknow) }));
        // A write that throws (here on a null entry) is reported as failed.
        Assert.False(db.Insert_soft_info(new List<PackageInfo> { null }));

        // Results are keyed by the lower-cased package path, so each lookup lower-cases the path
        // first.
        Dictionary<string, PackageInfo> added = db.Get_AllSoft_info(SoftWatchState.UserAdd, false);
        PackageInfo found = added[first.ToLower()];
        Assert.Equal("Bob's com.example.first", found.Name);
        Assert.Equal(UIDeviceFamily.iPad, found.UIDeviceFamily);
        // Pins the number the store derives from the version text 2.1.0.
        Assert.Equal(2000100000000L, found.VersionNumber);
        Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9), found.LastModifyDate);
        Assert.Equal(CrakedInfo.UnCraked, found.CrackedInfo);
        // Unknow round-trips as a family of its own.
        Assert.Equal(UIDeviceFamily.Unknow, added[third.ToLower()].UIDeviceFamily);
        // iPhone-and-iPad packages (stored code 3) are listed apart, under isApk.
        Assert.Equal(UIDeviceFamily.iPhoneAndiPad, db.Get_AllSoft_info(SoftWatchState.UserAdd, true)[second.ToLower()].UIDeviceFamily);
        PackageInfo sku = db.Get_SKU_ITEM("com.example.second");
        Assert.Equal("918", sku.ItemId);
        Assert.Equal("Games", sku.Genre);

        // The state is changed by the path as given, not lower-cased.
        Assert.True(db.Update_SoftInfo_Status(SoftWatchState.UserRemove, first));
        Assert.False(db.Get_AllSoft_info(SoftWatchState.UserAdd, false).ContainsKey(first.ToLower()));
        // The state argument is a flag set: asking for UserAdd | UserRemove brings the removed
        // package back, now with its new state.
        Assert.Equal(SoftWatchState.UserRemove, db.Get_AllSoft_info(SoftWatchState.UserAdd | SoftWatchState.UserRemove, false)[first.ToLower()].SoftWatchState);

        // Deleting takes a list of paths; second is then checked in the isApk list, where it is
        // stored.
        Assert.True(db.Delete_soft_info(new List<string> { first, second, third }));
        Dictionary<string, PackageInfo> left = db.Get_AllSoft_info(SoftWatchState.UserAdd | SoftWatchState.UserRemove, false);
        Assert.False(left.ContainsKey(first.ToLower()) || left.ContainsKey(third.ToLower()));
        Assert.False(db.Get_AllSoft_info(SoftWatchState.UserAdd, true).ContainsKey(second.ToLower()));

        // Genre names come from the tables the store ships, in the language asked for.
        Assert.Equal("游戏", db.Get_GenreText_by_GenreId("6014", "zh_CN"));
        Assert.Equal("遊戲", db.Get_GenreText_by_GenreId("6014", "zh_tw"));
        Assert.Equal("Onderwijs", db.Get_GenreText_by_GenreId("6017", "nl"));
        // An unknown genre id gives an empty string, not null.
        Assert.Equal(string.Empty, db.Get_GenreText_by_GenreId("1", "en"));
    }

    [Fact]
    public void C5_VersionStampAndBackgroundRecheckOfCrackedPackages()
    {
        // A new file, and an older one once re-checked, carry the code's full version; a shorter
        // stamp would make every start re-open each stored cracked package.
        SoftManageDB db = SoftDB.Value;
        Assert.Equal("2.8.1", db.Get_DBInfo(DBInfoKey.key_Version));
        // A minimal archive holding only empty entries; the GUID keeps the path unique across
        // runs.
        string ipa = Path.Combine(TestHome.NewTempFolder(), "Store" + Guid.NewGuid().ToString("N") + ".ipa");
        using (ZipArchive zip = ZipFile.Open(ipa, ZipArchiveMode.Create))
            foreach (string entry in new[] { "Payload/A.app/SC_Info/", "Payload/A.app/SC_Info.sinf", "iTunesMetadata.plist" })
                zip.CreateEntry(entry);
        // Marked Craked and FolderWatch, the state the recheck and the later query read.
        PackageInfo package = Package(ipa, "com.example.store", UIDeviceFamily.iPhone);
        package.AppleId = "someone@example.com";
        package.CrackedInfo = CrakedInfo.Craked;
        package.SoftWatchState = SoftWatchState.FolderWatch;
        Assert.True(db.Insert_soft_info(package));
        // Writes the shorter stamp straight into the file behind the open store, so only Reload
        // can notice it.
        using (SqliteConnection conn = SqlClass.CreateConnectionFromFile(Path.Combine(Folder.DocumentFolder, "quameVik_soft_info.db")))
            SqlClass.ExecuteNoneQuery("UPDATE quameVik_info SET Value = '2.8' WHERE key = 0", conn);

        List<string> updated = new List<string>();
        // UpdatedCrack adds each path the recheck reports.
        db.UpdatedCrack += (sender, e) => updated.Add(e.Package.PackagePath);
        Assert.True(db.Reload());
        // The recheck runs in the background: poll up to 100 times at 100 ms, about 10 s, until
        // the full stamp is back.
        for (int i = 0; i < 100 && db.Get_DBInfo(DBInfoKey.key_Version) != "2.8.1"; i++)
            Thread.Sleep(100);
        Assert.Equal("2.8.1", db.Get_DBInfo(DBInfoKey.key_Version));
        // The package inserted as Craked reads UnCraked after the recheck, and its path was
        // reported through UpdatedCrack.
        Assert.Equal(CrakedInfo.UnCraked, db.Get_AllSoft_info(SoftWatchState.FolderWatch, false)[ipa.ToLower()].CrackedInfo);
        Assert.Contains(ipa, updated);
    }

    /// <summary>A small valid MP3: MPEG-1 Layer III frames (128 kbit/s, 44.1 kHz, stereo), then tags.</summary>
    internal static string WriteMp3(string dir, string name, string title, string artist, uint year, uint track)
    {
        string path = Path.Combine(dir, name);
        // 417 bytes is one frame of this format: 144 × 128000 / 44100 = 417.96, rounded down with
        // no padding. 40 frames of 1152 samples last 40 × 1152 / 44100 ≈ 1.045 s, inside the 0.9
        // to 1.2 s range asserted later.
        byte[] frame = new byte[417];
        // Only the four header bytes are set; the rest of each frame stays zero.
        frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x00;
        using (FileStream stream = File.Create(path))
            for (int i = 0; i < 40; i++)
                stream.Write(frame, 0, frame.Length);
        // TagLib adds the tags to the frames just written, and Save writes them into the file.
        using (TagLib.File file = TagLib.File.Create(path))
        {
            file.Tag.Title = title;
            file.Tag.Performers = new[] { artist };
            file.Tag.Album = "Shore Songs";
            file.Tag.Year = year;
            file.Tag.Track = track;
            file.Save();
        }
        // A fixed write time makes the date filter in C6_CatalogueRules repeatable, with one
        // filter date before it and the other after it.
        File.SetLastWriteTime(path, new DateTime(2021, 3, 4, 5, 6, 7));
        return path;
    }

    private static List<MusicInfo> Query(string folder, DateTime lastInsert, string title)
    {
        // Runs the full query over one folder; the title is passed as both of the last two search
        // arguments.
        return Music.Value.GetAll_MusicInfo(MusicState.Info_ID3, FileState.All, "songs", new List<string> { folder }, string.Empty, 0, PlaylistState.All, lastInsert, title, title);
    }

    [Fact]
    public void C6_AddTaggedMusicQueryByTagsRemove()
    {
        string dir = TestHome.NewTempFolder();
        List<MusicInfo> files = new List<MusicInfo>();
        foreach (string path in new[] { WriteMp3(dir, "sea.mp3", "The Sea's Song", "Ann", 2019, 3), WriteMp3(dir, "hill.mp3", "Hill", "Ben", 2020, 4) })
        {
            MusicInfo info = new MusicInfo(path, true);
            info.MusicFolder = dir;
            info.MusicCategory = "songs";
            info.MusicState = MusicState.Info_ID3;
            files.Add(info);
        }
        // Both files must insert in one call before any query runs.
        Assert.True(Music.Value.Insert_MusicInfo(files));

        List<MusicInfo> found = Music.Value.GetAll_MusicInfo(MusicState.Info_ID3, FileState.All, "songs", dir);
        Assert.Equal(2, found.Count);
        // The search term holds an apostrophe, so the query must handle a quote inside the text
        // and still find exactly one row.
        MusicInfo sea = Query(dir, DateTime.MinValue, "Sea's").Single();
        Assert.Equal(Path.Combine(dir, "sea.mp3"), sea.FilePath);
        Assert.Equal("Ann", sea.Artist);
        Assert.Equal("Shore Songs", sea.Album);
        Assert.Equal("2019", sea.Year);
        Assert.Equal("3", sea.TrackNumber);
        // Kind, sample rate, bit rate and duration are read from the frames WriteMp3 wrote.
        Assert.Equal(Media_Kind.MP3, sea.MediaKind);
        Assert.Equal(44100, sea.Sampling);
        Assert.Equal(128000, sea.BitRate);
        Assert.InRange(sea.Duration, 0.9, 1.2);

        // After one file is deleted, only Hill remains in the folder.
        Assert.True(Music.Value.Delete_MusicInfo(sea));
        Assert.Equal("Hill", Music.Value.GetAll_MusicInfo(MusicState.Info_ID3, FileState.All, "songs", dir).Single().Title);
    }

    [Fact]
    public void C6_CatalogueRules()
    {
        // Creating the catalogue stores its schema version.
        Assert.Equal("1.3", Music.Value.Get_DBInfo(DBInfoKey.key_Version));

        // The modify_date filter compares dates, not text in the machine's date format.
        string dir = TestHome.NewTempFolder();
        MusicInfo info = new MusicInfo(WriteMp3(dir, "a.mp3", "A", "Cy", 2001, 1), false);
        info.MusicFolder = dir;
        info.MusicCategory = "songs";
        info.MusicState = MusicState.Info_ID3;
        Assert.True(Music.Value.Insert_MusicInfo(new List<MusicInfo> { info }));
        // One row when the filter date lies before the file's fixed write time, none when it lies
        // after; the new folder keeps other tests' rows out.
        Assert.Single(Query(dir, new DateTime(2021, 3, 1), string.Empty));
        Assert.Empty(Query(dir, new DateTime(2021, 12, 1), string.Empty));
    }

    /// <summary>
    /// Only the key, run count and mapping vary between records; the other fields are fixed.
    /// </summary>
    private static tbVersionInfo Usage(string key, int runTimes, string mapping)
    {
        tbVersionInfo info = new tbVersionInfo();
        info.Key = key;
        info.mac = "00:11:22:33:44:55";
        info.Version = "3.1";
        info.startTime = new DateTime(2022, 1, 2, 3, 4, 5);
        info.runTimes = runTimes;
        info.FunctionMapping = mapping;
        return info;
    }

    [Fact]
    public void C10_UsageRecordsSaveAndLoadInNewCache()
    {
        TestHome.Ensure();
        // Deleting first makes the saved file hold nothing from earlier runs.
        File.Delete(Folder.CrashLogPCInfo);
        tbVersionInfoCache cache = tbVersionInfoCache.GetInstanse();
        cache.AddCacheData(Usage("Other", 1, string.Empty));
        // The record under SOFTUSESTATEKEY is the one GetLastSoftUseState reads back.
        cache.AddCacheData(Usage(cache.SOFTUSESTATEKEY, 7, "apps,music"));
        cache.Save();

        // The next start of the program: a new cache on the same file.
        Func<tbVersionInfoCache> restart = () => (tbVersionInfoCache)Activator.CreateInstance(typeof(tbVersionInfoCache), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { Folder.CrashLogPCInfo }, null);
        tbVersionInfoCache loaded = restart();
        // Records load back in the order they were added, with the start time intact.
        Assert.Equal(new[] { "Other", cache.SOFTUSESTATEKEY }, loaded.Datas.Select(d => d.Key));
        Assert.Equal(new DateTime(2022, 1, 2, 3, 4, 5), loaded.Datas[1].startTime);
        int runTimes = 0;
        string mapping = null;
        loaded.GetLastSoftUseState(ref runTimes, ref mapping);
        Assert.Equal(7, runTimes);
        Assert.Equal("apps,music", mapping);

        // Keys match regardless of case: OTHER removes the record added as Other.
        Assert.True(loaded.RemoveCacheData("OTHER"));
        loaded.Save();
        Assert.Equal(cache.SOFTUSESTATEKEY, restart().Datas.Single().Key);
        // Removing the file leaves no records for the next run.
        File.Delete(Folder.CrashLogPCInfo);
    }
}
