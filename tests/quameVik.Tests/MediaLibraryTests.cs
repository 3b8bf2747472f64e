using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using SharePodLib;
using SharePodLib.Parsers;
using SharePodLib.Parsers.iTunesDB;
using Xunit;

/// <summary>
/// S2: the phone's SQLite media library, read by the reader MusicDatabase picks for the phone's
/// firmware (MediaLibraryFixtures builds each range's library where that reader downloads it).
/// </summary>
public class MediaLibraryTests
{
    /// <summary>sql, if given, is run on the library file of that index before the parse.</summary>
    private static IPod Parsed(TestPhone phone, int file = 0, string sql = null)
    {
        phone.Connect();
        string[] files = MediaLibraryFixtures.Build(phone.MediaPath("/Media"), phone.Device.VersionNumber);
        if (sql != null)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + files[file]))
            {
                conn.Open();
                new SQLiteCommand(sql, conn).ExecuteNonQuery();
            }
        }
        IPod iPod = IPod.Instance(phone.Device, true);
        iPod.ITunesDB.Parse();
        return iPod;
    }

    private static TestPhone Phone(string productVersion)
    {
        Dictionary<string, object> values = TestPhone.DefaultValues();
        values["ProductVersion"] = productVersion;
        return new TestPhone(values);
    }

    /// <summary>
    /// Each range's library also holds the row its reader checks and skips (a location of no
    /// track, a disabled track, a playlist entry of broken packed ids, a track without location):
    /// the three tracks and the playlist's two are all that is read.
    /// </summary>
    [Theory]
    [InlineData("4.3.3")]
    [InlineData("5.1.1")]
    [InlineData("6.1.3")]
    [InlineData("7.0.6")]
    [InlineData("7.1.2")]
    [InlineData("8.3")]
    [InlineData("8.4")]
    [InlineData("10.3.3")]
    public void S2_TheMediaLibraryFillsTracksAndPlaylists(string productVersion)
    {
        TestHome.Ensure();
        using (TestPhone phone = Phone(productVersion))
        {
            IPod iPod = Parsed(phone);

            Track[] tracks = iPod.Tracks.BindingList.OrderBy(t => t.DBId).ToArray();
            Assert.Equal(MediaLibraryFixtures.Tracks.Select(t => new object[] { t.Pid, t.Title, t.Artist, t.Album, t.LengthMs, t.Size }),
                tracks.Select(t => new object[] { t.DBId, t.Title, t.Artist, t.Album, t.Length.MilliSeconds, t.FileSize.ByteCount }));
            Assert.Equal(tracks.Select(t => "F00/F" + t.DBId + ".mp3"), tracks.Select(t => t.FilePath.Replace('\\', '/').Substring(t.FilePath.Length - 12)));
            Assert.All(tracks, t => Assert.Equal(3, t.TrackCount));
            Playlist playlist = Assert.Single(iPod.Playlists, p => p.Id == MediaLibraryFixtures.PlaylistId);
            Assert.Equal(MediaLibraryFixtures.PlaylistName, playlist.Name);
            Assert.Equal(MediaLibraryFixtures.PlaylistPids, playlist.Tracks.Select(t => t.DBId));
        }
    }

    /// <summary>
    /// A row the reader cannot place: 4.x a location whose kind is not in the file-kind table; from
    /// 800 a playlist entry of no playlist (id 0) sorted first, naming a loaded track. The playlists
    /// still load.
    /// </summary>
    [Theory]
    [InlineData("4.3.3", 1, "UPDATE location SET kind_id = 2 WHERE item_pid = 103")]
    [InlineData("8.3", 0, "INSERT INTO base_container_item (base_container_item_pid, base_container_pid, item_pid) VALUES (8999, 0, 101)")]
    [InlineData("10.3.3", 0, "INSERT INTO base_container_item (base_container_item_pid, base_container_pid, item_pid) VALUES (8999, 0, 101)")]
    public void S2_ARowTheReaderCannotPlaceLeavesThePlaylistsLoaded(string productVersion, int file, string sql)
    {
        TestHome.Ensure();
        using (TestPhone phone = Phone(productVersion))
        {
            IPod iPod = Parsed(phone, file, sql);

            Playlist playlist = Assert.Single(iPod.Playlists, p => p.Id == MediaLibraryFixtures.PlaylistId);
            Assert.Equal(MediaLibraryFixtures.PlaylistPids, playlist.Tracks.Select(t => t.DBId));
        }
    }

    /// <summary>
    /// A track with no location: below 840 the 8.x reader leaves it out, from 840 it keeps it,
    /// marked deleted (each range's other checked rows are the ones S2's tracks and playlist leave out).
    /// </summary>
    [Theory]
    [InlineData("8.3", false)]
    [InlineData("8.4", true)]
    public void S2_ATrackWithoutLocationIsLeftOutOrKeptAsDeleted(string productVersion, bool keptAsDeleted)
    {
        TestHome.Ensure();
        using (TestPhone phone = Phone(productVersion))
        {
            IPod iPod = Parsed(phone);

            Track skipped = iPod.Tracks.FindByDBId(MediaLibraryFixtures.SkippedPid);
            Assert.Equal(keptAsDeleted, skipped != null);
            if (keptAsDeleted)
                Assert.Equal(OperationType.Del, skipped.Operation);
            Assert.DoesNotContain(iPod.Tracks.BindingList, t => t.DBId == MediaLibraryFixtures.SkippedPid);
        }
    }
}
