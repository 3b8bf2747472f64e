using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Claunia.PropertyList;
using quameVik.Device;

/// <summary>
/// A phone for the MobileDevice stand-in (README, "Stand-ins"): a fresh temp folder holding
/// values.plist (the device values), media/ (what AFC shows) and root/ (the root file system, for a
/// jailbroken phone). Connect names the folder in QUAMEVIK_PHONE, subscribes to the stand-in's
/// notification and hands the device it gives to the public iPhoneDevice constructor, as
/// MobileDeviceManager's notification handler does; Dispose unsubscribes (the stand-in then
/// notifies the disconnect) and deletes the folder.
/// </summary>
public sealed class TestPhone : IDisposable
{
    public const string Variable = "QUAMEVIK_PHONE";
    private const string Framework = "libcfstandin.so";
    private static readonly object SubscribeLock = new object();

    [DllImport(Framework, CallingConvention = CallingConvention.Cdecl)]
    private static extern int AMDeviceNotificationSubscribe(AMDeviceNotificationCallback callback, int unused0, int unused1, int unused2, ref IntPtr notification);
    [DllImport(Framework, CallingConvention = CallingConvention.Cdecl)]
    private static extern int AMDeviceNotificationUnsubscribe(IntPtr notification);

    public readonly string Folder;
    public readonly List<AMDeviceNotificationCallBackInfo> Notifications = new List<AMDeviceNotificationCallBackInfo>();
    private readonly ManualResetEvent mConnected = new ManualResetEvent(false);
    private AMDeviceNotificationCallback mCallback;
    private IntPtr mNotification;

    public iPhoneDevice Device { get; private set; }

    public string Media { get { return Path.Combine(Folder, "media"); } }

    public string Root { get { return Path.Combine(Folder, "root"); } }

    public string ValuesPlist { get { return Path.Combine(Folder, "values.plist"); } }

    /// <summary>A phone with these device values, or with DefaultValues.</summary>
    public TestPhone(IDictionary<string, object> values = null)
    {
        Folder = TestHome.NewTempFolder();
        Directory.CreateDirectory(Media);
        Directory.CreateDirectory(Root);
        NSDictionary plist = new NSDictionary();
        foreach (KeyValuePair<string, object> entry in values ?? DefaultValues())
            plist.Add(entry.Key, NSObject.Wrap(entry.Value));
        PropertyListParser.SaveAsXml(plist, new FileInfo(ValuesPlist));
    }

    public static Dictionary<string, object> DefaultValues()
    {
        return new Dictionary<string, object>
        {
            { "ProductType", "iPhone10,3" },
            { "ProductVersion", "12.4.1" },
            { "UniqueDeviceID", "0123456789abcdef0123456789abcdef01234567" },
            { "DeviceName", "Zoë's phone" },
            { "SerialNumber", "F2LVX0AAJCL6" },
            { "RegionInfo", "LL/A" },
            { "TimeZoneOffsetFromUTC", 3600 },
        };
    }

    /// <summary>
    /// Subscribes (the stand-in reads QUAMEVIK_PHONE then), waits for the connect notification from
    /// the stand-in's thread and gives its device to the callback.
    /// </summary>
    public IntPtr Subscribe(AMDeviceNotificationCallback handler)
    {
        mCallback = delegate (ref AMDeviceNotificationCallBackInfo info)
        {
            lock (Notifications)
                Notifications.Add(info);
            if (handler != null)
                handler(ref info);
            if (info.msg == ConnectNotificationMessage.Connected)
                mConnected.Set();
        };
        lock (SubscribeLock)
        {
            Environment.SetEnvironmentVariable(Variable, Folder);
            if (AMDeviceNotificationSubscribe(mCallback, 0, 1, 0, ref mNotification) != 0)
                throw new InvalidOperationException("the stand-in refused the subscription");
        }
        if (!mConnected.WaitOne(10000))
            throw new TimeoutException("no connect notification for " + Folder);
        return Notifications[0].dev;
    }

    /// <summary>The phone as an iPhoneDevice, connected as tmpWorker_DoWork connects it.</summary>
    public iPhoneDevice Connect()
    {
        IntPtr device = Subscribe(null);
        Device = new iPhoneDevice(device, false, false, ConnectMode.USB, false);
        return Device;
    }

    /// <summary>Ends the subscription: the stand-in notifies the disconnect before this returns.</summary>
    public void Unsubscribe()
    {
        if (mNotification != IntPtr.Zero)
        {
            AMDeviceNotificationUnsubscribe(mNotification);
            mNotification = IntPtr.Zero;
        }
    }

    /// <summary>A file of the media tree, by its phone path.</summary>
    public string MediaPath(string phonePath)
    {
        return Path.Combine(Media, phonePath.TrimStart('/'));
    }

    public void Dispose()
    {
        Unsubscribe();
        if (Device != null)
            Device.Disconnect();
        try
        {
            Directory.Delete(Folder, true);
        }
        catch (IOException)
        {
        }
    }
}
