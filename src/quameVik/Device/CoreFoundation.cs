/*
 * Converts values between managed .NET types and CoreFoundation objects, and uses those
 * conversions to read and write property lists and to report two cached version numbers.
 * CFTypeFromManagedType turns strings, numbers, booleans, dates, byte arrays and the supported
 * collection types into CF handles, recursing through ListToCFArray, ArrayListToCFArray,
 * ObjectArrayToCFArray and DictionaryToCFDictionary. ManagedTypeFromCFType goes the other way by
 * switching on CFGetTypeID, with arrays and dictionaries calling back into it for each element.
 * The static constructor must fill the callback pointers and the stream-property key first:
 * collection creation passes those pointers to CoreFoundation, and the plist writers read the key
 * to get at their output. Plist reading goes from bytes to CFData, through the CF parser, then to
 * managed objects; writing goes through a CF memory write stream.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using MonoMac.ObjCRuntime;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MonoMac.CoreFoundation;

using quameVik.CoreFoundation;

namespace quameVik.Device
{
    public static partial class CoreFoundation
    {
        /// <summary>
        /// Passing a null allocator to CoreFoundation selects its default allocator, so every
        /// create call here passes this Zero value.
        /// </summary>
        public static System.IntPtr kCFAllocatorDefault = System.IntPtr.Zero;
        /// <summary>
        /// Set by the static constructor; CreatePlist, CreatePlistBinaryData and CreatePlistString
        /// read this field directly to fetch what a memory write stream produced, so those methods
        /// get no output if the lookup left it Zero.
        /// </summary>
        public static System.IntPtr kCFStreamPropertyDataWritten = System.IntPtr.Zero;
        /// <summary>
        /// Address of CoreFoundation's standard array callback structure, resolved in the static
        /// constructor; passed to CFArrayCreateMutable so the array retains and releases the CF
        /// objects appended to it.
        /// </summary>
        public static System.IntPtr kCFTypeArrayCallBacks = System.IntPtr.Zero;
        /// <summary>
        /// Address of the standard dictionary key callback structure, passed with the value
        /// callbacks to CFDictionaryCreateMutable in DictionaryToCFDictionary.
        /// </summary>
        public static System.IntPtr kCFTypeDictionaryKeyCallBacks = System.IntPtr.Zero;
        /// <summary>
        /// Address of the standard dictionary value callback structure; it stays Zero when the
        /// library lookup in ConstToCFConst fails.
        /// </summary>
        public static System.IntPtr kCFTypeDictionaryValueCallBacks = System.IntPtr.Zero;
        /// <summary>
        /// Filled from MonoMac's shared CFBoolean instances in the static constructor; these
        /// handles are process-wide singletons and need no release.
        /// </summary>
        public static System.IntPtr kCFBooleanFalse = System.IntPtr.Zero;
        public static System.IntPtr kCFBooleanTrue = System.IntPtr.Zero;

        /// <summary>
        /// Lazy cache for the iTunesVersion getter; it stays null when the lookup fails, so each
        /// later read tries again.
        /// </summary>
        private static Version m_iTunesVersion;
        /// <summary>
        /// Lazy cache for MobileDeviceVersion; after the first read the getter falls back to a
        /// default Version, so it does not stay null.
        /// </summary>
        private static Version m_MobileDeviceVersion;
        private static string m_ProductVersion;

        /// <summary>
        /// The numeric values are passed to CFNumberCreate, CFNumberGetValue and CFNumberGetType
        /// unchanged, so each must equal the matching CoreFoundation constant.
        /// </summary>
        internal enum CFNumberType
        {
            kCFNumberSInt8Type = 1,
            kCFNumberSInt16Type = 2,
            kCFNumberSInt32Type = 3,
            kCFNumberSInt64Type = 4,
            kCFNumberFloat32Type = 5,
            kCFNumberFloat64Type = 6,
            kCFNumberCharType = 7,
            kCFNumberShortType = 8,
            kCFNumberIntType = 9,
            kCFNumberLongType = 10,
            kCFNumberLongLongType = 11,
            kCFNumberFloatType = 12,
            kCFNumberDoubleType = 13,
            kCFNumberCFIndexType = 14,
            kCFNumberNSIntegerType = 15,
            kCFNumberCGFloatType = 16
        }

        /// <summary>
        /// Sequential layout mirrors CoreFoundation's CFRange of two CFIndex fields; IntPtr is used
        /// so each field is pointer-sized on both 32-bit and 64-bit processes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CFRange
        {
            public System.IntPtr location;
            public System.IntPtr length;

            /// <summary>
            /// Widens the int arguments to IntPtr; CFArrayToManagedArray builds CFRange(0, count)
            /// to ask for every element.
            /// </summary>
            public CFRange(int location, int length)
            {
                this.location = new System.IntPtr(location);
                this.length = new System.IntPtr(length);
            }
        }

        /// <summary>
        /// Path style values for CFURLCreateWithFileSystemPath.
        /// </summary>
        internal enum CFURLPathStyle
        {
            kCFURLPOSIXPathStyle = 0,
            kCFURLHFSPathStyle = 1,
            kCFURLWindowsPathStyle = 2
        }

        /// <summary>
        /// Both parse calls in this class ask for kCFPropertyListImmutable, because the parsed tree
        /// is only read and converted to managed objects.
        /// </summary>
        internal enum CFPropertyListMutabilityOptions
        {
            kCFPropertyListImmutable = 0,
            kCFPropertyListMutableContainers = 1,
            kCFPropertyListMutableContainersAndLeaves = 2
        }

        /// <summary>
        /// CreatePlist and CreatePlistString write kCFPropertyListXMLFormat_v1_0,
        /// CreatePlistBinaryData writes kCFPropertyListBinaryFormat_v1_0.
        /// </summary>
        internal enum CFPropertyListFormat
        {
            kCFPropertyListOpenStepFormat = 1,
            kCFPropertyListXMLFormat_v1_0 = 100,
            kCFPropertyListBinaryFormat_v1_0 = 200
        }

        #region 第三方

        /// <summary>
        /// The bindings below load CoreFoundation by its absolute framework path; parameters named
        /// p0, p1 and so on follow the order of the native C signature.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryGetTypeID")]
        internal static extern uint CFDictionaryGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayGetTypeID")]
        internal static extern uint CFArrayGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFBooleanGetTypeID")]
        internal static extern uint CFBooleanGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetTypeID")]
        internal static extern uint CFStringGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberGetTypeID")]
        internal static extern uint CFNumberGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDateGetTypeID")]
        internal static extern uint CFDateGetTypeID();
        /// <summary>
        /// Returns the element count used by CFArrayToManagedArray to size the pointer buffer it
        /// hands to CFArrayGetValues.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayGetCount")]
        internal static extern int CFArrayGetCount(System.IntPtr p0);
        /// <summary>
        /// Copies the element handles in the given range into the caller's buffer; the handles are
        /// borrowed and are not released by the readers.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayGetValues")]
        internal static extern void CFArrayGetValues(System.IntPtr p0, CFRange p1, System.IntPtr p2);
        /// <summary>
        /// The int argument is the capacity hint; the array builders pass the managed collection's
        /// count.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayCreateMutable")]
        internal static extern System.IntPtr CFArrayCreateMutable(System.IntPtr p0, int p1, System.IntPtr p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFArrayAppendValue")]
        internal static extern System.IntPtr CFArrayAppendValue(System.IntPtr p0, System.IntPtr p1);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFBooleanGetValue", CharSet = CharSet.Unicode)]
        internal static extern bool CFBooleanGetValue(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryCreateMutable")]
        internal static extern System.IntPtr CFDictionaryCreateMutable(System.IntPtr p0, int p1, System.IntPtr p2, System.IntPtr p3);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryAddValue")]
        internal static extern System.IntPtr CFDictionaryAddValue(System.IntPtr p0, System.IntPtr p1, System.IntPtr p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryGetCount")]
        internal static extern int CFDictionaryGetCount(System.IntPtr p0);
        /// <summary>
        /// Fills two caller-supplied buffers, each with room for CFDictionaryGetCount pointers,
        /// with matching keys and values at the same index.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDictionaryGetKeysAndValues")]
        internal static extern void CFDictionaryGetKeysAndValues(System.IntPtr p0, System.IntPtr p1, System.IntPtr p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "__CFStringMakeConstantString")]
        internal static extern System.IntPtr CFStringMakeConstantString(string p0);
        /// <summary>
        /// The ref type must be wide enough for the CFNumberType requested: CFNumberToManagedNumber
        /// pairs int with kCFNumberIntType, long with kCFNumberSInt64Type, float with
        /// kCFNumberFloatType and double with kCFNumberDoubleType.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberGetValue", SetLastError = true)]
        internal static extern bool CFNumberGetValue(System.IntPtr p0, CFNumberType p1, ref int p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberGetValue", SetLastError = true)]
        internal static extern bool CFNumberGetValue(System.IntPtr p0, CFNumberType p1, ref long p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberGetValue", SetLastError = true)]
        internal static extern bool CFNumberGetValue(System.IntPtr p0, CFNumberType p1, ref double p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberGetValue", SetLastError = true)]
        internal static extern bool CFNumberGetValue(System.IntPtr p0, CFNumberType p1, ref float p2);
        /// <summary>
        /// CFNumberCreate overloads follow the same pairing rule: NumberToCFNumber passes short
        /// with SInt16, int with SInt32, long with SInt64, float with Float32 and double with
        /// Float64.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberCreate", SetLastError = true)]
        internal static extern System.IntPtr CFNumberCreate(System.IntPtr p0, CFNumberType p1, ref short p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberCreate", SetLastError = true)]
        internal static extern System.IntPtr CFNumberCreate(System.IntPtr p0, CFNumberType p1, ref int p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberCreate", SetLastError = true)]
        internal static extern System.IntPtr CFNumberCreate(System.IntPtr p0, CFNumberType p1, ref long p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberCreate", SetLastError = true)]
        internal static extern System.IntPtr CFNumberCreate(System.IntPtr p0, CFNumberType p1, ref float p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberCreate", SetLastError = true)]
        internal static extern System.IntPtr CFNumberCreate(System.IntPtr p0, CFNumberType p1, ref double p2);
        /// <summary>
        /// Reports the number's stored type, which CFNumberToManagedNumber uses to pick the managed
        /// type to read into.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFNumberGetType")]
        internal static extern CFNumberType CFNumberGetType(System.IntPtr p0);
        /// <summary>
        /// Drops one reference; used for the copied stream output and for the data and plist
        /// objects in ReadPlist_managed.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFRelease(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFRetain(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetLength")]
        internal static extern int CFDataGetLength(System.IntPtr p0);
        /// <summary>
        /// Returns a pointer into the CFData object's own storage, valid only while that object
        /// lives, which is why CFDataToBytes copies the bytes out at once.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetBytePtr")]
        internal static extern System.IntPtr CFDataGetBytePtr(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataGetTypeID")]
        internal static extern uint CFDataGetTypeID();
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringCreateWithCharacters", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFStringCreateWithCharacters(System.IntPtr p0, string p1, int p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetLength", CharSet = CharSet.Unicode)]
        internal static extern int CFStringGetLength(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharactersPtr", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFStringGetCharactersPtr(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharacters", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFStringGetCharacters(System.IntPtr p0, CFRange p1, System.IntPtr p2);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringGetCharacterAtIndex", CharSet = CharSet.Unicode)]
        internal static extern char CFStringGetCharacterAtIndex(System.IntPtr p0, int p1);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFURLCreateWithFileSystemPath", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFURLCreateWithFileSystemPath(System.IntPtr p0, System.IntPtr p1, CFURLPathStyle p2, bool p3);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFURLCreateWithString", CharSet = CharSet.Unicode)]
        internal static extern System.IntPtr CFURLCreateWithString(System.IntPtr p0, System.IntPtr p1, System.IntPtr p2);
        /// <summary>
        /// The uint is a capacity hint; StringToCFString, ManagedPropertyListFromXMLData and the
        /// byte-array branch of CFTypeFromManagedType create empty mutable data and then append
        /// their bytes.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataCreateMutable")]
        internal static extern System.IntPtr CFDataCreateMutable(System.IntPtr p0, uint p1);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataAppendBytes")]
        internal static extern void CFDataAppendBytes(System.IntPtr p0, System.IntPtr p1, uint p2);
        /// <summary>The marshaller pins the array for the length of the call.</summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataAppendBytes")]
        internal static extern void CFDataAppendBytes(System.IntPtr p0, byte[] p1, uint p2);
        /// <summary>
        /// Decodes the bytes of a CFData object in the given encoding into a new CFString;
        /// StringToCFString relies on it with UTF-8.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFStringCreateFromExternalRepresentation")]
        internal static extern System.IntPtr CFStringCreateFromExternalRepresentation(System.IntPtr p0, System.IntPtr p1, CFStringEncoding p2);
        /// <summary>
        /// Used by ReadPlist_managed; on failure it returns Zero and may set p3 to an error string.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFPropertyListCreateFromXMLData")]
        internal static extern System.IntPtr CFPropertyListCreateFromXMLData(System.IntPtr p0, System.IntPtr p1, CFPropertyListMutabilityOptions p2, ref System.IntPtr p3);
        /// <summary>
        /// Binds the same native entry point with SetLastError so the marshaller records the OS
        /// error after the call; ManagedPropertyListFromXMLData uses this variant.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFPropertyListCreateFromXMLData", SetLastError = true)]
        internal static extern System.IntPtr CFPropertyListCreateFromXMLDataLastError(System.IntPtr p0, System.IntPtr p1, CFPropertyListMutabilityOptions p2, ref System.IntPtr p3);
        /// <summary>
        /// Builds immutable CFData from p2 bytes read at p1; ReadPlist_managed passes a CoTaskMem
        /// buffer holding the file contents.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDataCreate")]
        internal static extern System.IntPtr CFDataCreate(System.IntPtr p0, System.IntPtr p1, int p2);
        /// <summary>
        /// Returns CFAbsoluteTime, the seconds since the CoreFoundation reference date, first
        /// instant of 2001 GMT, which CFDateToDateTime adds to its DateTime anchor.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDateGetAbsoluteTime")]
        internal static extern double CFDateGetAbsoluteTime(System.IntPtr p0);
        /// <summary>
        /// Takes a CFAbsoluteTime in seconds; the DateTime branch of CFTypeFromManagedType supplies
        /// the value it gets from DateDiff.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFDateCreate")]
        internal static extern System.IntPtr CFDateCreate(System.IntPtr p0, double p1);
        /// <summary>
        /// With null allocators the stream writes into memory it allocates itself; the written
        /// bytes are fetched afterwards through the kCFStreamPropertyDataWritten property.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFWriteStreamCreateWithAllocatedBuffers")]
        internal static extern System.IntPtr CFWriteStreamCreateWithAllocatedBuffers(System.IntPtr p0, System.IntPtr p1);
        /// <summary>
        /// Returns the number of bytes written, which is 0 on failure; the Create* methods only
        /// read the stream's output when this is greater than zero.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFPropertyListWriteToStream")]
        internal static extern int CFPropertyListWriteToStream(System.IntPtr p0, System.IntPtr p1, CFPropertyListFormat p2, ref System.IntPtr p3);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFWriteStreamOpen")]
        internal static extern bool CFWriteStreamOpen(System.IntPtr p0);
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFWriteStreamClose")]
        internal static extern bool CFWriteStreamClose(System.IntPtr p0);
        /// <summary>
        /// Follows CoreFoundation's Copy rule, so the caller owns the result; the Create* methods
        /// release it with CFRelease after copying its bytes.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFWriteStreamCopyProperty")]
        internal static extern System.IntPtr CFWriteStreamCopyProperty(System.IntPtr p0, System.IntPtr p1);
        /// <summary>
        /// ManagedTypeFromCFType compares this value with each type's GetTypeID result to choose a
        /// converter.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFGetTypeID")]
        internal static extern uint CFGetTypeID(System.IntPtr p0);
        /// <summary>
        /// Follows CoreFoundation's Get rule: the returned CFString belongs to the URL and must not
        /// be released.
        /// </summary>
        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
        public extern static IntPtr CFURLGetString(IntPtr urlRef);
        #endregion


        /// <summary>
        /// Runs before any member of this class is used, so the callback pointers and stream key
        /// are in place before any CF collection or write stream is created. The values are first
        /// reset to Zero, so a failed lookup leaves Zero instead of an old value.
        /// </summary>
        static CoreFoundation()
        {
            kCFAllocatorDefault = System.IntPtr.Zero;
            kCFStreamPropertyDataWritten = System.IntPtr.Zero;
            kCFTypeArrayCallBacks = System.IntPtr.Zero;
            kCFTypeDictionaryKeyCallBacks = System.IntPtr.Zero;
            kCFTypeDictionaryValueCallBacks = System.IntPtr.Zero;
            kCFBooleanFalse = System.IntPtr.Zero;
            kCFBooleanTrue = System.IntPtr.Zero;

            m_iTunesVersion = null;
            m_MobileDeviceVersion = null;
            // m_ProductVersion starts empty rather than null.
            m_ProductVersion = string.Empty;

            // GetFrameworkSymbol reads the pointer stored at the exported symbol, giving the
            // CFString key itself, which is what CFWriteStreamCopyProperty expects.
            kCFStreamPropertyDataWritten = GetFrameworkSymbol(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322366));
            // ConstToCFConst returns the symbol's own address, because CF collection creators take
            // a pointer to a callback structure, not its contents.
            kCFTypeDictionaryKeyCallBacks   = ConstToCFConst(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322426));
            kCFTypeDictionaryValueCallBacks = ConstToCFConst(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322488));
            kCFTypeArrayCallBacks           = ConstToCFConst(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322554));

            // MonoMac already exposes the boolean singletons, so no library lookup is needed for
            // them.
            kCFBooleanFalse = CFBoolean.False.Handle;
            kCFBooleanTrue  = CFBoolean.True.Handle;
        }


        /// <summary>
        /// Opens the library whose path is RZlcAODGj7(322600), returns the address of the named
        /// exported symbol through GetIndirect, and closes its handle again. It returns Zero when
        /// dlopen fails. The address is used after dlclose, which relies on the library staying
        /// loaded elsewhere in the process, since dlclose only drops this handle's reference.
        /// </summary>
        public static IntPtr ConstToCFConst(string constName)
        {
            IntPtr hReturn = System.IntPtr.Zero;
            IntPtr hLib = MonoMac.ObjCRuntime.Dlfcn.dlopen(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322600), 0);
            if (hLib != System.IntPtr.Zero)
            {
                hReturn = MonoMac.ObjCRuntime.Dlfcn.GetIndirect(hLib, constName);
                MonoMac.ObjCRuntime.Dlfcn.dlclose(hLib);
            }
            return hReturn;
        }

        #region 将本地类型转换为非托管类型

        /// <summary>
        /// Builds a CFMutableDictionary with one entry per pair that converts to non-Zero key and
        /// value handles, converting both through CFTypeFromManagedType, which may recurse into
        /// nested lists and dictionaries. A null argument returns Zero. Example: {"a": 1, "b":
        /// null} converts "b" to the string handle but null to Zero, so only "a" is added and "b"
        /// is printed to the console. The returned handle belongs to the caller.
        /// </summary>
        internal static IntPtr DictionaryToCFDictionary(Dictionary<object, object> srcDicts)
        {
            if (srcDicts == null)
            {
                return System.IntPtr.Zero;
            }
            IntPtr hReturn = System.IntPtr.Zero;
            try
            {
                // The standard key and value callbacks make the dictionary retain each key and
                // value it stores.
                hReturn = CFDictionaryCreateMutable(kCFAllocatorDefault, srcDicts.Count, kCFTypeDictionaryKeyCallBacks, kCFTypeDictionaryValueCallBacks);
                foreach (KeyValuePair<object, object> kvp in srcDicts)
                {
                    IntPtr hKey = CFTypeFromManagedType(kvp.Key);
                    IntPtr hVal = CFTypeFromManagedType(kvp.Value);
                    // Pairs are skipped, not stored with Zero, when either side has no CF
                    // equivalent, such as an unsupported type or a null value.
                    if (hKey != System.IntPtr.Zero && hVal != System.IntPtr.Zero)
                    {
                        CFDictionaryAddValue(hReturn, hKey, hVal);
                    }
                    else
                        System.Console.WriteLine(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322678), kvp.Key);
                }
            }
            catch{ }
            // Any exception during filling is swallowed, so the caller may get a partly filled
            // dictionary, or Zero if creation itself threw.
            return hReturn;
        }
        /// <summary>
        /// Converts a CF handle to a managed object by its type ID: strings become string, arrays
        /// object[], numbers int, long, float or double, dates DateTime, booleans bool,
        /// dictionaries Dictionary&lt;object, object&gt; and data byte[]. Zero input, any converter
        /// that returns null, and any exception all yield string.Empty, never null. Example: an
        /// empty CFArray makes CFArrayToManagedArray return null, so this returns "". The ref
        /// parameter is not reassigned.
        /// </summary>
        internal static object ManagedTypeFromCFType(ref System.IntPtr ptr)
        {
            if (ptr == System.IntPtr.Zero)
                return string.Empty;

            // The type ID is fetched once and compared with each GetTypeID result in turn.
            uint typeID = CFGetTypeID(ptr);
            object oval = null;
            try
            {
                if (typeID == CFStringGetTypeID())
                    oval = CFStringToManagedString(ptr);
                else if (typeID == CFArrayGetTypeID())
                    oval = CFArrayToManagedArray(ptr);
                else if (typeID == CFNumberGetTypeID())
                    oval = CFNumberToManagedNumber(ptr);
                else if (typeID == CFDateGetTypeID())
                    oval = CFDateToDateTime(ptr);
                else if (typeID == CFBooleanGetTypeID())
                    oval = CFBoolean.GetValue(ptr);
                else if (typeID == CFDictionaryGetTypeID())
                    oval = CFDictionaryToManagedDictionary(ptr);
                else if (typeID == CFDataGetTypeID())
                    oval = CFDataToBytes(ptr);
                else
                {
                    // Types not listed above are first read as a string; only a null result falls
                    // through to a date conversion.
                    oval = CFStringToManagedString(ptr);
                    if (oval == null)
                        oval = CFDateToDateTime(ptr);
                }
            }
            catch (System.Exception ex)
            {
                // Conversion errors are written to the console with the prefix string and
                // swallowed, leaving oval null.
                System.Console.WriteLine(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322804) + ex.Message);
            }
            // Callers such as CFDictionaryToManagedDictionary use the result as a dictionary key,
            // which must not be null, so null becomes string.Empty.
            if (oval == null)
                return string.Empty;
            return oval;
        }

        /// <summary>
        /// Picks a CF number type wide enough for the managed value: unsigned types move up one
        /// size, UInt16 to SInt32 and UInt32 to SInt64, so no value changes sign. Example:
        /// (uint)4000000000 is converted to Int64 4000000000 and stored as kCFNumberSInt64Type. Any
        /// other type, such as byte, UInt64 or decimal, throws NotSupportedException, which
        /// CFTypeFromManagedType swallows. val must not be null, since GetType is called on it
        /// first.
        /// </summary>
        internal static IntPtr NumberToCFNumber(object val)
        {
            System.Type type = val.GetType();
            IntPtr hPtr = System.IntPtr.Zero;
            if (type == typeof(Int16))
            {
                Int16 i = System.Convert.ToInt16(val);
                hPtr = CFNumberCreate(kCFAllocatorDefault, CFNumberType.kCFNumberSInt16Type, ref i);
            }
            else if (type == typeof(Int32) || type == typeof(System.UInt16))
            {
                Int32 i = System.Convert.ToInt32(val);
                hPtr = CFNumberCreate(kCFAllocatorDefault, CFNumberType.kCFNumberSInt32Type, ref i);
            }
            else if (type == typeof(Int64) || type == typeof(System.UInt32))
            {
                System.Int64 i = System.Convert.ToInt64(val);
                hPtr = CFNumberCreate(kCFAllocatorDefault, CFNumberType.kCFNumberSInt64Type, ref i);
            }
            else if (type == typeof(System.Single))
            {
                System.Single i = System.Convert.ToSingle(val);
                hPtr = CFNumberCreate(kCFAllocatorDefault, CFNumberType.kCFNumberFloat32Type, ref i);
            }
            else if (type == typeof(System.Double))
            {
                System.Double i = System.Convert.ToDouble(val);
                hPtr = CFNumberCreate(kCFAllocatorDefault, CFNumberType.kCFNumberFloat64Type, ref i);
            }
            else
            {
                throw new System.NotSupportedException();
            }
            return hPtr;
        }
        /// <summary>
        /// Creates a CFMutableArray with capacity arrySrc.Count and appends each non-null element
        /// after CFTypeFromManagedType conversion. Null elements are dropped, so the CF array can
        /// be shorter than the list. A null list returns Zero. Unlike ObjectArrayToCFArray, this
        /// does not catch exceptions.
        /// </summary>
        internal static IntPtr ListToCFArray(System.Collections.Generic.List<object> arrySrc)
        {
            if (arrySrc == null)
            {
                return System.IntPtr.Zero;
            }
            IntPtr iList = CFArrayCreateMutable(kCFAllocatorDefault, arrySrc.Count, kCFTypeArrayCallBacks);
            foreach (object val in arrySrc)
            {
                if (val != null)
                    CFArrayAppendValue(iList, CFTypeFromManagedType(val));
            }
            return iList;
        }
        /// <summary>
        /// Same conversion as ListToCFArray for the non-generic ArrayList: null list returns Zero,
        /// null elements are dropped, other elements are converted recursively.
        /// </summary>
        internal static IntPtr ArrayListToCFArray(System.Collections.ArrayList srcArry)
        {
            if (srcArry == null)
            {
                return System.IntPtr.Zero;
            }
            IntPtr iList = CFArrayCreateMutable(kCFAllocatorDefault, srcArry.Count, kCFTypeArrayCallBacks);
            foreach (object val in srcArry)
            {
                if (val != null)
                    CFArrayAppendValue(iList, CFTypeFromManagedType(val));
            }
            return iList;
        }
        /// <summary>
        /// Same as ListToCFArray for object[], but exceptions are swallowed, so a failure returns
        /// whatever array was built so far, or Zero if creation threw.
        /// </summary>
        internal static IntPtr ObjectArrayToCFArray(object[] values)
        {
            if (values == null)
            {
                return System.IntPtr.Zero;
            }
            IntPtr iList = System.IntPtr.Zero;
            try
            {
                iList = CFArrayCreateMutable(kCFAllocatorDefault, values.Length, kCFTypeArrayCallBacks);
                foreach (object val in values)
                {
                    if (val != null)
                        CFArrayAppendValue(iList, CFTypeFromManagedType(val));
                }
            }
            catch { }
            return iList;
        }
        /// <summary>
        /// Dispatches on the value's exact runtime type, so derived types and other generic
        /// instantiations, for example List&lt;string&gt; or Dictionary&lt;string, object&gt;,
        /// match no branch and return Zero. Null returns Zero. Exceptions from converters, such as
        /// NotSupportedException, are swallowed and also leave Zero. Every non-boolean handle
        /// returned is newly created and owned by the caller.
        /// </summary>
        public static IntPtr CFTypeFromManagedType(object objVal)
        {
            if (objVal == null)
            {
                return System.IntPtr.Zero;
            }
            IntPtr hCFObj = System.IntPtr.Zero;
            System.Type type = objVal.GetType();
            try
            {
                if (type == typeof(System.String))
                {
                    hCFObj = StringToCFString((string)objVal);
                }
                else if (type == typeof(System.Int16) || type == typeof(System.UInt16) ||
                    type == typeof(System.Int32) || type == typeof(System.UInt32) ||
                    type == typeof(System.Int64) || type == typeof(System.Double) ||
                    type == typeof(System.Single))
                {
                    // Every type in the condition above is one NumberToCFNumber handles, so this
                    // branch does not reach its NotSupportedException.
                    hCFObj = NumberToCFNumber(objVal);
                }
                else if (type == typeof(System.Boolean))
                {
                    // Booleans map to the shared CFBoolean singletons instead of new objects.
                    hCFObj = (System.Convert.ToBoolean(objVal) ? CFBoolean.True.Handle : CFBoolean.False.Handle);
                }
                else if (type == typeof(System.DateTime))
                {
                    string strTime;
                    // 2001-01-01 00:00 is CoreFoundation's reference date. Both dates are
                    // formatted with ToString and passed as strings to DateDiff, with the interval
                    // string RZlcAODGj7(51). CFDateCreate expects the result in seconds, and
                    // CFDateToDateTime reads it back as seconds.
                    DateTime dtOld = new DateTime(2001, 1, 1, 0, 0, 0, 0);
                    strTime = dtOld.ToString();

                    string strNew = System.Convert.ToString(objVal);

                    double dd = quameVik.CoreFoundation.DateAndTime.DateDiff(strTime, strNew, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(51));

                    hCFObj = CFDateCreate(kCFAllocatorDefault, dd);
                }
                else if (type == typeof(System.Byte[]))
                {
                    // Byte arrays become mutable CFData sized to the array; an empty array gives
                    // empty data.
                    System.Byte[] bVal = objVal as System.Byte[];
                    hCFObj = CFDataCreateMutable(kCFAllocatorDefault, (UInt32)bVal.Length);//In use of the CFRelease function to free this memory.
                    CFDataAppendBytes(hCFObj, bVal, (UInt32)bVal.Length);
                }
                else if (type == typeof(object[]))
                {
                    // Collections are delegated to the matching builder, which recurses back here
                    // for each element.
                    hCFObj = ObjectArrayToCFArray((object[])objVal);
                }
                else if (type == typeof(System.Collections.ArrayList))
                {
                    hCFObj = ArrayListToCFArray(objVal as System.Collections.ArrayList);
                }
                else if (type == typeof(System.Collections.Generic.List<object>))
                {
                    hCFObj = ListToCFArray(objVal as System.Collections.Generic.List<object>);
                }
                else if (type == typeof(System.Collections.Generic.Dictionary<object, object>))
                {
                    hCFObj = DictionaryToCFDictionary(objVal as System.Collections.Generic.Dictionary<object, object>);
                }
            }
            catch { }
            return hCFObj;
        }
        #endregion


        #region 将非托管类型转换为本地类型
        /// <summary>
        /// Returns the cached key when already set; otherwise it looks it up from the framework and
        /// caches it (Zero when the framework cannot be opened).
        /// </summary>
        internal static IntPtr GetStreamPropertyDataWritten()
        {
            if (kCFStreamPropertyDataWritten == System.IntPtr.Zero)
            {
                IntPtr hLib
                    = MonoMac.ObjCRuntime.Dlfcn.dlopen(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322600), 0);
                if (hLib != System.IntPtr.Zero)
                {
                    kCFStreamPropertyDataWritten = MonoMac.ObjCRuntime.Dlfcn.GetIntPtr(hLib, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322366));
                    MonoMac.ObjCRuntime.Dlfcn.dlclose(hLib);
                }
            }
            return kCFStreamPropertyDataWritten;
        }
        /// <summary>
        /// Opens the library at RZlcAODGj7(322600) and reads the pointer-sized value stored at the
        /// exported symbol typeName through GetIntPtr. That returns the contents, unlike
        /// ConstToCFConst, which returns the symbol's address. If dlopen fails it returns Zero; the
        /// handle is closed after the read.
        /// </summary>
        internal static IntPtr GetFrameworkSymbol(string typeName)
        {
            IntPtr iptrReturned = System.IntPtr.Zero;
            IntPtr hLib
                = MonoMac.ObjCRuntime.Dlfcn.dlopen(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322600), 0);
            if (hLib != System.IntPtr.Zero)
            {
                iptrReturned = MonoMac.ObjCRuntime.Dlfcn.GetIntPtr(hLib, typeName);
                MonoMac.ObjCRuntime.Dlfcn.dlclose(hLib);
            }
            return iptrReturned;
        }

        /// <summary>
        /// Frees a CoTaskMem block such as one from StringToHeap; Zero is ignored and any exception
        /// is swallowed.
        /// </summary>
        public static void FreeCoTaskMem(System.IntPtr mem)
        {
            try
            {
                if (mem != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(mem);
                }
            }
            catch { }
        }
        /// <summary>
        /// Copies a CFArray into object[] by reading all element handles into a CoTaskMem buffer of
        /// count pointers, then converting each through ManagedTypeFromCFType. Zero or an empty
        /// array returns null. Example: three elements on a 64-bit process need a 24-byte buffer
        /// read at offsets 0, 8 and 16. Element conversion catches its own exceptions, so the
        /// buffer is normally freed before returning.
        /// </summary>
        internal static object CFArrayToManagedArray(System.IntPtr ptr)
        {
            if (ptr == System.IntPtr.Zero)
                return null;

            int count = 0;
            count = CFArrayGetCount(ptr);

            if (count <= 0)
                return null;

            object[] ret = new object[count];
            // The buffer must hold count pointer-sized slots, since CFArrayGetValues writes one
            // handle per element of the range.
            IntPtr vals = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
            CFRange rng = new CFRange(0, count);
            CFArrayGetValues(ptr, rng, vals);

            for (int i = 0; i < count; i++)
            {
                IntPtr val = System.Runtime.InteropServices.Marshal.ReadIntPtr(vals, i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
                ret[i] = ManagedTypeFromCFType(ref val);
            }

            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(vals);
            return ret;
        }
        /// <summary>
        /// Reads a CFNumber into the managed type that matches its stored type: the float kinds
        /// become float, Float64 and Double become double, SInt64 and LongLong become long, and the
        /// other integer kinds are read as int through kCFNumberIntType. When CFNumberGetValue
        /// returns false, which it does when the value does not fit the requested type, the result
        /// stays null, and ManagedTypeFromCFType then turns it into string.Empty.
        /// </summary>
        internal static object CFNumberToManagedNumber(System.IntPtr ptr)
        {
            if (ptr == System.IntPtr.Zero)
                return null;


            object oReturned = null;
            CFNumberType typeID = CFNumberGetType(ptr);
            switch (typeID)
            {
                case CFNumberType.kCFNumberFloat32Type:
                case CFNumberType.kCFNumberFloatType:
                case CFNumberType.kCFNumberCGFloatType:
                    {
                        float data = 0f;
                        if (CFNumberGetValue(ptr, CFNumberType.kCFNumberFloatType, ref data))
                            oReturned = data;
                    }
                    break;
                case CFNumberType.kCFNumberFloat64Type:
                case CFNumberType.kCFNumberDoubleType:
                    {
                        double data = 0;
                        if (CFNumberGetValue(ptr, CFNumberType.kCFNumberDoubleType, ref data))
                            oReturned = data;
                    }
                    break;
                case CFNumberType.kCFNumberSInt8Type:
                case CFNumberType.kCFNumberSInt16Type:
                case CFNumberType.kCFNumberSInt32Type:
                case CFNumberType.kCFNumberCharType:
                case CFNumberType.kCFNumberShortType:
                case CFNumberType.kCFNumberIntType:
                case CFNumberType.kCFNumberLongType:
                case CFNumberType.kCFNumberCFIndexType:
                case CFNumberType.kCFNumberNSIntegerType:
                    {
                        Int32 data = 0;
                        if (CFNumberGetValue(ptr, CFNumberType.kCFNumberIntType, ref data))
                            oReturned = data;
                    }
                    break;
                case CFNumberType.kCFNumberSInt64Type:
                case CFNumberType.kCFNumberLongLongType:
                    {
                        System.Int64 data = 0;
                        if (CFNumberGetValue(ptr, CFNumberType.kCFNumberSInt64Type, ref data))
                            oReturned = data;
                    }
                    break;
            }
            return oReturned;
        }
        /// <summary>
        /// Zero gives null, which ManagedTypeFromCFType uses to fall through to its date attempt;
        /// otherwise it returns whatever CFStringGetValue returns.
        /// </summary>
        internal static string CFStringToManagedString(System.IntPtr ptr)
        {
            if (ptr == System.IntPtr.Zero)
                return null;

            return CFStringGetValue(ptr);
        }
        /// <summary>
        /// Adds the CFAbsoluteTime seconds to 2001-01-01 00:00:00 with DateTimeKind.Unspecified and
        /// no time-zone conversion. Example: 86400.0 gives 2001-01-02 00:00:00. A Zero handle
        /// returns DateTime.MinValue. The result is a non-null value type, so the date fallback in
        /// ManagedTypeFromCFType always produces something.
        /// </summary>
        internal static DateTime CFDateToDateTime(System.IntPtr ptr)
        {
            DateTime dtRetVal = DateTime.MinValue;
            if (ptr != System.IntPtr.Zero)
            {
                System.Double tval = CFDateGetAbsoluteTime(ptr);
     
                DateTime dtOld = new DateTime(2001, 1, 1, 0, 0, 0);
                dtRetVal = dtOld.AddSeconds(tval);
            }
            return dtRetVal;
        }
        /// <summary>
        /// Copies a CFDictionary into Dictionary&lt;object, object&gt;, converting each key and
        /// value through ManagedTypeFromCFType. Zero or an empty dictionary returns null.
        /// Dictionary.Add throws ArgumentException if two CF keys convert to equal managed values,
        /// for example two keys that both fall back to string.Empty; the exception reaches
        /// ManagedTypeFromCFType, which logs it and returns "".
        /// </summary>
        internal static object CFDictionaryToManagedDictionary(System.IntPtr ptr)
        {
            if (ptr == System.IntPtr.Zero)
                return null;

            int count = CFDictionaryGetCount(ptr);

            if (count <= 0)
                return null;

            // Two parallel buffers of count pointers each; index i in keys pairs with index i in
            // vals.
            System.IntPtr keys = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
            System.IntPtr vals = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(count * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
            CFDictionaryGetKeysAndValues(ptr, keys, vals);

            Dictionary<object, object> retDict = new Dictionary<object, object>();
            for (int i = 0; i < count; i++)
            {
                IntPtr key = System.Runtime.InteropServices.Marshal.ReadIntPtr(keys, i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
                IntPtr val = System.Runtime.InteropServices.Marshal.ReadIntPtr(vals, i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
                object oKey = ManagedTypeFromCFType(ref key);
                object oVal = ManagedTypeFromCFType(ref val);
                retDict.Add(oKey, oVal);
            }
            return retDict;
        }
        /// <summary>
        /// Copies the bytes of a CFData object into a new managed array one byte at a time from the
        /// pointer CFDataGetBytePtr returns. Zero or zero-length data returns null, so callers
        /// check CFDataGetLength first when they need an array.
        /// </summary>
        internal static byte[] CFDataToBytes(System.IntPtr ptr)
        {
            if (ptr == System.IntPtr.Zero)
                return null;

            int count = CFDataGetLength(ptr);

            if (count <= 0)
                return null;

            System.IntPtr iBuffer = CFDataGetBytePtr(ptr);
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; ++i)
                bytes[i] = System.Runtime.InteropServices.Marshal.ReadByte(iBuffer, i);
            return bytes;
        }
        #endregion
        #region 辅助方法
        /// <summary>
        /// Builds a CFString by encoding the text as UTF-8, wrapping the bytes in CFData, and
        /// having CoreFoundation decode them as UTF-8. Example: "é" becomes the two bytes C3 A9 and
        /// decodes back to one character. null returns Zero; an empty string gives zero-length
        /// data. The caller owns the returned string.
        /// </summary>
        public static IntPtr StringToCFString(string values)
        {
            IntPtr result = System.IntPtr.Zero;
            if (values != null)
            {
                byte[] numArray = System.Text.Encoding.UTF8.GetBytes(values);
                int length = numArray.Length;
                IntPtr pstrBuffer = CFDataCreateMutable(System.IntPtr.Zero, (UInt32)length);
                CFDataAppendBytes(pstrBuffer, numArray, (UInt32)length);
                result = CFStringCreateFromExternalRepresentation(System.IntPtr.Zero, pstrBuffer, CFStringEncoding.kCFStringEncodingUTF8);
            }
            return result;
        }

        /// <summary>
        /// Copies a string into CoTaskMem in the given encoding, followed by zero bytes; the caller
        /// frees it with FreeCoTaskMem. Null or empty input returns Zero. A null encoding uses
        /// StringToCoTaskMemAnsi. Example with UTF-8: "ab" encodes to 2 bytes and
        /// GetMaxByteCount(1) is 6, so 8 bytes are allocated and the last 6 stay zero.
        /// </summary>
        public static IntPtr StringToHeap(string src, Encoding encode)
        {
            if (String.IsNullOrEmpty(src))
                return IntPtr.Zero;

            if (encode == null)
                return System.Runtime.InteropServices.Marshal.StringToCoTaskMemAnsi(src); // NB: returns ANSI/MBCS bytes

            // Reserving the maximum byte count for one character gives a terminator wide enough
            // for any encoding, such as 2 bytes for UTF-16; the new array is zero-filled, so the
            // reserved tail acts as the terminator.
            int terminatorBytes = encode.GetMaxByteCount(1);

            char[] src16 = src.ToCharArray();
            int len = encode.GetByteCount(src16) + terminatorBytes;
            byte[] rgb = new byte[0];

            rgb = new byte[len];
            int byteCount = encode.GetBytes(src16, 0, src16.Length, rgb, 0);
            // Encoding the whole string must produce exactly the counted bytes; otherwise the
            // terminator would not sit at the end of the buffer, so the method throws.
            if (byteCount != rgb.Length - terminatorBytes)
                throw new NotSupportedException("GetBytes operation performed on a whole string was inconsistent for this encoding");

            IntPtr p = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(rgb.Length);
            if (p == IntPtr.Zero)
                throw new OutOfMemoryException();

            // The flag frees the unmanaged block only if Marshal.Copy throws, so on success
            // ownership passes to the caller.
            bool fCoTaskMemDone = false;
            try
            {
                System.Runtime.InteropServices.Marshal.Copy(rgb, 0, p, rgb.Length);
                fCoTaskMemDone = true;
            }
            finally
            {
                if (!fCoTaskMemDone)
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(p);
            }

            return p;
        }
        
        /// <summary>
        /// Reads the whole file and parses it through the byte-array overload. FileStream(path,
        /// FileMode.Open) requests read and write access, so the file must be writable, and a
        /// missing file throws.
        /// </summary>
        public static object ManagedPropertyListFromXMLData(string fileOnPC)
        {
            byte[] array = new byte[0];
            using (System.IO.FileStream stream = new System.IO.FileStream(fileOnPC, System.IO.FileMode.Open))
            {
                array = new byte[stream.Length];
                stream.Read(array, 0, (System.Int32)stream.Length);
            }
            return ManagedPropertyListFromXMLData(array);
        }

        /// <summary>
        /// Wraps the bytes in CFData, parses them as an immutable property list, and converts the
        /// root with ManagedTypeFromCFType. null input and a failed parse both return null. A
        /// successful parse of a root that converts to nothing returns string.Empty.
        /// </summary>
        public static object ManagedPropertyListFromXMLData(byte[] inBytes)
        {
            if (inBytes == null)
            {
                return null;
            }

            IntPtr pstrBuffer = CFDataCreateMutable(kCFAllocatorDefault, (UInt32)inBytes.Length);
            CFDataAppendBytes(pstrBuffer, inBytes, (UInt32)inBytes.Length);

            IntPtr nsErrorString = System.IntPtr.Zero;
            IntPtr hcfDictionary = CFPropertyListCreateFromXMLDataLastError(kCFAllocatorDefault, pstrBuffer, CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref nsErrorString);
            if (hcfDictionary != System.IntPtr.Zero)
                return CoreFoundation.ManagedTypeFromCFType(ref hcfDictionary);

            return null;
        }

        /// <summary>
        /// Reads a plist file with read-only access into CoTaskMem, wraps it in CFData, parses it,
        /// frees the data and the buffer, converts the parsed root, and then releases it. A failed
        /// parse returns null early; any exception, including a missing file, returns null. If
        /// CFDataCreate returns Zero, pcfDict stays Zero and the result is string.Empty.
        /// </summary>
        public static object ReadPlist_managed(string fileOnPC)
        {
            object dRet = null;
            try
            {
                IntPtr pstrBuffer = System.IntPtr.Zero;
                int iLen = 0;
                using (System.IO.FileStream stream = new System.IO.FileStream(fileOnPC, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    iLen = (int)stream.Length;
                    pstrBuffer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(iLen);
                    byte[] bFileData = new byte[iLen];
                    stream.Read(bFileData, 0, bFileData.Length);

                   
                    System.Runtime.InteropServices.Marshal.Copy(bFileData, 0, pstrBuffer, bFileData.Length);
                }

                IntPtr pData = System.IntPtr.Zero;
                IntPtr pcfDict = System.IntPtr.Zero;
                IntPtr pnsErrorString = System.IntPtr.Zero;

                // CFDataCreate takes its own copy of the bytes, which is why pstrBuffer can be
                // freed below while the parsed plist is still in use.
                pData = CFDataCreate(kCFAllocatorDefault, pstrBuffer, iLen);
                if (pData != System.IntPtr.Zero)
                {
                    pcfDict = CFPropertyListCreateFromXMLData(kCFAllocatorDefault, pData, CFPropertyListMutabilityOptions.kCFPropertyListImmutable, ref pnsErrorString);
                    if (pcfDict == System.IntPtr.Zero)
                        return null;
                }

                // The parsed plist does not depend on the CFData it came from, so the data and
                // buffer are released before conversion.
                if (pData != System.IntPtr.Zero)
                {
                    try
                    {
                        CFRelease(pData);
                    }
                    catch { }
                }
                if (pstrBuffer != System.IntPtr.Zero)
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pstrBuffer);


                dRet = CoreFoundation.ManagedTypeFromCFType(ref pcfDict);

               
                if (pcfDict != System.IntPtr.Zero)
                {
                    CFRelease(pcfDict);
                }
            }
            catch { }
            return dRet;
        }

        /// <summary>
        /// Writes a dictionary to a plist file through Foundation. Each top-level key is turned
        /// into an NSString with ToString, and each value into a CF handle wrapped in NSObject;
        /// null values get an empty NSObject. WriteToFile is called with atomically set to true.
        /// The result is true once no exception was thrown, whatever WriteToFile returned;
        /// exceptions are logged through Common.Log and give false.
        /// </summary>
        public static bool WritePlist(Dictionary<object, object> dict, string fileOnPC)
        {
            bool bResult = false;
            try
            {
                NSMutableDictionary nsDict = new NSMutableDictionary();
                foreach (KeyValuePair<object, object> kp in dict)
                {
                    if (kp.Value != null)
                        nsDict.Add(new NSString(kp.Key.ToString()), new NSObject(CFTypeFromManagedType(kp.Value)));
                    else
                        nsDict.Add(new NSString(kp.Key.ToString()), new NSObject());
                }
                nsDict.WriteToFile(fileOnPC, true);
                nsDict.Dispose();
                bResult = true;
            }
            catch(Exception ex)
            {
                Common.Log(ex.StackTrace, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322870));
            }
            return bResult;
        }

        /// <summary>
        /// Looks up dict[sectionkey][valuekey] in the plist named RZlcAODGj7(322894) inside
        /// Folder.AppResourceFolder. It returns null when the file, the section or the key is
        /// missing; the value comes back as the converted managed object.
        /// </summary>
        public static object getValueFromConfigPlist(string sectionkey, string valuekey)
        {
            object oRetVal = null;
            string strPath = System.IO.Path.Combine(Folder.AppResourceFolder, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322894));
            if (System.IO.File.Exists(strPath))
            {
                Dictionary<object, object> dict = CoreFoundation.ManagedPropertyListFromXMLData(strPath) as Dictionary<object, object>;
                if (dict.ContainsKey(sectionkey))
                {
                    Dictionary<object, object> sectionobj = dict[sectionkey] as Dictionary<object, object>;
                    if (sectionobj.ContainsKey(valuekey))
                        oRetVal = sectionobj[valuekey];
                }
            }
            return oRetVal;
        }
        /// <summary>
        /// Read-modify-write of one entry in the same config plist: it loads the file if present,
        /// removes any old value and the section, then adds the updated section back and rewrites
        /// the whole file with WritePlist. Example: with section S holding {a:1}, writing b=2 saves
        /// S as {a:1, b:2}. A missing file gives a new file holding only this section. The bool
        /// result of WritePlist is ignored.
        /// </summary>
        public static void writeValueToConfigPlist(string sectionkey, string valuekey, object value)
        {
            string strPath = System.IO.Path.Combine(Folder.AppResourceFolder, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322894));
            Dictionary<object, object> dict = new Dictionary<object, object>();
            Dictionary<object, object> sectionobj = new Dictionary<object, object>();
            if (System.IO.File.Exists(strPath))
            {
                dict = CoreFoundation.ManagedPropertyListFromXMLData(strPath) as Dictionary<object, object>;
                if (dict.ContainsKey(sectionkey))
                {
                    sectionobj = dict[sectionkey] as Dictionary<object, object>;
                    if (sectionobj.ContainsKey(valuekey))
                        sectionobj.Remove(valuekey);
                    dict.Remove(sectionkey);
                }
            }

            sectionobj.Add(valuekey, value);
            dict.Add(sectionkey, sectionobj);
            CoreFoundation.WritePlist(dict, strPath);
        }

        /// <summary>
        /// Converts the object to CF, serialises it as an XML plist into a memory write stream,
        /// fetches the written bytes through the kCFStreamPropertyDataWritten property, and saves
        /// them to strSavePath with FileMode.Create, replacing any existing file. It returns true
        /// only if a non-empty file was written; exceptions are swallowed and give false.
        /// </summary>
        public static bool CreatePlist(object objPlist, string strSavePath)
        {
            bool bRes = false;
            try
            {
                IntPtr hPlistObj = CoreFoundation.CFTypeFromManagedType(objPlist);
                IntPtr hStream = CFWriteStreamCreateWithAllocatedBuffers(System.IntPtr.Zero, System.IntPtr.Zero);
                

                if (hStream != System.IntPtr.Zero && CFWriteStreamOpen(hStream))
                {
                    IntPtr pError = System.IntPtr.Zero;
                    if (CFPropertyListWriteToStream(hPlistObj, hStream, CFPropertyListFormat.kCFPropertyListXMLFormat_v1_0, ref pError) > 0)
                    {
                        // The copied property is a new CFData holding everything written to the
                        // stream so far, which is why it is released after its bytes are read.
                        IntPtr pPropertyListData = kCFStreamPropertyDataWritten;
                        IntPtr pWriteFinalData = CFWriteStreamCopyProperty(hStream, pPropertyListData);
                        
                        //write to the file
                        if (CoreFoundation.CFDataGetLength(pWriteFinalData) > 0)
                        {
                            using (System.IO.FileStream fs = new System.IO.FileStream(strSavePath, System.IO.FileMode.Create))
                            {
                                byte[] data = CoreFoundation.CFDataToBytes(pWriteFinalData);
                                fs.Write(data, 0, data.Length);
                            }
                            bRes = true;
                        }
                        CFRelease(pWriteFinalData);
                    }
                    
                    CFWriteStreamClose(hStream);
                }
            }
            catch
            { }
            return bRes;
        }
        /// <summary>
        /// Same serialisation as CreatePlist in binary plist format, returning the bytes instead of
        /// writing a file. It returns null when conversion, writing or the stream fails, or nothing
        /// was produced.
        /// </summary>
        public static byte[] CreatePlistBinaryData(object objPlist)
        {
            byte[] bRet = null;
            try
            {
                IntPtr hPlistObj = CoreFoundation.CFTypeFromManagedType(objPlist);
                IntPtr hStream = CFWriteStreamCreateWithAllocatedBuffers(System.IntPtr.Zero, System.IntPtr.Zero);


                if (hStream != System.IntPtr.Zero && CFWriteStreamOpen(hStream))
                {
                    IntPtr pError = System.IntPtr.Zero;
                    if (CFPropertyListWriteToStream(hPlistObj, hStream, CFPropertyListFormat.kCFPropertyListBinaryFormat_v1_0, ref pError) > 0)
                    {
                        IntPtr pPropertyListData = kCFStreamPropertyDataWritten;
                        IntPtr pWriteFinalData = CFWriteStreamCopyProperty(hStream, pPropertyListData);

                        if (CoreFoundation.CFDataGetLength(pWriteFinalData) > 0)
                        {
                            bRet = CoreFoundation.CFDataToBytes(pWriteFinalData);
                        }
                        CFRelease(pWriteFinalData);
                    }

                    CFWriteStreamClose(hStream);
                }
            }
            catch
            { }
            return bRet;
        }
        /// <summary>
        /// Same serialisation as CreatePlist in XML format, decoding the output as UTF-8 and
        /// removing every occurrence of RZlcAODGj7(322840). It returns string.Empty on any failure.
        /// </summary>
        public static string CreatePlistString(object objPlist)
        {
            string strRet = string.Empty;
            try
            {
                IntPtr hPlistObj = CoreFoundation.CFTypeFromManagedType(objPlist);
                IntPtr hStream = CFWriteStreamCreateWithAllocatedBuffers(System.IntPtr.Zero, System.IntPtr.Zero);
                
                if (hStream != System.IntPtr.Zero && CFWriteStreamOpen(hStream))
                {
                    IntPtr pError = System.IntPtr.Zero;
                    if (CFPropertyListWriteToStream(hPlistObj, hStream, CFPropertyListFormat.kCFPropertyListXMLFormat_v1_0, ref pError) > 0)
                    {
                        IntPtr pPropertyListData = kCFStreamPropertyDataWritten;
                        IntPtr pWriteFinalData = CFWriteStreamCopyProperty(hStream, pPropertyListData);

                        if (CoreFoundation.CFDataGetLength(pWriteFinalData) > 0)
                        {
                            byte[] data = CoreFoundation.CFDataToBytes(pWriteFinalData);
                            strRet = Encoding.UTF8.GetString(data).Replace(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(322840), string.Empty);
                        }
                        CFRelease(pWriteFinalData);
                    }

                    CFWriteStreamClose(hStream);
                }
            }
            catch
            { }
            return strRet;
        }
        

        #endregion


        /// <summary>
        /// Lazily reads a version from the plist at ProgramFiles plus RZlcAODGj7(323146), key
        /// RZlcAODGj7(323218). Each character is kept if it equals RZlcAODGj7(1204) or appears in
        /// RZlcAODGj7(323254); all others are dropped. If the cleaned string has fewer than four
        /// '.'-separated parts, RZlcAODGj7(323282) is appended once per missing part. Example: two
        /// parts append it twice. Failures are logged and leave the cache null, so the getter
        /// returns null and retries on the next read.
        /// </summary>
        public static Version iTunesVersion
        {
            get
            {
                if (m_iTunesVersion == null)
                {
                    try
                    {
                        string systemfolder = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

                        string strPlistPath = systemfolder + iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323146);
                        NSDictionary pListTest = NSDictionary.FromFile(strPlistPath);
                        string strItunesVer = pListTest[new NSString(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323218))].ToString();

                        if (!string.IsNullOrEmpty(strItunesVer))
                        {
                            string strTempVer = string.Empty;
                            for (int i = 0; i < strItunesVer.Length; i++)
                            {
                                if (strItunesVer.Substring(i, 1) != iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(1204))
                                {
                                    if (iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323254).IndexOf(strItunesVer.Substring(i, 1)) != -1)
                                    {
                                        strTempVer = strTempVer + strItunesVer.Substring(i, 1);
                                    }
                                }
                                else
                                {
                                    strTempVer = strTempVer + iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(1204);
                                }
                            }
                            strItunesVer = strTempVer;

                            string[] _prog = strItunesVer.Split(new char[] { '.' });
                            if (_prog.Length < 4)
                            {
                                // The bound is fixed from _prog.Length before the loop, so the
                                // loop runs exactly 4 minus the original part count times.
                                for (int i = 0; i < 4 - _prog.Length; i++)
                                {
                                    strItunesVer += iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323282);
                                }
                            }
                        }
                        else
                        {
                            // An empty version value is replaced by RZlcAODGj7(323290) before
                            // parsing.
                            strItunesVer = iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323290);
                        }

                        Common.Log(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323312) + strItunesVer, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323340));

                        m_iTunesVersion = new Version(strItunesVer);
                    }
                    catch (Exception ex)
                    {
                        Common.Log(ex, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323340));
                    }
                }
                return m_iTunesVersion;
            }
        }
        /// <summary>
        /// Lazily reads a version from the plist at the absolute path RZlcAODGj7(323610), key
        /// RZlcAODGj7(323218), filters characters the same way as iTunesVersion, and then adjusts
        /// the part count. With fewer than four filtered parts, RZlcAODGj7(323282) is appended to
        /// the unfiltered value; with more than four, only the first four filtered parts are kept.
        /// Any exception is logged, and the result falls back to Version(RZlcAODGj7(323290)).
        /// </summary>
        public static Version MobileDeviceVersion
        {
            get
            {
                if (m_MobileDeviceVersion == null)
                {
                    try
                    {
                        string strPlistPath = iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323610);
                        NSDictionary pListTest = NSDictionary.FromFile(strPlistPath);
                        string strVersion = pListTest[new NSString(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323218))].ToString();

                        string[] _prog = strVersion.Split(new char[] { '.' });
                        string tempStr = string.Empty;

                        System.Console.WriteLine(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323796) + strVersion);

                        for (int i = 0; i < strVersion.Length; i++)
                        {
                            if (strVersion.Substring(i, 1) != iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(1204))
                            {
                                if (iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323254).IndexOf(strVersion.Substring(i, 1)) != -1)
                                {
                                    tempStr = tempStr + strVersion.Substring(i, 1);
                                }
                            }
                            else
                            {
                                tempStr = tempStr + iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(1204);
                            }
                        }
                        
                        // The part count is taken from the filtered text tempStr, but the padding
                        // below appends to strVersion, and exactly four parts leave strVersion
                        // unchanged.
                        _prog = tempStr.Split(new char[] { '.' });
                        if (_prog.Length < 4)
                        {
                            for (int i = 0; i < 4 - _prog.Length; i++)
                            {
                                strVersion += iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323282);
                            }
                        }
                        else if (_prog.Length > 4)
                        {
                            // Rebuilds the first four parts, with RZlcAODGj7(1204) after each of
                            // the first three. Example: parts p0..p4 give p0, sep, p1, sep, p2,
                            // sep, p3.
                            string tempstr = string.Empty;
                            for (int i = 0; i < 4; i++)
                            {
                                if (i < 3)
                                {
                                    tempstr = tempstr + _prog[i] + iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(1204);
                                }
                                else
                                {
                                    tempstr += _prog[i];
                                }
                            }
                            strVersion = tempstr;
                        }

                        m_MobileDeviceVersion = new Version(strVersion);
                    }
                    catch (Exception ex1)
                    {
                        Common.LogException(ex1.Message, iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323876));
                    }
                    // Runs after any failure, so this getter returns a Version from then on unless
                    // the fallback string itself fails to parse.
                    if (m_MobileDeviceVersion == null)
                        m_MobileDeviceVersion = new Version(iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323290));
                }
                return m_MobileDeviceVersion;
            }
        }

        /// <summary>
        /// Passes the string RZlcAODGj7(323948) to Common.OpenExplorer.
        /// </summary>
        public static void JumpToCourse()
        {
            string CourseSrc = iHSrm4I89vQ2Mr8trD.zIl581Hj4snAmQyjXo.RZlcAODGj7(323948);
            Common.OpenExplorer(CourseSrc);
        }

        /// <summary>
        /// Calls ToString on iTunesVersion, so it throws NullReferenceException whenever that
        /// getter returns null.
        /// </summary>
        public static string iTunesVersionString
        {
            get
            {
                return iTunesVersion.ToString();
            }
        }

        public static bool CheckiTunesVersion()
        {
            return true;
        }

        /// <summary>
        /// Forwards AirTrafficHost.FrameworkPath unchanged.
        /// </summary>
        public static string AirTrafficHostDllPath
        {
            get
            {
                return AirTrafficHost.FrameworkPath;
            }
        }
    }
}
