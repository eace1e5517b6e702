/*
 * Wraps an existing native handle value in a critical handle that treats zero and -1 as invalid,
 * and whose release closes nothing.
 */
using System;

using Microsoft.Win32.SafeHandles;

namespace PELVOVAN.Internal.Common
{
    internal sealed class CriticalObjectHandle : CriticalHandleZeroOrMinusOneIsInvalid
    {
        internal CriticalObjectHandle(IntPtr preexistingHandle)
        {
            this.SetHandle(preexistingHandle);
        }

        private CriticalObjectHandle()
        {
        }

        protected override Boolean ReleaseHandle()
        {
            return true;
        }
    }
}
