using System;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// This class provides an SafeHandle on a raw critical handle
    /// </summary>
    #pragma warning disable CA1001
    internal sealed class CriticalObjectHandle : CriticalHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Pass an existing unmanaged handle as IntPtr to this class. That will also set the handle.
        /// </summary>
        /// <param name="preexistingHandle">P/Invoked handle.</param>
        internal CriticalObjectHandle(IntPtr preexistingHandle)
        {
            // The handle is taken over as given. No validity check is made beyond the base class's
            // 0/-1 rule.
            this.SetHandle(preexistingHandle);
        }

        /// <summary>
        /// Prevent default constructor from being used.
        /// </summary>
        private CriticalObjectHandle()
        {
        }

        /// <summary>
        /// Releases the critical handle.
        /// </summary>
        /// <returns>Returns true in case of success.</returns>
        protected override bool ReleaseHandle()
        {
            // Reports success without closing anything, so the underlying handle is not freed by
            // this wrapper and remains the responsibility of whoever created it.
            return true;
        }
    }
    #pragma warning restore CA1001
}
