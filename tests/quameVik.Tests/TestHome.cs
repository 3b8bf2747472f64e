using System;
using System.IO;

/// <summary>
/// The test run's HOME (test.runsettings) and fresh temp folders for test data.
/// </summary>
public static class TestHome
{
    public static string Home
    {
        get
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Directory.CreateDirectory(home);
            return home;
        }
    }

    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "quameVik-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
