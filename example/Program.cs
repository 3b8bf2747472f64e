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
        int files = Utility.unzip(zip, target, Array.ConvertAll(Directory.GetFiles(folder, "*", SearchOption.AllDirectories), Path.GetFileName), false, true, true,
            e => Console.Write("."));
        Console.WriteLine(" unzipped {0} files to {1}", files, target);

        string plist = Path.Combine(Folder.CacheFolder, "example.plist");
        CF.CreatePlist(new Dictionary<object, object> { { "folder", folder }, { "files", files }, { "packed", DateTime.Now.ToString("s") } }, plist);
        foreach (KeyValuePair<object, object> kv in (Dictionary<object, object>)CF.ReadPlist_managed(plist))
            Console.WriteLine("settings {0} = {1}", kv.Key, kv.Value);
        return 0;
    }
}
