// Stand-in for the obfuscator's runtime: its hidden-string lookups and its no-argument init calls.
// It decodes nothing: a lookup returns a token that names its id (such as "#322894"), never the hidden
// text, and an init call does nothing. The project's call sites stay as they are.

internal static class HiddenStringToken
{
    internal static string For(int id)
    {
        return "#" + id;
    }
}

public static class EncryptedStrings
{
    public static string Get(int id)
    {
        return HiddenStringToken.For(id);
    }
}

namespace iHSrm4I89vQ2Mr8trD
{
    public static class zIl581Hj4snAmQyjXo
    {
        public static string RZlcAODGj7(int id)
        {
            return HiddenStringToken.For(id);
        }
    }
}

namespace cbpg0kWoWsqTC7ElVkJ
{
    public static class jYWIqoWZxFPvVqRKML6
    {
        public static string aQFpr6X529(int id)
        {
            return HiddenStringToken.For(id);
        }
    }
}

namespace ResourceText
{
    public static class ResourceStrings
    {
        public static string IM3P3PQFHY(int id)
        {
            return HiddenStringToken.For(id);
        }
    }
}

namespace vC3qha5YTu9Ab9dyKav
{
    public static class ekWYxy5eXUebC424HxW
    {
        public static void fT8dVTDziXosj()
        {
        }
    }
}

namespace mXBHrvc4oCI280jUsby
{
    public static class VmBLB4c3XN8pKUlKIUF
    {
        public static void O7EOnOQ57QW()
        {
        }
    }
}

namespace IHywONWvLNQix5EeWal
{
    public static class WZWrIaWa9wjxQvDnrSw
    {
        public static void SA0Y0lZYCy()
        {
        }
    }
}

/// <summary>
/// A disguised lookup of the same kind (iPhoneFileInfo's attribute names): returns a token made of its
/// encoded arguments, never the hidden text.
/// </summary>
public static class Locales
{
    public static string GetString(string data, string key, string mode = null)
    {
        return "#" + data + "|" + key;
    }
}
