#region

using System;
using System.Runtime.InteropServices;
using System.Windows;

#endregion

namespace PELVOVAN.Samples.ReportingDemo
{
    internal static class NativeMethods
    {
        /// <summary>
        /// MONITORINFO is passed by reference as a class, so the native call fills the caller's
        /// instance.
        /// </summary>
        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hmonitor, MainWindow.MONITORINFO lpmi);

        [DllImport("User32"), ]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);

        /// <summary>
        /// Returns an HRESULT and hands back the previously registered filter, which a caller can
        /// later re-register to restore it.
        /// </summary>
        [DllImport("ole32.dll")]
        internal static extern int CoRegisterMessageFilter(IntPtr messageFilter, out IntPtr oldMessageFilter);
    }

    /// <summary>
    /// Event Handler called when layout is selected.
    /// </summary>
    public delegate void LayoutSelectedEventHandler(object sender, EventArgs e);

    /// <summary>
    /// Event Handler called when layout ok or cancel is pressed.
    /// </summary>
    public delegate void MessageResultEventHandler(object sender, EventArgs e);
}
