/*
 * Sequential-layout mirror of the native counted UTF-16 string header.
 */
using System;

namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms724509.aspx
    // http://forum.sysinternals.com/examples-for-fsctl-that-dont-access-device_topic18038.html

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
    internal struct UNICODE_STRING
    {
        /// <summary>
        /// Lengths are in bytes, not characters, and the text need not end in a null.
        /// </summary>
        public ushort Length;
        public ushort MaximumLength;
        /// <summary>
        /// Points into unmanaged memory; the struct itself holds no characters.
        /// </summary>
        public IntPtr Buffer;
    }
}
