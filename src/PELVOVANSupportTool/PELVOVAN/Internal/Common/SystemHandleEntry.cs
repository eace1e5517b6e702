/*
 * Sequential-layout record that mirrors one entry of a native system handle table.
 */
using System;

namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724509.aspx
    // http://forum.sysinternals.com/examples-for-fsctl-that-dont-access-device_topic18038.html

    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential)]
    internal struct SystemHandleEntry
    {
        /// <summary>
        /// The process that owns the handle.
        /// </summary>
        public uint OwnerPid;
        public byte ObjectType;
        public byte HandleFlags;
        /// <summary>
        /// Only 16 bits wide, so handle values above 65535 cannot be held.
        /// </summary>
        public ushort HandleValue;
        /// <summary>
        /// Pointer-sized, so the struct's size and field offsets differ between 32-bit and 64-bit
        /// processes.
        /// </summary>
        public IntPtr ObjectPointer;
        public int AccessMask;
    }
}
