/*
 * Bit flags for STARTUPINFO dwFlags, with only the show-window bit defined.
 */
using System;

namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms683233.aspx

    [Flags]
    internal enum StartupinfoFlags : uint
    {
        STARTF_USESHOWWINDOW = 0x00000001
    }
}
