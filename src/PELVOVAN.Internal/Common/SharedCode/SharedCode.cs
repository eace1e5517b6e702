using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.Internal.Common.SharedCode
{
    /// <summary>
    /// Window helpers shared by the reporting object and the text control adapters.
    /// </summary>
    internal static class SharedCode
    {
        /// <summary>
        /// Brings the window to the foreground even when this process does not own the foreground:
        /// the input of this thread is attached to the thread of the foreground window (or of
        /// <paramref name="foregroundWindow"/>, when given) for the time of the call.
        /// </summary>
        /// <returns>True when the window became the foreground window.</returns>
        public static bool ForceSetForegroundWindow(IntPtr window, IntPtr foregroundWindow)
        {
            try
            {
                IntPtr current = foregroundWindow != IntPtr.Zero ? foregroundWindow : NativeMethods.GetForegroundWindow();
                uint foregroundThread = NativeMethods.GetWindowThreadProcessId(new HandleRef(null, current), out _);
                uint thisThread = NativeMethods.GetCurrentThreadId();
                bool attached = foregroundThread != 0 && foregroundThread != thisThread
                                && NativeMethods.AttachThreadInput(thisThread, foregroundThread, true);
                try
                {
                    NativeMethods.BringWindowToTop(window);
                    return NativeMethods.SetForegroundWindow(window);
                }
                finally
                {
                    if (attached)
                    {
                        NativeMethods.AttachThreadInput(thisThread, foregroundThread, false);
                    }
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                PELVOVANContainer.CurrentLog.Debug("No foreground window handling on this platform.");
                return false;
            }
        }
    }
}
