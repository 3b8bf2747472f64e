using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using System.Text;
using Claunia.PropertyList;
using quameVik.Device;
using SharePodLib;
using SharePodLib.Exceptions;
using SharePodLib.IPodDevice.FileSystems;
using SharePodLib.Parsers.Artwork;
using SharePodLib.Parsers.iTunesDB;
using MonoMac.AppKit;
using Xunit;

/// <summary>
/// S4 (track artwork: ArtworkDB and .ithmb), S5 (the photo library of iOS 5, 7 and 8) and S9's IDeviceInfo, on the
/// stand-in's phone folder.
/// </summary>
public class ArtworkAndPhotoTests
{
    /// <summary>
    /// Every other value stays as TestPhone.DefaultValues gives it, so the tests differ only in
    /// model and firmware.
    /// </summary>
    private static TestPhone Phone(string productType, string version)
    {
        Dictionary<string, object> values = TestPhone.DefaultValues();
        values["ProductType"] = productType;
        values["ProductVersion"] = version;
        return new TestPhone(values);
    }

    /// <summary>A picture, its left half red and its right half blue, as a PNG file.</summary>
    private static string DrawPicture(string dir, int width, int height)
    {
        string file = Path.Combine(dir, "cover.png");
        using (Bitmap bmp = new Bitmap(width, height))
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.FillRectangle(Brushes.Red, 0, 0, width / 2, height);
            // width - width / 2 takes the odd column an odd width leaves, so no column stays
            // unpainted: 121 wide gives halves of 60 and 61.
            g.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
            bmp.Save(file, ImageFormat.Png);
        }
        return file;
    }

    private static int Pixel(byte[] data, int offset, int index)
    {
        // Two bytes a pixel, in the machine's byte order. For example, index 160 * 320 + 20 =
        // 51220 is row 160, column 20 of a 320-wide picture.
        return BitConverter.ToUInt16(data, offset + 2 * index);
    }

    [Fact]
    public void S4_TrackArtworkIsWrittenInTheDevicesFormatsToTheArtworkDBAndItsThumbnailFiles()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = Phone("iPhone1,2", "2.2.1"))
        {
            iPhoneDevice device = phone.Connect();
            IPod iPod = IPod.Instance(device, true);
            string cover = DrawPicture(dir, 300, 300);
            Track first = new Track(iPod);
            first.SetArtwork(cover);
            // The same cover on a second track still gets its own artwork entry (ids 100 and 101)
            // and a second block in each .ithmb.
            Track second = new Track(iPod);
            second.SetArtwork(cover);

            int[] ids = iPod.DeviceInfo.ArtworkFormats.Select(f => f.FormatId).ToArray();
            Assert.Equal(new[] { 3001, 3002, 3005, 3006, 3007 }, ids);
            Assert.Equal(new uint[] { 100, 101 }, new[] { first.ArtworkIdLink, second.ArtworkIdLink });
            Assert.Equal(ids, first.Artwork.Formats.Select(f => f.FormatId));
            Assert.True(first.HasArtwork);

            string folder = phone.MediaPath(device.iPath.iTunesControlFolder + "/Artwork");
            byte[] db = File.ReadAllBytes(Path.Combine(folder, "ArtworkDB"));
            Assert.Equal("mhfd", Encoding.ASCII.GetString(db, 0, 4));
            // Offset 8 holds the whole file's length.
            Assert.Equal(db.Length, BitConverter.ToInt32(db, 8));
            // Offset 28 holds the next free id: after 100 and 101, 102.
            Assert.Equal(102, BitConverter.ToInt32(db, 28));
            foreach (SupportedArtworkFormat format in iPod.DeviceInfo.ArtworkFormats)
            {
                // One block of the format's size a picture, the second after the first.
                byte[] ithmb = File.ReadAllBytes(Path.Combine(folder, "F" + format.FormatId + "_1.ithmb"));
                Assert.Equal(2 * format.IThmbBlockSize, ithmb.Length);
                IPodImageFormat written = second.Artwork.Formats.Single(f => f.FormatId == format.FormatId);
                Assert.Equal(":F" + format.FormatId + "_1.ithmb", written.FileName);
                // The second track's picture starts one block in.
                Assert.Equal(format.IThmbBlockSize, written.IThmbOffset);
                Assert.Equal(format.AppleWidth, written.Width);
            }

            // 320x320 in rows of 16-bit RGB 5-5-5: red on the left, blue on the right.
            byte[] big = File.ReadAllBytes(Path.Combine(folder, "F3005_1.ithmb"));
            Assert.Equal(0x7C00, Pixel(big, 0, 160 * 320 + 20));
            Assert.Equal(0x001F, Pixel(big, 0, 160 * 320 + 300));
            // 256x256 in quarters (top left, bottom left, top right, bottom right), each laid out the same way: the
            // last quarter of the first quarter starts at (64, 64), red; of the second at (64, 192), red; of the
            // third at (192, 64), blue.
            byte[] rec = File.ReadAllBytes(Path.Combine(folder, "F3001_1.ithmb"));
            // A quarter is 16384 pixels. 3 * quarter / 4 = 12288 is where that quarter's own last
            // quarter begins.
            int quarter = 128 * 128;
            Assert.Equal(0x7C00, Pixel(rec, 0, 3 * quarter / 4));
            Assert.Equal(0x7C00, Pixel(rec, 0, quarter + 3 * quarter / 4));
            Assert.Equal(0x001F, Pixel(rec, 0, 2 * quarter + 3 * quarter / 4));

            // Read back: the database reads up to the first mhod, whose id is hidden (BaseRecord 2556); the ids read
            // go on from the header's next id, and a database not read whole is not written.
            IPod reread = IPod.Instance(device, true);
            Assert.False(reread.ArtworkDB.IsCompatible);
            Assert.Equal(102u, reread.UniqueDB.PeekNextIrivaId());
            Assert.Throws<UnsupportedITunesVersionException>(() => new Track(reread).SetArtwork(cover));
            Assert.Equal(db, File.ReadAllBytes(Path.Combine(folder, "ArtworkDB")));
        }
    }

    [Fact]
    public void S4_AnArtworkDBWithAnAlbumIsReadWholeAndArtworkIsAdded()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = Phone("iPhone1,2", "2.2.1"))
        {
            iPhoneDevice device = phone.Connect();
            string folder = phone.MediaPath(device.iPath.iTunesControlFolder + "/Artwork");
            Directory.CreateDirectory(folder);
            // mhfd, then the album list only (mhsd type 2): mhla holding one mhba without strings or items.
            using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(folder, "ArtworkDB"))))
            {
                // The last header field, at offset 28, is the next id, 100, which the artwork
                // added below takes. Offset 8 is left 0 here, and the database is still read
                // whole.
                w.Write("mhfd".ToCharArray()); w.Write(32); w.Write(0); w.Write(0); w.Write(2); w.Write(1); w.Write(0); w.Write(100);
                w.Write("mhsd".ToCharArray()); w.Write(16); w.Write(60); w.Write(2);
                w.Write("mhla".ToCharArray()); w.Write(12); w.Write(1);
                w.Write("mhba".ToCharArray()); w.Write(32); w.Write(32); w.Write(new byte[24]);
            }
            IPod iPod = IPod.Instance(device, true);
            Assert.True(iPod.ArtworkDB.IsCompatible);
            Track track = new Track(iPod);
            track.SetArtwork(DrawPicture(dir, 300, 300));
            Assert.Equal(100u, track.ArtworkIdLink);
        }
    }

    /// <summary>
    /// Every column the table carries, though the rows below fill only some; the rest stay null.
    /// </summary>
    private const string AssetColumns = "Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZAUDIOTYPE, ZDEPTHSTATE, ZDISCRETIONARY, ZDURATION, ZFLAGS, ZHEIGHT, " +
        "ZIMPORTEDBY, ZIMPORTSESSIONID, ZKIND, ZMEDIAGROUPUUID, ZORIENTATION, ZRATING, ZTHUMBNAILGROUP, ZTRASHEDSTATE, ZUNIFORMTYPEIDENTIFIER, " +
        "ZVIDEODEINTERLACESTATE, ZVIDEOFRAMERATE, ZVIDEOTYPE, ZVISIBILITYSTATE, ZWIDTH, ZADDITIONALATTRIBUTES, ZADDEDDATE, ZMODIFICATIONDATE, " +
        "ZLASTSHAREDDATE, ZDIRECTORY, ZFILENAME, ZTITLE, ZORIGINALFILENAME, ZPREFERREDASSETVARIANT, ZUTICONFORMATIONIDENTIFIER, ZMEDIALOCATIONDATA, " +
        "ZUUID, ZDATECREATED, ZSORTTOKEN, ZTHUMBNAILINDEX, ZSAVEDASSETTYPE, ZGOOFYSTATE, ZTRASHEDDATE, ZHIDDEN, ZKINDSUBTYPE, ZAVALANCHEPICKTYPE, " +
        "ZCAMERACAPTUREDEVICE, ZPLAYBACKVARIATION";
    private const string AttributeColumns = "Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZMASTERFINGERPRINTSTYLE, ZTRASHEDSTATE, ZALTERNATESTORETOC, " +
        "ZAVALANCHEHASHONLY, ZHIGHFRAMERATESTORETYPE, ZORIGINATINGASSETSTATE, ZBASEMASTERFINGERPRINT, ZCPLDERIVATIVEOPTIONS, ZCANCELBEHAVIOR, " +
        "ZDESTROYFLAGS, ZAVALANCHEPICKTYPE, ZINTERNALPLAYBACKVARIATION, ZSTYLETYPE, ZAVALANCHEKIND, ZINTERNALRESOURCEGENERATIONSTATE, " +
        "ZSUGGESTEDASSETDELETIONTYPE, ZMASTERFINGERPRINTVERSION, ZCURRENTDERIVATIVEOPTIONS, ZFOLLOWUPVARIATION, ZVIDEOCPDURATIONVALUE, " +
        "ZVIDEOFRAMERATEVALUE, ZCPLMASTERFINGERPRINTVERSIONKEY, ZEXIFTIMESTAMPSTRING, ZLASTINSERTEDSTYLEUUID, ZROLLINGATTRIBUTION, ZBURSTUUID, " +
        "ZCPLMASTERFINGERPRINTKEY, ZCYAN, ZFLAGS, ZHEIGHT, ZMASTERDATALENGTH, ZMASTERHEIGHT, ZMASTERWIDTH, ZORIENTATION, ZWIDTH, ZASSET, " +
        "ZEDITINGSTYLE, ZORIGINALASSETONDISKDATELENGTH, ZORIGINALDURATION, ZFILENAME, ZORIGINALDIRECTORY, ZORIGINALFILESIZE, ZORIGINALFILENAME";

    /// <summary>The thumbnail format each phone below reads (PhotoThumbs' default) and its file.</summary>
    private static SupportedArtworkFormat ThumbFormat(int version, out string file)
    {
        // For 5.1.1, 7.1.2 and 8.1 this picks 3141, 3303 and 3305. Below 700 the file is named by
        // the format's size, and from 700 by its id.
        SupportedArtworkFormat format = new SupportedArtworkFormat(version < 700 ? 3141u : version < 800 ? 3303u : 3305u);
        file = version < 700 ? string.Format("Thumbs/JPEGFullSizePhoto[{0}x{1}].ithmb", format.CreateWidth, format.CreateHeight)
            : string.Format("Thumbs/F4031_1.F{0}.ithmb", format.FormatId);
        return format;
    }

    private static byte[] Uuid(int id)
    {
        // Only the last byte is set, so ids up to 255 give distinct UUIDs. 1 and 2 are the
        // albums', 11 to 13 the photos'.
        byte[] uuid = new byte[16];
        uuid[15] = (byte)id;
        return uuid;
    }

    /// <summary>
    /// Photos.sqlite as the readers and Save read and write it: the tables Save writes (GenericAlbum, GenericAsset,
    /// AdditionalAssetAttributes, the members _X_Albums_X_Assets, the album list rows _X_Albums, Z_PRIMARYKEY), the
    /// thumbnail index (_X_Files, Z_5ASSET), for 5.x the views _X_Assets and _X_Albums its reader reads, for 8.x the
    /// album list tables of 8.0. The library (album 1) holds the three photos, "Trip" (album 2) the first two; each
    /// photo has a thumbnail, record n of the thumbnail file filled with one colour.
    /// </summary>
    private static void BuildPhotos(TestPhone phone, int version)
    {
        string db = phone.MediaPath("/PhotoData/Photos.sqlite");
        Directory.CreateDirectory(Path.GetDirectoryName(db));
        // The asset entity number names the album table's Z_nnASSETS column and fills each asset's
        // Z_ENT.
        int assetEnt = version < 700 ? 12 : 15;
        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
        {
            conn.Open();
            // Album 1 (kind 5, empty title) and album 2, "Trip", have ZCACHEDCOUNT 3 and 2,
            // matching their members. Z_PRIMARYKEY's Z_MAX is each table's highest Z_PK.
            // Z_FOK_ASSETS orders an album's photos: 2048, 3072, 4096.
            List<string> sql = new List<string>
            {
                "CREATE TABLE GenericAlbum (Z_PK INTEGER PRIMARY KEY, Z_ENT, Z_OPT, ZOPT, ZVISIBILITYSTATE, ZCOUNTCONTAINEDASSETS, " +
                    "ZCOUNTCONTAINEDVIDEOASSETS, ZKIND, Z_REFENDASSETS, Z_" + assetEnt + "ASSETS, ZTITLE, ZUUID, ZCACHEDCOUNT, ZTRASHEDSTATE, ZHIDDEN, ZTRASHEDDATE)",
                "CREATE TABLE GenericAsset (" + AssetColumns + ")",
                "CREATE TABLE AdditionalAssetAttributes (" + AttributeColumns + ")",
                "CREATE TABLE _X_Albums_X_Assets (Z_1ALBUM, Z_12ASSETS, Z_FOK_ASSETS)",
                "CREATE TABLE _X_Albums_X_Album (Z_FOK_ALBUM)",
                "INSERT INTO _X_Albums_X_Album VALUES (1)",
                "CREATE TABLE _X_Files (Z_PK INTEGER PRIMARY KEY, ZDIRECTORY, ZFILENAME)",
                "CREATE TABLE Z_5ASSET (Z_5THUMBNAILINDEX, Z_5THUMBNAILATFFSETINDEX, Z_5THUMBNAILVARIANT)",
                "CREATE TABLE Z_PRIMARYKEY (Z_ENT, ZNAME, Z_MAX)",
                "INSERT INTO Z_PRIMARYKEY VALUES (1, 'AdditionalAssetAttributes', 3), (6, 'GenericAlbum', 2), (12, 'GenericAsset', 3)",
                "INSERT INTO GenericAlbum (Z_PK, Z_ENT, Z_OPT, ZKIND, ZTITLE, ZUUID, ZCACHEDCOUNT, ZTRASHEDSTATE, ZHIDDEN) VALUES " +
                    "(1, 5, 1, 5, '', @u1, 3, 0, 0), (2, 6, 1, 2, 'Trip', @u2, 2, 0, 0)",
                "INSERT INTO _X_Albums_X_Assets VALUES (1, 1, 2048), (1, 2, 3072), (1, 3, 4096), (2, 1, 2048), (2, 2, 3072)",
            };
            if (version < 700)
            {
                // The 5.x reader reads assets through this view: each asset with its file size
                // from AdditionalAssetAttributes, and its thumbnail index under the column name
                // Z_5THUMBNAILATFFSETINDEX.
                sql.Add("CREATE VIEW _X_Assets AS SELECT A.*, B.ZORIGINALFILESIZE, A.ZTHUMBNAILINDEX AS Z_5THUMBNAILATFFSETINDEX " +
                    "FROM GenericAsset AS A LEFT JOIN AdditionalAssetAttributes AS B ON B.Z_PK = A.ZADDITIONALATTRIBUTES");
                sql.Add("CREATE TABLE _X_AlbumOrder (Z_PK, Z_1ALBUM, Z_Nk1ALBUM)");
                sql.Add("CREATE VIEW _X_Albums AS SELECT G.Z_PK, G.Z_ENT, G.Z_OPT, G.ZTITLE, G.ZCOUNTCONTAINEDASSETS, G.ZUUID, " +
                    "M.Z_12ASSETS AS Z_FOK_ASSETS, G.Z_PK AS Z_1ALBUM, NULL AS Z_Nk1ALBUM FROM GenericAlbum AS G " +
                    "LEFT JOIN _X_Albums_X_Assets AS M ON M.Z_1ALBUM = G.Z_PK ORDER BY G.Z_PK, M.Z_FOK_ASSETS");
                // Inserts into the view land in _X_AlbumOrder, so album list rows can be written
                // on 5.x as on later versions, where _X_Albums is a table.
                sql.Add("CREATE TRIGGER _X_Albums_Insert INSTEAD OF INSERT ON _X_Albums BEGIN " +
                    "INSERT INTO _X_AlbumOrder VALUES (NEW.Z_PK, NEW.Z_1ALBUM, NEW.Z_Nk1ALBUM); END");
            }
            else
            {
                sql.Add("CREATE TABLE _X_Albums (Z_PK, Z_1ALBUM, Z_Nk1ALBUM)");
            }
            if (version >= 800)
            {
                sql.Add("CREATE TABLE _X_AlbumLists_800 (Z_PK INTEGER PRIMARY KEY)");
                sql.Add("INSERT INTO _X_AlbumLists_800 VALUES (1)");
                sql.Add("CREATE TABLE _X_AlbumLists_800_X_Albums (Z_ALBUMLISTS, Z_ALBUMS, Z_FOK_ALBUMS)");
                // The library is listed first (1024), then Trip (2048).
                sql.Add("INSERT INTO _X_AlbumLists_800_X_Albums VALUES (1, 1, 1024), (1, 2, 2048)");
            }
            for (int i = 1; i <= 3; i++)
            {
                // Photo i (1 to 3) is IMG_010i.JPG at 640x480, with UUID id 10 + i and thumbnail
                // record i - 1.
                sql.Add(string.Format("INSERT INTO GenericAsset (Z_PK, Z_ENT, ZDIRECTORY, ZFILENAME, ZTITLE, ZWIDTH, ZHEIGHT, ZADDITIONALATTRIBUTES, " +
                    "ZUNIFORMTYPEIDENTIFIER, ZKIND, ZSAVEDASSETTYPE, ZUUID, ZTHUMBNAILINDEX, ZDATECREATED, ZMODIFICATIONDATE, ZSORTTOKEN, ZTRASHEDSTATE, ZHIDDEN) " +
                    "VALUES ({0}, {1}, 'DCIM/100APPLE', 'IMG_010{0}.JPG', 'IMG_010{0}', 640, 480, {0}, 'public.jpeg', 6, 6, @u{2}, {3}, 400000000, 400000000, 400000000, 0, 0)",
                    i, assetEnt, 10 + i, i - 1));
                // Original file sizes 1000, 2000 and 3000.
                sql.Add(string.Format("INSERT INTO AdditionalAssetAttributes (Z_PK, ZASSET, ZORIGINALFILESIZE) VALUES ({0}, {0}, {1})", i, 1000 * i));
                sql.Add(string.Format("INSERT INTO _X_Files VALUES ({0}, 'DCIM/100APPLE', 'IMG_010{0}.JPG')", i));
                sql.Add(string.Format("INSERT INTO Z_5ASSET VALUES ({0}, {1}, 0)", i, i - 1));
            }
            foreach (string statement in sql)
            {
                using (SQLiteCommand command = new SQLiteCommand(statement, conn))
                {
                    // Every statement is given all five UUID parameters, whether it names them or
                    // not.
                    foreach (int id in new[] { 1, 2, 11, 12, 13 })
                        command.Parameters.AddWithValue("@u" + id, Uuid(id));
                    command.ExecuteNonQuery();
                }
            }
        }
        string thumbs;
        SupportedArtworkFormat format = ThumbFormat(version, out thumbs);
        // Each record is one block followed by 28 bytes left zero, so record n starts at n *
        // (block + 28).
        byte[] data = new byte[3 * (format.IThmbBlockSize + 28)];
        ushort[] colours = { 0x7C00, 0x03E0, 0x001F };
        for (int n = 0; n < 3; n++)
            for (int at = n * (format.IThmbBlockSize + 28); at < n * (format.IThmbBlockSize + 28) + format.IThmbBlockSize; at += 2)
                BitConverter.GetBytes(colours[n]).CopyTo(data, at);
        Directory.CreateDirectory(Path.GetDirectoryName(phone.MediaPath(thumbs)));
        File.WriteAllBytes(phone.MediaPath(thumbs), data);
    }

    [Theory]
    [InlineData("iPhone3,1", "5.1.1")]
    [InlineData("iPhone5,1", "7.1.2")]
    [InlineData("iPad3,1", "8.1")]
    public void S5_ThePhotoLibraryLoadsAndAnAlbumAndAPhotoAddedAndAPhotoRemovedAreSaved(string productType, string firmware)
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        using (TestPhone phone = Phone(productType, firmware))
        {
            iPhoneDevice device = phone.Connect();
            BuildPhotos(phone, device.VersionNumber);
            ISqlitePhotoDB photos = SqlitePhotoDBHelper.InstancePhotoDB(device, true);

            AlbumItem trip = photos.Albums.Single(a => a.Title == "Trip");
            AlbumItem library = photos.Albums.Single(a => a.IsMaster);
            Assert.Equal(2, photos.Albums.Count);
            // Trip lists photos 1 and 2, in Z_FOK_ASSETS order.
            Assert.Equal(new[] { "/DCIM/100APPLE/IMG_0101.JPG", "/DCIM/100APPLE/IMG_0102.JPG" }, photos.GetItems(trip).Select(p => p.FilePathOnPhone));
            Assert.Equal(3, photos.GetItems(library).Count);
            Assert.Equal(new[] { 640, 480 }, new[] { photos.GetItems(trip)[0].Width, photos.GetItems(trip)[0].Height });
            string thumbs;
            SupportedArtworkFormat format = ThumbFormat(device.VersionNumber, out thumbs);
            // IMG_0102 is photo 2, which has thumbnail record 1.
            NSImage thumbnail = photos.GetThumbnailOfNSImage("/DCIM/100APPLE/IMG_0102.JPG");
            Assert.NotNull(thumbnail);
            Assert.Equal(format.AppleWidth, (int)thumbnail.Size.Width);
            // A path with no asset gives null, not an exception.
            Assert.Null(photos.GetThumbnailOfNSImage("/DCIM/100APPLE/IMG_0999.JPG"));

            AlbumItem beach = photos.AddFolder("Beach");
            PhotoItem added = photos.AddPhoto(DrawPicture(dir, 120, 90), beach, new Size(75, 75));
            // The photo's size comes from the file: 120x90, not the 75x75 passed in.
            Assert.Equal(new[] { 120, 90 }, new[] { added.Width, added.Height });
            // Taken in the southern and western hemispheres: both coordinates negative.
            added.Latitude = -33.9;
            added.Longitude = -58.4;
            // Removes IMG_0102 from Trip.
            photos.RemovePhoto(photos.GetItems(trip)[1]);
            Assert.True(photos.Save());
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + phone.MediaPath("/PhotoData/Photos.sqlite")))
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM GenericAsset WHERE ZMEDIALOCATIONDATA IS NOT NULL", conn))
            {
                conn.Open();
                // None of the built rows set ZMEDIALOCATIONDATA, so the one row found is the added
                // photo.
                Assert.Equal(1L, (long)command.ExecuteScalar());
            }

            ISqlitePhotoDB reread = SqlitePhotoDBHelper.InstancePhotoDB(device, true);
            // Passing true gives a new instance, read from the saved file.
            Assert.NotSame(photos, reread);
            Assert.Equal(new[] { "Beach", "Trip" }, reread.Albums.Where(a => !a.IsMaster).Select(a => a.Title).OrderBy(t => t));
            Assert.Equal(new[] { "/DCIM/100APPLE/IMG_0101.JPG" }, reread.GetItems(reread.Albums.Single(a => a.Title == "Trip")).Select(p => p.FilePathOnPhone));
            PhotoItem back = reread.GetItems(reread.Albums.Single(a => a.Title == "Beach")).Single();
            Assert.Equal(added.FilePathOnPhone, back.FilePathOnPhone);
            Assert.Equal(new[] { 120, 90 }, new[] { back.Width, back.Height });
            reread.Dispose();
        }
    }

    [Fact]
    public void S5_The4xPhotoLibraryLoadsWithAnAlbumOfTwoPhotos()
    {
        TestHome.Ensure();
        using (TestPhone phone = Phone("iPhone3,1", "4.3.3"))
        {
            iPhoneDevice device = phone.Connect();
            string db = phone.MediaPath("/PhotoData/Photos.sqlite");
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(db), "Thumbnails"));
            File.WriteAllBytes(phone.MediaPath("/PhotoData/Thumbnails/79x79.ithmb"), new byte[16]);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            using (SQLiteCommand command = new SQLiteCommand("CREATE TABLE album (album_pid, media_type, location, location_kind_id); " +
                "CREATE TABLE item (album_pid, image_library_key); CREATE TABLE image_library (key, relative_path); " +
                "INSERT INTO album VALUES (1, 1, 5, 3); INSERT INTO item VALUES (1, 1), (1, 2); " +
                "INSERT INTO image_library VALUES (1, 'DCIM/100APPLE/IMG_0001.JPG'), (2, 'DCIM/100APPLE/IMG_0002.JPG')", conn))
            {
                conn.Open();
                command.ExecuteNonQuery();
            }
            // The LEFT JOINs give the album once per photo: one key, read twice.
            ISqlitePhotoDB photos = SqlitePhotoDBHelper.Create(device);
            Assert.True(photos.Reload());
            photos.Dispose();
        }
    }

    [Fact]
    public void S5_SyncStopsAtTheSyncRequestWhoseHostInfoNeedsTheHiddenITunesVersion()
    {
        TestHome.Ensure();
        string dir = TestHome.NewTempFolder();
        Dictionary<string, object> values = TestPhone.DefaultValues();
        values["ProductType"] = "iPhone5,1";
        values["ProductVersion"] = "7.1.2";
        // A UDID of its own: the AirTrafficHost connection finds its phone by it.
        values["UniqueDeviceID"] = Guid.NewGuid().ToString("N");
        using (TestPhone phone = new TestPhone(values))
        {
            iPhoneDevice device = phone.Connect();
            BuildPhotos(phone, device.VersionNumber);
            ISqlitePhotoDB photos = SqlitePhotoDBHelper.InstancePhotoDB(device, true);
            PhotoItem added = photos.AddPhoto(DrawPicture(dir, 120, 90), photos.AddFolder("Beach"), new Size(75, 75));
            // The phone: ready for sync, then it asks for the photo's data, then it ends the session.
            NSDictionary Message(string command, NSDictionary payload) => new NSDictionary { { "Command", command }, { "MessagePayload", payload } };
            // ApplicationSINF carries the added photo's UUID string, the id the phone asks for.
            NSArray inbox = new NSArray(
                Message("DeviceFamilyChanged", new NSDictionary { { "SyncBackupKeyBagInfo", new NSDictionary() }, { "SyncMediaSyncStateInfo", new NSDictionary() } }),
                Message("GetAppBackupAssetsMessage", new NSDictionary { { "GetAppBackupAssetsMessage",
                    new NSDictionary { { "PhotoData", new NSArray(new NSDictionary { { "ApplicationSINF", added.UUIDString } }) } } } }),
                Message("GetAppDeltaBackupAssetsMessage", new NSDictionary()));
            string airtraffic = Path.Combine(phone.Folder, "airtraffic");
            Directory.CreateDirectory(airtraffic);
            PropertyListParser.SaveAsXml(inbox, new FileInfo(Path.Combine(airtraffic, "inbox.plist")));

            // The request's host info carries the iTunes version, read from a plist whose path and key are hidden
            // strings: the version is null, and building the host info throws before anything is sent or read.
            Assert.False(photos.Sync());
            Assert.Null(CoreFoundation.iTunesVersion);
            // No log and all three messages still queued: nothing was sent or read.
            Assert.False(File.Exists(Path.Combine(airtraffic, "log.plist")));
            Assert.Equal(3, ((NSArray)PropertyListParser.Parse(Path.Combine(airtraffic, "inbox.plist"))).Count);
            // No sync folder was made, and the photo is still waiting to be added.
            Assert.False(Directory.Exists(phone.MediaPath(device.iPath.PhotosSyncFolder)));
            Assert.Equal(pChangeType.Add, added.Operation);
        }
    }

    private static int[] Ids(List<SupportedArtworkFormat> formats)
    {
        return formats.Select(f => f.FormatId).ToArray();
    }

    private static IPodImageFormat PhotoFormat(uint id)
    {
        // A photo format with only its id set (no image, empty data and file name), which is all
        // CheckPhotoSupportFormat is given here.
        IPodImageFormat format = new IPodImageFormat(false);
        format.SetImage(null, new SupportedArtworkFormat(id), new byte[0], string.Empty);
        return format;
    }

    [Fact]
    public void S9_DeviceInfoNamesTheFormatsOfTheDevicesTypeAndFirmware()
    {
        TestHome.Ensure();
        using (TestPhone phone = Phone("iPhone1,2", "4.0"))
        {
            IDeviceInfo info = new IDeviceInfo(phone.Connect());
            Assert.Equal(IOSDeviceType.iPhone_12_3G, info.DeviceType);
            // The FireWire id is the UDID's first 16 characters.
            Assert.Equal(TestPhone.DefaultValues()["UniqueDeviceID"].ToString().Substring(0, 16), info.FirewireId);
            Assert.Equal(new[] { 3001, 3002, 3005, 3006, 3007 }, Ids(info.ArtworkFormats));
            Assert.Equal(new[] { 3004, 3009, 3011, 4010, 4006 }, Ids(info.PhotoFormats));
            // This type and firmware list no video formats.
            Assert.Empty(info.VideoFormats);
            Assert.True(info.CheckPhotoSupportFormat(PhotoFormat(3011)));
            // 3041 is not listed, and neither is 3071, 30 above it.
            Assert.False(info.CheckPhotoSupportFormat(PhotoFormat(3041)));
        }
        using (TestPhone phone = Phone("iPad2,1", "5.0"))
        {
            IDeviceInfo info = new IDeviceInfo(phone.Connect());
            Assert.Equal(IOSDeviceType.iPad_Gen2, info.DeviceType);
            // The video-only cover 3021 is listed for 4.x only.
            Assert.Equal(new[] { 3005, 3006, 3007, 3013, 3018, 3019, 3020 }, Ids(info.ArtworkFormats));
            Assert.Equal(new[] { 4035, 3041, 4040, 4031, 4032 }, Ids(info.PhotoFormats));
            // The video formats are the photo formats with 3141 added after 3041.
            Assert.Equal(new[] { 4035, 3041, 3141, 4040, 4031, 4032 }, Ids(info.VideoFormats));
            // A listed format 30 above the one asked for counts: 3041 serves 3011.
            Assert.True(info.CheckPhotoSupportFormat(PhotoFormat(3011)));
            // Neither 3004 nor 3034, 30 above it, is listed.
            Assert.False(info.CheckPhotoSupportFormat(PhotoFormat(3004)));
        }
    }
}
