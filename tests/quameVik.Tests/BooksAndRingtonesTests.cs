using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Claunia.PropertyList;
using quameVik.Device;
using SharePodLib;
using SharePodLib.Parsers.iTunesDB;
using Xunit;

/// <summary>
/// S6 and S7: the book and ringtone lists of IPod (BookPlist, RingtonePlist), filled as adding a
/// track fills them, on the stand-in's phone folder.
/// </summary>
public class BooksAndRingtonesTests
{
    private static IPod Connected(TestPhone phone)
    {
        return IPod.Instance(phone.Connect(), true);
    }

    /// <summary>
    /// The firmware version set here decides how a ringtone is listed: the 5.1.1 phone gets a PID,
    /// and the 4.3.3 phone gets a fingerprint GUID with Artist and Album.
    /// </summary>
    private static TestPhone Phone(string version)
    {
        Dictionary<string, object> values = TestPhone.DefaultValues();
        values["ProductType"] = "iPhone3,1";
        values["ProductVersion"] = version;
        return new TestPhone(values);
    }

    private static void PutOnPhone(TestPhone phone, string phonePath, string text)
    {
        string path = phone.MediaPath(phonePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Arguments alternate key, value, key, value. Keys must be strings, and an odd count throws
    /// when reading the missing value.
    /// </summary>
    private static NSDictionary Dict(params object[] pairs)
    {
        NSDictionary dict = new NSDictionary();
        for (int i = 0; i < pairs.Length; i += 2)
            dict.Add((string)pairs[i], NSObject.Wrap(pairs[i + 1]));
        return dict;
    }

    private static Track Add(IPod iPod, NewTrack newTrack)
    {
        // This is set before InitWithNewTrackData reads newTrack. The expected MediaType (EBook,
        // Ringtone) comes from the file.
        newTrack.IsVideo = false;
        Track track = new Track(iPod);
        track.InitWithNewTrackData(iPod, newTrack);
        return track;
    }

    /// <summary>An ePub with its metadata (OPS/appledata.xml, a plist) and a cover.</summary>
    private static string WriteEpub(string dir, string coverEntry = "OPS/images/cover.jpg")
    {
        string epub = Path.Combine(dir, "river.epub");
        // The spaces around the date are deliberate: Year must still come out as 2011.
        NSDictionary meta = Dict("title", "The River", "creator", "Cleo", "genre", "Travel", "date", " 2011 ",
            "ibooks:specialization", Dict("unique-id", "u-1", "package-hash", "p-1"));
        using (ZipArchive zip = ZipFile.Open(epub, ZipArchiveMode.Create))
        {
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("OPS/appledata.xml").Open()))
                writer.Write(meta.ToXmlPropertyList());
            using (Stream cover = zip.CreateEntry(coverEntry).Open())
                cover.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, 0, 4);
        }
        return epub;
    }

    [Fact]
    public void S6_AnEpubIsAddedToTheBookListAndThePlistQueued()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = Phone("5.1.1"))
        {
            IPod iPod = Connected(phone);
            iPhonePath paths = phone.Device.iPath;
            NSArray books = new NSArray(
                Dict("Name", "Old Tales", "Path", "tales.epub", "Artist", "Ann", "HasArtwork", false, "PersistentID", "A1"),
                Dict("Name", "Manual", "Path", "manual.pdf", "HasArtwork", false, "PersistentID", "A2"),
                Dict("Name", "Gone", "Path", "gone.epub", "HasArtwork", false, "PersistentID", "A3"));
            // gone.epub has no file written for it, so loading drops it. tales.epub and manual.pdf
            // stay.
            PutOnPhone(phone, paths.BooksPlist, Dict("tracks", books).ToXmlPropertyList());
            PutOnPhone(phone, paths.BooksFolder + "/tales.epub", "epub");
            PutOnPhone(phone, paths.BooksFolder + "/manual.pdf", "pdf");
            PutOnPhone(phone, paths.BooksPurchasesPlist, Dict("tracks", new NSArray(
                Dict("Name", "Bought", "Path", "bought.epub", "HasArtwork", false, "PersistentID", "B1", "ItemID", "777"))).ToXmlPropertyList());
            PutOnPhone(phone, paths.BooksPurchasesFolder + "/bought.epub", "epub");

            // The plist is loaded before adding, so the new book is appended after the kept
            // entries and is not replaced by them.
            iPod.BookPlist.LoadBookPlist();
            Track track = Add(iPod, new NewTrack { FilePath = WriteEpub(dir), Title = "river" });
            // Saving queues the plist in DicUploadFiles, and the asserts read it from there.
            iPod.BookPlist.SaveEBookPlist();

            Assert.Equal(MediaType.EBook, track.MediaType);
            Assert.Equal(new object[] { "The River", "Cleo", "Travel", 2011 }, new object[] { track.Title, track.Artist, track.Genre, track.Year });
            Assert.Equal("cover.jpg", Path.GetFileName(track.ArworkOnPC));
            Assert.True(File.Exists(track.ArworkOnPC));

            // The book whose file is not on the phone is dropped; the new book follows the two left.
            NSDictionary saved = (NSDictionary)PropertyListParser.Parse(iPod.DicUploadFiles[paths.BooksPlist]);
            NSDictionary[] entries = ((NSArray)saved["tracks"]).Cast<NSDictionary>().ToArray();
            Assert.Equal(new[] { "Old Tales", "Manual", "The River" }, entries.Select(e => e["Name"].ToString()));
            NSDictionary added = entries[2];
            Assert.Equal(Path.GetFileName(track.FilePath.Replace('\\', '/')), added["Path"].ToString());
            // The book is renamed on the phone to four capital letters.
            Assert.Matches(@"^[A-Z]{4}\.epub$", added["Path"].ToString());
            Assert.Equal(new[] { "Cleo", "Travel", "True" }, new[] { added["Artist"].ToString(), added["Genre"].ToString(), added["HasArtwork"].ToString() });
            // A key with no value is left out rather than written empty.
            Assert.False(entries[1].ContainsKey("Artist"));
            // A purchased book keeps its ItemID through load and save.
            NSDictionary bought = (NSDictionary)((NSArray)((NSDictionary)PropertyListParser.Parse(iPod.DicUploadFiles[paths.BooksPurchasesPlist]))["tracks"])[0];
            Assert.Equal("777", bought["ItemID"].ToString());

            // A cover at images/cover.png is the track's artwork too.
            Track png = Add(iPod, new NewTrack { FilePath = WriteEpub(TestHome.NewTempFolder(), "images/cover.png"), Title = "river" });
            Assert.Equal("cover.png", Path.GetFileName(png.ArworkOnPC));
        }
    }

    private static byte[] BigEndian(params int[] values)
    {
        // Reversing BitConverter's bytes gives big-endian only on a little-endian host. Example: 8
        // becomes 00 00 00 08.
        return values.SelectMany(v => Enumerable.Reverse(BitConverter.GetBytes(v))).ToArray();
    }

    private static byte[] Box(string type, byte[] body)
    {
        // The size counts the 8-byte header. Example: mdat around 80 bytes has size 88.
        return BigEndian(8 + body.Length).Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
    }

    /// <summary>
    /// A ringtone whose sample tables (stts, stsc, stsz, stco) place 8 samples of 10 bytes in two
    /// chunks (4 + 4) of its mdat. Its fingerprint: the first 8 bytes of the MD5 of the samples
    /// but the last 3, read big-endian.
    /// </summary>
    private static string WriteM4r(string dir, string name, byte seed, out long fingerPrint)
    {
        // 80 bytes are 8 samples of 10. The seed makes each file's samples, and so its
        // fingerprint, differ.
        byte[] samples = Enumerable.Range(0, 80).Select(i => (byte)(seed + i % 7)).ToArray();
        // mdat comes first, so its body starts at offset 8 and the chunks sit at 8 and 48 (8 + 4 ×
        // 10). The tables hold: stts, 8 samples of delta 1024; stsc, 4 samples per chunk from
        // chunk 1; stsz, size 0 then 8 sizes of 10; stco, 2 offsets.
        byte[] file = Box("mdat", samples)
            .Concat(Box("stts", BigEndian(0, 1, 8, 1024)))
            .Concat(Box("stsc", BigEndian(0, 1, 1, 4, 1)))
            .Concat(Box("stsz", BigEndian(0, 0, 8, 10, 10, 10, 10, 10, 10, 10, 10)))
            .Concat(Box("stco", BigEndian(0, 2, 8, 48))).ToArray();
        string path = Path.Combine(dir, name);
        File.WriteAllBytes(path, file);
        // Bytes 0 to 49 are the first 5 samples, that is all but the last 3.
        byte[] md5 = MD5.Create().ComputeHash(samples, 0, 50);
        // The first 8 hash bytes are reversed so ToInt64 reads them big-endian on a little-endian
        // host.
        fingerPrint = BitConverter.ToInt64(md5.Take(8).Reverse().ToArray(), 0);
        return path;
    }

    private static NSDictionary SavedRingtones(IPod iPod)
    {
        // Saving first puts the current list into DicUploadFiles.
        iPod.RingtonePlist.SaveRingtonePlist();
        NSDictionary saved = (NSDictionary)PropertyListParser.Parse(iPod.DicUploadFiles[iPod.FileSystem.iPath.RingtonesPlist]);
        return (NSDictionary)saved["Ringtones"];
    }

    private static string FileName(Track track)
    {
        return Path.GetFileName(track.FilePath.Replace('\\', '/'));
    }

    [Fact]
    public void S7_RingtonesAreLoadedAddedRemovedAndSaved()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = Phone("5.1.1"))
        {
            IPod iPod = Connected(phone);
            NSDictionary old = Dict("GUID", "9f", "Name", "Old", "TotalTime", 3000L, "PID", 0x1122334455667788L, "Purchased", false);
            PutOnPhone(phone, iPod.FileSystem.iPath.RingtonesPlist, Dict("Ringtones", Dict("old.m4r", old)).ToXmlPropertyList());
            // Only a listed ringtone whose file exists on the phone is loaded.
            PutOnPhone(phone, "/Ringtones/old.m4r", "m4r");

            iPod.RingtonePlist.LoadRingtonePlist();
            // The listed ringtone whose file is on the phone becomes a ringtone track.
            Track oldTrack = iPod.Tracks.Items.Single();
            Assert.Equal(new object[] { MediaType.Ringtone, @"\Ringtones\old.m4r", 0x1122334455667788L, "Old" }, new object[] { oldTrack.MediaType, oldTrack.FilePath, oldTrack.DBId, oldTrack.Title });

            long print;
            Track bell = Add(iPod, new NewTrack { FilePath = WriteM4r(dir, "bell.m4r", 1, out print), Title = "Bell", Artist = "Dee", Length = 4000 });
            Track horn = Add(iPod, new NewTrack { FilePath = WriteM4r(dir, "horn.m4r", 2, out print), Title = "Horn", Length = 5000 });
            Assert.Equal(MediaType.Ringtone, bell.MediaType);
            // Remove takes the name on the phone, not horn.m4r.
            iPod.RingtonePlist.Remove(FileName(horn));
            Assert.True(iPod.RingtonePlist.IsDirty);

            NSDictionary saved = SavedRingtones(iPod);
            Assert.Equal(new[] { "old.m4r", FileName(bell) }.OrderBy(n => n), saved.Keys.OrderBy(n => n));
            NSDictionary entry = (NSDictionary)saved[FileName(bell)];
            // GUID is the lowercase hex of Guid, without leading zeros.
            Assert.Equal(Convert.ToString(bell.Guid, 16), entry["GUID"].ToString());
            Assert.Equal(new object[] { "Bell", 4000, bell.DBId, false }, new[] { entry["Name"], entry["TotalTime"], entry["PID"], entry["Purchased"] }.Select(o => o.ToObject()));
            Assert.False(entry.ContainsKey("Artist"));
            Assert.Equal(0x1122334455667788L, ((NSDictionary)saved["old.m4r"])["PID"].ToObject());
        }
    }

    [Fact]
    public void S7_BelowFirmware5ARingtoneIsListedByItsFingerprintWithArtistAndAlbum()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = Phone("4.3.3"))
        {
            IPod iPod = Connected(phone);
            iPod.RingtonePlist.LoadRingtonePlist();
            long print;
            Track bell = Add(iPod, new NewTrack { FilePath = WriteM4r(dir, "bell.m4r", 3, out print), Title = "Bell", Artist = "Dee", Album = "Chimes" });

            Assert.Equal(print, bell.FingerPrint);
            NSDictionary entry = (NSDictionary)SavedRingtones(iPod)[FileName(bell)];
            Assert.Equal(Convert.ToString(print, 16), entry["GUID"].ToString());
            Assert.Equal(new object[] { "Dee", "Chimes", false }, new[] { entry["Artist"], entry["Album"], entry["Purchased"] }.Select(o => o.ToObject()));
            // Below firmware 5 the fingerprint stands in GUID and no PID is written.
            Assert.False(entry.ContainsKey("PID"));
        }
    }
}
