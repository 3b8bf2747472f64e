/*
 * Declares a struct marshalled to unmanaged code as an inline, unpadded block of exactly 128
 * bytes.
 */
using System.Runtime.InteropServices;

namespace Buffers
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct ByteBlock
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public byte[] Data;
    }
}
