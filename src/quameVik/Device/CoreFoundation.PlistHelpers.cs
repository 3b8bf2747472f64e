using System;

namespace quameVik.Device
{
    /// <summary>
    /// CFString encodings the code passes to CoreFoundation.
    /// </summary>
    internal enum CFStringEncoding : uint
    {
        kCFStringEncodingUTF8 = 0x08000100
    }

    public static partial class CoreFoundation
    {
        // Keys and values of the installation service's messages.
        public const string AFC_INSTALLATION_PROXY = "com.apple.mobile.installation_proxy";
        public const string AFC_APPLICATION_UNINSTALL = "Uninstall";
        public const string AFC_COMMAND = "Command";
        public const string AFC_APPLICATION_IDENTIFIER = "ApplicationIdentifier";
        public const string AFC_PACKAGE_PATH = "PackagePath";
        public const string AFC_PERCENT_COMPLETE = "PercentComplete";
        public const string AFC_STATUS = "Status";
        public const string AFC_ERROR_DESCRIPTION = "ErrorDescription";

        /// <summary>
        /// A new, empty mutable data buffer that a property list is written into.
        /// </summary>
        internal static IntPtr ReferenceXmlFromPropertyList(IntPtr allocator, IntPtr capacity)
        {
            return CFDataCreateMutable(allocator, (uint)capacity.ToInt64());
        }

        internal static bool CFDataEnable(IntPtr data)
        {
            return data != IntPtr.Zero && CFGetTypeID(data) == CFDataGetTypeID();
        }

        /// <summary>
        /// Writes the property list in the given format and appends the bytes to data. Returns the
        /// number of bytes written, 0 when the list cannot be written.
        /// </summary>
        internal static int CFPropertyListIsValid(IntPtr plist, IntPtr data, CFPropertyListFormat format, ref IntPtr error)
        {
            int written = 0;
            IntPtr stream = CFWriteStreamCreateWithAllocatedBuffers(kCFAllocatorDefault, kCFAllocatorDefault);
            if (stream == IntPtr.Zero)
            {
                return written;
            }
            if (CFWriteStreamOpen(stream))
            {
                written = CFPropertyListWriteToStream(plist, stream, format, ref error);
                if (written > 0)
                {
                    IntPtr bytes = CFWriteStreamCopyProperty(stream, GetStreamPropertyDataWritten());
                    if (bytes != IntPtr.Zero)
                    {
                        CFDataAppendBytes(data, CFDataGetBytePtr(bytes), (uint)CFDataGetLength(bytes));
                        CFRelease(bytes);
                    }
                }
                CFWriteStreamClose(stream);
            }
            CFRelease(stream);
            return written;
        }

        /// <summary>
        /// Hands back the written data as the stream's memory (the caller releases it) and releases
        /// the unused stream.
        /// </summary>
        internal static IntPtr CFWriteStreamReferenceMemoryStream(IntPtr data, IntPtr stream)
        {
            if (stream != IntPtr.Zero)
            {
                CFRelease(stream);
            }
            return CFRetain(data);
        }

        internal static IntPtr GetMutableFooterDataReturndPointer(IntPtr memory)
        {
            return CFDataGetBytePtr(memory);
        }

        internal static int GetFooterDataSize(IntPtr memory)
        {
            return CFDataGetLength(memory);
        }

        /// <summary>
        /// The text of a CFString: straight from its UTF-16 buffer when CF exposes one, else copied out.
        /// </summary>
        internal static string CFStringGetValue(IntPtr cfString)
        {
            int length = CFStringGetLength(cfString);
            IntPtr chars = CFStringGetCharactersPtr(cfString);
            if (chars != IntPtr.Zero)
            {
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(chars, length);
            }
            IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(Math.Max(length, 1) * 2);
            try
            {
                CFStringGetCharacters(cfString, new CFRange(0, length), buffer);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(buffer, length);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
