// Uses the core libraries the way the manager's UI does: pack a folder, unzip it again with
// progress, and keep a settings plist.
using System;
using System.Collections.Generic;
using System.IO;
using quameVik.CoreFoundation;
using CF = quameVik.Device.CoreFoundation;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1 || !Directory.Exists(args[0]))
        {
            Console.WriteLine("usage: example.exe <folder>");
            return 1;
        }
        string folder = Path.GetFullPath(args[0]);
        string zip = Path.Combine(Folder.TempFolder, Path.GetFileName(folder) + ".zip");
        Console.WriteLine("packed {0}: {1}", zip, Utility.PackFiles(zip, folder));

        string target = Path.Combine(Folder.TempFolder, Path.GetFileName(folder) + "-unzipped");
        // Each file by its path in the zip, matched exactly (false), so same-named files in different subfolders all come back.
        Dictionary<string, bool> filters = new Dictionary<string, bool>();
        foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
            filters[file.Substring(folder.Length + 1)] = false;
        int files = Utility.unzip(zip, target, filters, new List<string>(), false, true, true, e => Console.Write("."));
        Console.WriteLine(" unzipped {0} files to {1}", files, target);

        string plist = Path.Combine(Folder.CacheFolder, "example.plist");
        CF.CreatePlist(new Dictionary<object, object> { { "folder", folder }, { "files", files }, { "packed", DateTime.Now.ToString("s") } }, plist);
        foreach (KeyValuePair<object, object> kv in (Dictionary<object, object>)CF.ReadPlist_managed(plist))
            Console.WriteLine("settings {0} = {1}", kv.Key, kv.Value);
        return 0;
    }
}
