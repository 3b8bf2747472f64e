using System;
using System.IO;
using quameVik.CoreFoundation;
using Xunit;

public class CoreFoundationBasicsTests
{
    // C1
    [Fact]
    public void StringHelpers()
    {
        Assert.Equal("tes", Strings.Left("test.dist", 3));
        Assert.Equal("dist", Strings.Right("test.dist", 4));
        Assert.Equal("ab", Strings.Right("ab", 4));
        Assert.Equal("dist", Strings.Mid("test.dist", 5, 0));
        Assert.Equal("st", Strings.Mid("test.dist", 2, 2));
        Assert.Equal(6, Strings.InStr("test.dist", "DIST"));
        Assert.Equal(0, Strings.InStr("test.dist", "zip"));
        Assert.Equal(8, Strings.InStrRev("test.dist", "S", -1));
        Assert.Equal(3, Strings.InStrRev("test.dist", "s", 4));
        Assert.Equal(1, Strings.InStrRev("stop", "s", -1));
    }

    [Fact]
    public void DateArithmeticUsesItsUnitLetters()
    {
        Assert.Equal("2020-03-31T10:00:00", DateAndTime.DateAdd("2020-01-31T10:00:00", "m", 2));
        Assert.Equal("2020-01-31T10:02:00", DateAndTime.DateAdd("2020-01-31T10:00:00", "N", 2));
        Assert.Equal("2020-01-31T10:00:00", DateAndTime.DateAdd("2020-01-31T10:00:00", "w", 2));
        Assert.Equal(2, DateAndTime.DateDiff("2020-01-01T10:01:30", "2020-01-01T10:00:00", "m"));
        Assert.Equal(-90, DateAndTime.DateDiff("2020-01-01T10:00:00", "2020-01-01T10:01:30", "s"));
        Assert.Equal(2, DateAndTime.DateDiff("2022-01-01", "2020-01-01", "y"));
        Assert.InRange(DateAndTime.Timer, 0, 86400);
    }

    [Fact]
    public void VersionsCompareAsNumbers()
    {
        Assert.Equal(1000200030004L, VersionFormation.FormatVersion("1.2.3.4"));
        Assert.True(VersionFormation.FormatVersion("10.0") > VersionFormation.FormatVersion("9.3.5"));
        Assert.Equal(VersionFormation.FormatVersion("8,1"), VersionFormation.FormatVersion("8.1b"));
        Assert.Equal(1000000000000L, VersionFormation.FormatVersion("0"));
        // A part without digits makes the whole string unparsable: the value of "1".
        Assert.Equal(1000000000000L, VersionFormation.FormatVersion("1.beta"));

        Assert.True(Language.IsValidLanguageID("eng"));
        Assert.False(Language.IsValidLanguageID("en1"));
        Assert.Equal("English", new Language("ENG").ToString());
        Assert.Equal(string.Empty, new Language("xyz").Name);
    }

    // C9
    [Fact]
    public void ServerSettingsParseAndFallBack()
    {
        var settings = new ServerSetting();
        Assert.Equal("10.0", settings.AuthVersion);
        settings.Load(@"/version/=11.2\n\n/itunes-user-agent/=iTunes/12.5^other=1");
        Assert.Equal("11.2", settings.AuthVersion);
        Assert.Equal("iTunes/12.5", settings.iTunesVersion);
        Assert.StartsWith("AuthKit/", settings.AuthUserAgent);
        Assert.Same(ServerSetting.GetInstance(), ServerSetting.GetInstance());
    }

    [Fact]
    public void FoldersLieUnderHomeDocumentsAndAreCreated()
    {
        TestHome.Ensure();
        Assert.True(Directory.Exists(Folder.CacheFolder));
        Assert.True(Folder.CheckDefaultFolder());
        Assert.True(Directory.Exists(Folder.DownloadFolder));

        // The temp folder's path is absolute: a file at the same path under the current folder stays.
        string cwd = Directory.GetCurrentDirectory(), here = TestHome.NewTempFolder();
        string lookalike = Path.Combine(here, Folder.TempFolder.Trim('/'));
        Directory.CreateDirectory(Path.GetDirectoryName(lookalike));
        File.WriteAllText(lookalike, "kept");
        Directory.SetCurrentDirectory(here);
        try { Assert.True(Folder.CheckDefaultFolder()); }
        finally { Directory.SetCurrentDirectory(cwd); }
        Assert.True(File.Exists(lookalike));

        string nested = Path.Combine(TestHome.NewTempFolder(), "a", "b");
        Assert.True(Folder.CheckFolder(nested));
        Assert.StartsWith(Folder.TempFolder, Folder.GetTempFilePath());
    }
}
