using System;
using System.Drawing.Imaging;
using SharePodLib.DataTypes;
using SharePodLib.Parsers;
using SharePodLib.Parsers.Artwork;
using Xunit;

public class SharePodValueTypesTests
{
    // S9
    [Fact]
    public void DeviceTimestampsCountFrom1904()
    {
        // The stamp is a uint of whole seconds, so the round trip holds only for a date without a
        // fractional second.
        var date = new DateTime(2020, 5, 1, 12, 0, 0);
        uint stamp = Helpers.GetTimeStampFromDate(date);
        Assert.Equal(date, Helpers.GetDateTimeFromTimeStamp(stamp));
        // One day past the epoch gives 24 × 3600 = 86400 seconds.
        Assert.Equal(86400u, new IPodDateTime(new DateTime(1904, 1, 2)).TimeStamp);
        // A zero stamp formats as an empty string.
        Assert.Equal(string.Empty, new IPodDateTime(0).ToString());
        Assert.True(new IPodDateTime(5).CompareTo(new IPodDateTime(7)) < 0);
    }

    [Fact]
    public void RatingsLengthsAndSizesFormat()
    {
        // Ratings above five show as five stars, and a negative rating gives zero.
        Assert.Equal("*****", new IPodRating(7).ToString());
        Assert.Equal(0, new IPodRating(-1).StarRating);
        // 61999 ms shows as 00:01:01, so the milliseconds are cut, not rounded.
        Assert.Equal("00:01:01", new IPodTrackLength(61999).ToString());
        // 3725 s = 1 h + 2 min + 5 s.
        Assert.Equal("01:02:05", Helpers.GetTimeString(3725));
        Assert.True(new IPodTrackLength(61500).CompareTo(new IPodTrackLength(61999)) < 0);
        // 1572864 = 1.5 × 1048576. The expected text uses ToString, so it follows the current
        // culture's decimal separator.
        Assert.Equal(1.5.ToString() + "MB", Helpers.GetFileSizeString(1572864, 1));
        Assert.Equal(2.0.ToString() + "GB", Helpers.GetFileSizeString(2L * 1073741824, 3));
        Assert.Equal(@"\iPod_Control\Music\F01\a.mp3", Helpers.iPodPathToStandardPath(":iPod_Control:Music:F01:a.mp3"));
        Assert.Equal(":iPod_Control:Music", Helpers.StandardPathToiPodPath(@"\iPod_Control\Music"));
        Assert.Equal("BMP Image", Helpers.GetFileFormat(new System.IO.FileInfo("cover.BMP")));
        Assert.Equal("PNG Image", Helpers.GetFileFormat(new System.IO.FileInfo("cover.png")));
    }

    [Fact]
    public void ArtworkFormatsComeFromTheDeviceTable()
    {
        var format = new SupportedArtworkFormat(4140u);
        Assert.Equal(new[] { 336, 332, 223104 }, new[] { format.RealWidth, format.RealHeight, format.IThmbBlockSize });
        // 336 × 332 × 2 = 223104, two bytes per RGB555 pixel.
        Assert.Equal(format.RealWidth * format.RealHeight * 2, format.IThmbBlockSize);
        Assert.Equal(PixelFormat.Format16bppRgb555, format.PixelFormat);

        var unknown = new SupportedArtworkFormat(12345u);
        // An id outside the table gives zero sizes rather than an exception.
        Assert.Equal(0, unknown.RealWidth);
    }
}
