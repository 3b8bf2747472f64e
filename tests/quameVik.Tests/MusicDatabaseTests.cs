using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using quameVik.CoreFoundation;
using quameVik.Device;
using SharePodLib;
using SharePodLib.Exceptions;
using SharePodLib.Parsers;
using SharePodLib.Parsers.iTunesDB;
using Xunit;

/// <summary>
/// S1 and S3: the music database (iTunesDB) on the stand-in's phone folder, through IPod.
/// </summary>
public class MusicDatabaseTests
{
    /// <summary>A phone of firmware 2.2.1, whose music database is iTunes_Control/iTunes/iTunesDB.</summary>
    private static TestPhone OldPhone()
    {
        Dictionary<string, object> values = TestPhone.DefaultValues();
        values["ProductType"] = "iPhone1,2";
        values["ProductVersion"] = "2.2.1";
        return new TestPhone(values);
    }

    /// <summary>
    /// Layout shared by every record: four-character id, header size at 4, the third value at 8
    /// (total size or child count), then the fields from offset 12 in steps of 4.
    /// </summary>
    private static byte[] Header(string id, int headerSize, int third, params int[] fields)
    {
        byte[] header = new byte[headerSize];
        Encoding.ASCII.GetBytes(id).CopyTo(header, 0);
        BitConverter.GetBytes(headerSize).CopyTo(header, 4);
        BitConverter.GetBytes(third).CopyTo(header, 8);
        for (int i = 0; i < fields.Length; i++)
            BitConverter.GetBytes(fields[i]).CopyTo(header, 12 + 4 * i);
        return header;
    }

    /// <summary>A track record (mhit), rated three stars, with the given string records (mhod) after it.</summary>
    private static byte[] Track(int id, long dbId, uint size, int lengthMs, MediaType type, params byte[][] strings)
    {
        // The third value is the whole record, 0x184 plus its string records. It is followed by
        // the string count at 12 and the track id at 16.
        byte[] mhit = Header("mhit", 0x184, 0x184 + strings.Sum(s => s.Length), strings.Length, id);
        // Ratings go 20 per star: 60 reads back as 3 stars.
        mhit[31] = 60;
        BitConverter.GetBytes(size).CopyTo(mhit, 36);
        // 215000 ms reads as 00:03:35 and 1800000 ms as 00:30:00.
        BitConverter.GetBytes(lengthMs).CopyTo(mhit, 40);
        BitConverter.GetBytes(dbId).CopyTo(mhit, 112);
        BitConverter.GetBytes((int)type).CopyTo(mhit, 208);
        return mhit.Concat(strings.SelectMany(s => s)).ToArray();
    }

    private static byte[] Title(string text)
    {
        byte[] data = Encoding.Unicode.GetBytes(text);
        // 24-byte header plus 16 more bytes before the UTF-16 text, so "Sea" (6 bytes) gives a
        // record of 46. The 1 at 12 is the string type.
        byte[] mhod = Header("mhod", 24, 40 + data.Length, 1);
        return mhod.Concat(new byte[] { 1, 0, 0, 0 }).Concat(BitConverter.GetBytes(data.Length)).Concat(new byte[8]).Concat(data).ToArray();
    }

    /// <summary>An album or artist item (mhia) with its sort index and pid.</summary>
    private static byte[] Album(int sortIndex, long pid)
    {
        byte[] mhia = Header("mhia", 88, 88, 0, sortIndex);
        // The eight-byte pid overwrites offsets 20 to 27.
        BitConverter.GetBytes(pid).CopyTo(mhia, 20);
        return mhia;
    }

    private static byte[] List(string id, byte[][] items)
    {
        // For list records the third value is the item count, not a size (read back from mhlt + 8
        // below).
        return Header(id, 0x5C, items.Length).Concat(items.SelectMany(i => i)).ToArray();
    }

    private static byte[] DataSet(DataSetType type, byte[] child)
    {
        return Header("mhsd", 0x60, 0x60 + child.Length, (int)type).Concat(child).ToArray();
    }

