using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using quameVik.CoreFoundation;
using Xunit;
using CF = quameVik.Device.CoreFoundation;

// D12: the plist utilities of Device/CoreFoundation.cs, through the CoreFoundation stand-in.
public class PlistUtilitiesTests
{
    /// <summary>
    /// Each call builds a fresh graph, so a reader's result is never compared with the object it
    /// was written from. The graph covers a string with non-ASCII and XML-special characters, a
    /// long above Int32.MaxValue, both booleans, bytes up to 255, and arrays and dictionaries
    /// nested in each other.
    /// </summary>
    private static Dictionary<object, object> Sample()
    {
        return new Dictionary<object, object>
        {
            { "name", "Grüße 😀 <&>" },
            { "count", 42 },
            { "negative", -7 },
            { "size", 5000000000L },
            { "ratio", 2.5 },
            { "on", true },
            { "off", false },
            { "blob", new byte[] { 0, 1, 2, 255 } },
            { "list", new object[] { "a", 1, new Dictionary<object, object> { { "deep", new object[] { false } } } } },
            { "section", new Dictionary<object, object> { { "key", "value" } } },
        };
    }

    /// <summary>
    /// Dictionaries must come back as Dictionary&lt;object, object&gt; and arrays as object[], with
    /// equal counts. Leaves go through Assert.Equal on object, so an int read back as a long fails.
    /// A key missing from the result throws.
    /// </summary>
    private static void AssertSame(object expected, object actual)
    {
        if (expected is IDictionary)
        {
            var e = (IDictionary)expected;
            var a = Assert.IsType<Dictionary<object, object>>(actual);
            Assert.Equal(e.Count, a.Count);
            foreach (DictionaryEntry kv in e)
                AssertSame(kv.Value, a[kv.Key]);
        }
        else if (expected is object[])
        {
            var e = (object[])expected;
            var a = Assert.IsType<object[]>(actual);
            Assert.Equal(e.Length, a.Length);
            for (int i = 0; i < e.Length; i++)
                AssertSame(e[i], a[i]);
        }
        else
            Assert.Equal(expected, actual);
    }

    private static string TempFile(string name)
    {
        string dir = Path.Combine(Path.GetTempPath(), "quameVik-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, name);
    }

    [Fact]
    public void XmlPlistFileRoundTrips()
    {
        string file = TempFile("a.plist");
        Assert.True(CF.CreatePlist(Sample(), file));
        Assert.StartsWith("<?xml", File.ReadAllText(file));
        // Both readers load the same file. ManagedPropertyListFromXMLData takes a path here and
        // raw bytes below.
        AssertSame(Sample(), CF.ReadPlist_managed(file));
        AssertSame(Sample(), CF.ManagedPropertyListFromXMLData(file));

        string text = CF.CreatePlistString(Sample());
        Assert.Contains("<key>size</key>", text);
        AssertSame(Sample(), CF.ManagedPropertyListFromXMLData(Encoding.UTF8.GetBytes(text)));
    }

    [Fact]
    public void BinaryPlistRoundTrips()
    {
        byte[] data = CF.CreatePlistBinaryData(Sample());
        // Binary output starts with the eight ASCII bytes "bplist00".
        Assert.Equal("bplist00", Encoding.ASCII.GetString(data, 0, 8));
        string file = TempFile("b.plist");
        File.WriteAllBytes(file, data);
        AssertSame(Sample(), CF.ReadPlist_managed(file));
        // The XML-named reader also accepts binary plist bytes.
        AssertSame(Sample(), CF.ManagedPropertyListFromXMLData(data));
    }

    [Fact]
    public void WritePlistWritesWhatReadPlistReads()
    {
        string file = TempFile("w.plist");
        Assert.True(CF.WritePlist(Sample(), file));
        AssertSame(Sample(), CF.ReadPlist_managed(file));
    }

    [Fact]
    public void ConfigPlistKeepsOtherValuesAndReplacesOne()
    {
        // The config plist has a fixed name in the shared resource folder. It is deleted before
        // and after the test so values cannot leak between runs.
        Directory.CreateDirectory(Folder.AppResourceFolder);
        string file = Path.Combine(Folder.AppResourceFolder, "#322894");
        File.Delete(file);
        try
        {
            // A missing config file yields null rather than an exception.
            Assert.Null(CF.getValueFromConfigPlist("device", "name"));
            CF.writeValueToConfigPlist("device", "name", "phone");
            CF.writeValueToConfigPlist("device", "count", 3);
            CF.writeValueToConfigPlist("other", "on", true);
            // Rewriting one key replaces only that value. The other key in the section and the
            // other section survive.
            CF.writeValueToConfigPlist("device", "name", "pad");
            Assert.Equal("pad", CF.getValueFromConfigPlist("device", "name"));
            Assert.Equal(3, CF.getValueFromConfigPlist("device", "count"));
            Assert.Equal(true, CF.getValueFromConfigPlist("other", "on"));
            Assert.Null(CF.getValueFromConfigPlist("device", "missing"));
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void DatesAreReadFromXmlPlists()
    {
        string file = TempFile("d.plist");
        File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" +
            "<key>at</key><date>2015-06-01T12:30:45Z</date><key>first</key><date>2001-01-01T00:00:00Z</date></dict></plist>");
        var dict = Assert.IsType<Dictionary<object, object>>(CF.ReadPlist_managed(file));
        // DateTime equality compares ticks and ignores Kind. So the Z-suffixed value matches an
        // unspecified-kind DateTime only if the reader returns it unshifted.
        Assert.Equal(new DateTime(2015, 6, 1, 12, 30, 45), dict["at"]);
        Assert.Equal(new DateTime(2001, 1, 1), dict["first"]);
    }

    [Fact]
    public void WhatIsNoPlistFailsCleanly()
    {
        string file = TempFile("bad.plist");
        File.WriteAllText(file, "not a property list");
        // Text content, three stray bytes and a missing path all return null instead of throwing.
        Assert.Null(CF.ReadPlist_managed(file));
        Assert.Null(CF.ManagedPropertyListFromXMLData(new byte[] { 1, 2, 3 }));
        Assert.Null(CF.ReadPlist_managed(file + ".missing"));

        // A plist dictionary holds string keys only: nothing is written.
        string outFile = TempFile("intkey.plist");
        Assert.False(CF.CreatePlist(new Dictionary<object, object> { { 1, "one" } }, outFile));
        Assert.False(File.Exists(outFile));
        // The binary writer reports the same refusal with null.
        Assert.Null(CF.CreatePlistBinaryData(new Dictionary<object, object> { { 1, "one" } }));
    }
}
