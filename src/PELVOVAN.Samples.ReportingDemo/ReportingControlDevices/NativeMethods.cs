/*
 * Declares a P/Invoke binding to the Win32 MessageBox function in user32.dll, which marshals
 * strings as Unicode, plus the error-icon flag value.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ReportingControlDevices
{
    public class NativeMethods
    {
        internal const int MB_ICONERROR = 0x10;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern MessageBoxResult MessageBox(
            IntPtr wnd,
            String text,
            String caption,
            Int32 options
        );
    }
}
