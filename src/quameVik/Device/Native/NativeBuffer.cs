/*
 * Pairs an unmanaged pointer with an int length; until a caller sets them they stay IntPtr.Zero
 * and 0.
 */
using System;

namespace quameVik.Device.Native
{
    class NativeBuffer
    {
        public IntPtr Pointer;
        public int Length;

        public NativeBuffer()
        {
        }
    }

    
}