    /// <summary>A database: tracks, an empty playlist list, albums, artists.</summary>
    private static byte[] Database(byte[][] tracks, byte[][] albums)
    {
        // The artist set reuses the album items, which is why the pids come back twice.
        byte[][] sets =
        {
            DataSet(DataSetType.Tracks, List("mhlt", tracks)),
            DataSet(DataSetType.Playlists, List("mhlp", new byte[0][])),
            DataSet(DataSetType.Albums, List("mhla", albums)),
            DataSet(DataSetType.Artists, List("mhla", albums)),
        };
        byte[] body = sets.SelectMany(s => s).ToArray();
        byte[] mhbd = Header("mhbd", 0xBC, 0xBC + body.Length, 1, 0x19, sets.Length);
        // Read back through GetDatabaseId.
        BitConverter.GetBytes(0x1122334455667788L).CopyTo(mhbd, 24);
        return mhbd.Concat(body).ToArray();
    }

    private static IPod LoadedIPod(TestPhone phone, byte[] database)
    {
        iPhoneDevice device = phone.Connect();
        string path = phone.MediaPath(device.iPath.iTunesDB);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, database);
        // true builds a new instance for the device. false returns the one already made, as
        // checked below.
        IPod iPod = IPod.Instance(device, true);
        iPod.ITunesDB.Parse();
        return iPod;
    }

    [Fact]
    public void S1_TheMusicDatabaseLoadsItsTracksAlbumsAndArtists()
    {
        TestHome.Ensure();
        using (TestPhone phone = OldPhone())
        {
            byte[] database = Database(
                new[] { Track(7, 1001, 4000000, 215000, MediaType.Audio), Track(9, 1002, 9000000, 1800000, MediaType.Podcast) },
                new[] { Album(4, 501), Album(6, 502) });
            IPod iPod = LoadedIPod(phone, database);

            Assert.Same(iPod, IPod.Instance(phone.Device, false));
            Assert.Equal(0x1122334455667788L, iPod.ITunesDB.GetDatabaseId());
            Track[] tracks = iPod.Tracks.Items.ToArray();
            Assert.Equal(new[] { 7, 9 }, tracks.Select(t => t.Id));
            Assert.Equal(new[] { 1001L, 1002L }, tracks.Select(t => t.DBId));
            Assert.Equal(new[] { "00:03:35", "00:30:00" }, tracks.Select(t => t.Length.ToString()));
            Assert.Equal(9000000u, tracks[1].FileSize.ByteCount);
            Assert.Equal(3, tracks[0].Rating.StarRating);
            Assert.Equal(MediaType.Podcast, tracks[1].MediaType);
            Assert.Same(tracks[0], iPod.Tracks.FindByDBId(1001));
            Assert.Equal(tracks, iPod.Tracks.BindingList);
            Assert.Empty(iPod.Playlists);
            List<long> pids = new List<long>();
            foreach (AlbumListItem album in iPod.AlbumList)
                pids.Add(album.Pid);
            foreach (ArtistListItem artist in iPod.ArtistList)
                pids.Add(artist.Pid);
            Assert.Equal(new[] { 501L, 502L, 501L, 502L }, pids);
            // The sort index of the last album item read, also the largest (4, 6).
            Assert.Equal(6, iPod.SortIndex);
            iPod.AssertIsWritable();
            // The database as first read is kept beside it on the phone.
            Assert.Equal(database, File.ReadAllBytes(phone.MediaPath(phone.Device.iPath.iTunesDB + ".SharePod")));
        }
    }

    [Fact]
    public void S1_ReadingStopsAtAStringRecordWhoseIdIsHidden()
    {
        TestHome.Ensure();
        using (TestPhone phone = OldPhone())
        {
            byte[] database = Database(
                new[] { Track(7, 1001, 4000000, 215000, MediaType.Audio), Track(9, 1002, 9000000, 1800000, MediaType.Audio, Title("Sea")) },
                new[] { Album(4, 501) });
            IPod iPod = LoadedIPod(phone, database);

            // The record id BaseRecord checks is a hidden string: the track before the first string
            // record loads, the rest of the database does not, and it may not be written.
            Assert.Equal(new[] { 7 }, iPod.Tracks.Items.Select(t => t.Id));
            // The loop body must never run.
            foreach (AlbumListItem album in iPod.AlbumList)
                Assert.Fail("no album loads after the failure");
            Assert.Throws<UnsupportedITunesVersionException>(() => iPod.AssertIsWritable());
            // Saving it fails to the caller and leaves the file as it was.
            Assert.Throws<UnsupportedITunesVersionException>(() => iPod.ITunesDB.Save());
            // A failed save leaves the file byte for byte as it was.
            Assert.Equal(database, File.ReadAllBytes(phone.MediaPath(phone.Device.iPath.iTunesDB)));
        }
    }

    [Fact]
    public void S3_TracksAreAddedToTheListAndAPlaylistRemovedAndTheDatabaseSaved()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = OldPhone())
        {
            byte[] database = Database(new[] { Track(7, 1001, 4000000, 215000, MediaType.Audio) }, new byte[0][]);
            IPod iPod = LoadedIPod(phone, database);
            // The database holds no playlists, so a master list is made before tracks are added.
            Playlist master = new Playlist(iPod) { IsMaster = true };
            iPod.Playlists.Add(master, OperationType.Add);
            Playlist road = new Playlist(iPod);
            road.Name = "Road";
            iPod.Playlists.Add(road, OperationType.Add);

            List<Track> added = new List<Track>();
            foreach (string mp3 in new[] { LocalStoresTests.WriteMp3(dir, "sea.mp3", "Sea", "Ann", 2019, 3), LocalStoresTests.WriteMp3(dir, "hill.mp3", "Hill", "Ben", 2020, 4) })
            {
                Track track = new Track(iPod);
                track.InitWithNewTrackData(iPod, new NewTrack(new Mp3Info(mp3, true)));
                iPod.Tracks.Add(track, OperationType.Add);
                master.Add(track, -1, true);
                road.AddTrack(track);
                added.Add(track);
            }

            Assert.Equal(new[] { "Sea", "Hill" }, added.Select(t => t.Title));
            Assert.Equal(new[] { "Ann", "Ben" }, added.Select(t => t.Artist));
            // New ids continue after the highest existing id, 7.
            Assert.Equal(new[] { 8, 9 }, added.Select(t => t.Id));
            // Backslash paths into folders F00 to F49, named with four capital letters.
            Assert.All(added, t => Assert.Matches(@"^\\iTunes_Control\\Music\\F[0-4]\d\\[A-Z]{4}\.mp3$", t.FilePath));
            Assert.All(added, t => Assert.Equal("MPEG audio file", t.FileTypeDescription));
            Assert.All(added, t => Assert.Equal(MediaType.Audio, t.MediaType));
            Assert.True(added[0].Length.MilliSeconds > 0);
            Assert.Equal(added, road.Tracks);
            Assert.Equal("Road", road.Name);

            Track hill = added[1];
            road.RemoveTrack(hill, false);
            master.RemoveTrack(hill, true);
            iPod.Tracks.Add(hill, OperationType.Del);
            Assert.Equal(new[] { added[0] }, road.Tracks);
            Assert.DoesNotContain(hill, iPod.Tracks.BindingList);

            iPod.ITunesDB.Save();

            string saved = phone.MediaPath(phone.Device.iPath.iTunesDB);
            // The .bak file holds the database as it was before this save.
            Assert.Equal(database, File.ReadAllBytes(saved + ".bak"));
            byte[] written = File.ReadAllBytes(saved);
            Assert.Equal("mhbd", Encoding.ASCII.GetString(written, 0, 4));
            // The total size at offset 8 matches the file's length.
            Assert.Equal(written.Length, BitConverter.ToInt32(written, 8));
            int mhlt = IndexOf(written, "mhlt");
            // Track 7 plus "Sea". The removed "Hill" is not written.
            Assert.Equal(2, BitConverter.ToInt32(written, mhlt + 8));
            // The first track follows the 0x5C-byte list header, with its id at 16 and its rating
            // byte at 31.
            Assert.Equal(7, BitConverter.ToInt32(written, mhlt + 0x5C + 16));
            Assert.Equal(60, written[mhlt + 0x5C + 31]);

            // The string and playlist records are written with the hidden ids' tokens where their
            // four-character ids belong, so the saved database reads back only up to them.
            Assert.True(IndexOf(written, "#2556") > 0);
            IPod reread = IPod.Instance(phone.Device, true);
            reread.ITunesDB.Parse();
            // Only the track before the first string record reads back.
            Assert.Equal(new[] { 7 }, reread.Tracks.Items.Select(t => t.Id));
            Assert.Throws<UnsupportedITunesVersionException>(() => reread.AssertIsWritable());
        }
    }

    private static int IndexOf(byte[] data, string id)
    {
        byte[] pattern = Encoding.ASCII.GetBytes(id);
        for (int i = 0; i + pattern.Length <= data.Length; i++)
        {
            if (data.Skip(i).Take(pattern.Length).SequenceEqual(pattern))
                return i;
        }
        return -1;
    }
}
