using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace PELVOVAN.Internal.Common.NativeMethodWrappers
{
    // The user32 calls of this assembly, not PELVOVAN.Internal's NativeMethods.
    using NativeMethods = PELVOVAN.TextControlAdapters.WordOffice10.NativeMethods;

    /// <summary>
    /// Describes a window for the log: handle, class, caption and the process that owns it.
    /// </summary>
    internal static class WindowHandleHelper
    {
        internal static string GetWindowProcessInfo(IntPtr windowHandle)
        {
            var className = new StringBuilder(256);
            var caption = new StringBuilder(256);
            NativeMethods.GetClassName(windowHandle, className, className.Capacity);
            NativeMethods.GetWindowText(windowHandle, caption, caption.Capacity);
            NativeMethods.GetWindowThreadProcessId(windowHandle, out var processId);

            string processName;
            try
            {
                using (var process = Process.GetProcessById(processId))
                {
                    processName = process.ProcessName;
                }
            }
            catch (ArgumentException)
            {
                // The process has ended (or the handle was no window).
                processName = string.Empty;
            }

            return string.Format(CultureInfo.InvariantCulture, "HWND=0x{0} Class=[{1}] Caption=[{2}] ProcessId={3} Process=[{4}]",
                windowHandle.ToString("X8"), className, caption, processId, processName);
        }
    }
}
