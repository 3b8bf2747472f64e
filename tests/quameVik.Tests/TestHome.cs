using System;
using System.IO;

/// <summary>
/// The HOME of the test run. Mono reads HOME once when the process starts (setting it later changes
/// nothing), so quameVik.Tests.runsettings sets it for the test host; Folder and Common.Log then write
/// under this folder's Documents. Call TestHome.Ensure() before the first use of those.
/// </summary>
public static class TestHome
{
    public const string Path = "/tmp/quameVik-tests-home";

    public static string Ensure()
    {
        Directory.CreateDirectory(Path);
        string personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd('/');
        if (personal != Path)
            throw new InvalidOperationException("HOME is " + personal + ", not " + Path + ": run the tests with quameVik.Tests.runsettings");
        return Path;
    }

    /// <summary>A new empty folder under the system temp folder.</summary>
    public static string NewTempFolder()
    {
        string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "quameVik-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
