/*
 * Wraps a window handle so it is closed through NativeMethods.CloseHandle on release, but only
 * when the handle is owned.
 */
using PELVOVAN.Internal.Common;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace PELVOVAN.Internal.Common
{
    internal sealed class HwndSafeHandle : SafeHandle
    {
        internal HwndSafeHandle(IntPtr hwnd, bool ownsHandle) : base(IntPtr.Zero, ownsHandle)
        {
            SetHandle(hwnd);
        }

        private HwndSafeHandle() : base(IntPtr.Zero, true) { }

        /// <summary>
        /// A zero handle counts as invalid, so no release happens for it.
        /// </summary>
        public override bool IsInvalid => handle == IntPtr.Zero;

        public bool Equals(IntPtr other) => other == handle;

        /// <summary>
        /// Formats as hex with at least four digits; 26 gives "001A".
        /// </summary>
        public override string ToString() => handle.ToString(("X4"));

        protected override bool ReleaseHandle()
        {
            var result = NativeMethods.CloseHandle(handle);

            // Zeroing marks the handle invalid after closing.
            handle = IntPtr.Zero;

            return result;
        }
    }
}
