using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using quameVik.Device;
using SharePodLib;
using SharePodLib.Exceptions;
using SharePodLib.IPodDevice.FileSystems;
using SharePodLib.Parsers.Artwork;
using SharePodLib.Parsers.iTunesDB;
using Xunit;

/// <summary>
/// S4 (track artwork: ArtworkDB and .ithmb), S5 (the photo library of iOS 5, 7 and 8) and S9's IDeviceInfo, on the
/// stand-in's phone folder.
/// </summary>
public class ArtworkAndPhotoTests
{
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
            g.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
            bmp.Save(file, ImageFormat.Png);
        }
        return file;
    }

    private static int Pixel(byte[] data, int offset, int index)
    {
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
            Assert.Equal(db.Length, BitConverter.ToInt32(db, 8));
            Assert.Equal(102, BitConverter.ToInt32(db, 28));
            foreach (SupportedArtworkFormat format in iPod.DeviceInfo.ArtworkFormats)
            {
                // One block of the format's size a picture, the second after the first.
                byte[] ithmb = File.ReadAllBytes(Path.Combine(folder, "F" + format.FormatId + "_1.ithmb"));
                Assert.Equal(2 * format.IThmbBlockSize, ithmb.Length);
                IPodImageFormat written = second.Artwork.Formats.Single(f => f.FormatId == format.FormatId);
                Assert.Equal(":F" + format.FormatId + "_1.ithmb", written.FileName);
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
}
