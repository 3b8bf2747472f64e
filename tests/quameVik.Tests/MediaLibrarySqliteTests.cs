using System.Data;
using System.Data.SQLite;
using System.Data.SQLite3;
using System.IO;
using System.Linq;
using SharePodLib.Parsers.iTunesCDB;
using Xunit;

// The SQLite layer under the media library readers: SQLiteClass3 over System.Data.SQLite (its native
// e_sqlite3 mapped to libsqlite3) and the clean_all_metadata function the 8.x queries call.
public class MediaLibrarySqliteTests
{
    [Fact]
    public void Reads_a_media_library_through_clean_all_metadata()
    {
        string[] files = MediaLibraryFixtures.Build(TestHome.NewTempFolder(), 840);
        SQLiteConnection conn = SQLiteClass3.CreateConnectionFromFile(files[0]);
        Assert.NotNull(conn);
        CleanAllMetadataFunction.Register(conn);

        DataTable artists = SQLiteClass3.ExecuteSQL("select clean_all_metadata(trim(artist)) as artist from item_artist order by item_artist_pid", conn);
        Assert.Equal(MediaLibraryFixtures.Tracks.Select(t => t.Artist), artists.Rows.Cast<DataRow>().Select(r => (string)r["artist"]));
        Assert.Null(SQLiteClass3.ExecuteSQL("select clean_all_metadata(trim(artist)) from no_such_table", conn));
        conn.Close();
    }
}
