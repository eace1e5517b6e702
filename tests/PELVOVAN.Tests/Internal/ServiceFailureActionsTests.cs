using System;
using System.Runtime.InteropServices;
using PELVOVAN.Internal.Common;
using Xunit;

namespace PELVOVAN.Tests.Internal
{
    public class ServiceFailureActionsTests
    {
        [Fact]
        public void TheActionsPointerTakesAFullPointerInTheNativeLayout()
        {
            // Win32 layout: DWORD, two string pointers, DWORD, SC_ACTION pointer, each DWORD padded to a pointer.
            Assert.Equal(4 * IntPtr.Size, (int)Marshal.OffsetOf(typeof(SERVICE_FAILURE_ACTIONS), "LpsahnActions"));
            Assert.Equal(5 * IntPtr.Size, Marshal.SizeOf(typeof(SERVICE_FAILURE_ACTIONS)));
        }
    }
}
