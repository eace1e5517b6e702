using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.UserWorkflows.Runtime
{
    /// <summary>
    /// The terminal services (remote desktop) session the process runs in.
    /// </summary>
    internal static class WTSInfo
    {
        private const int WTS_CURRENT_SESSION = -1;

        private const int WTSClientNameInfoClass = 10;

        /// <summary>
        /// The name of the client machine of the current remote session; empty when the process
        /// does not run in a remote session (or where there are no terminal services).
        /// </summary>
        internal static string WTSClientName
        {
            get
            {
                IntPtr buffer;
                int bytesReturned;
                try
                {
                    if (!WTSQuerySessionInformation(IntPtr.Zero, WTS_CURRENT_SESSION, WTSClientNameInfoClass, out buffer, out bytesReturned))
                    {
                        return string.Empty;
                    }
                }
                catch (DllNotFoundException)
                {
                    return string.Empty;
                }

                try
                {
                    return Marshal.PtrToStringUni(buffer) ?? string.Empty;
                }
                finally
                {
                    WTSFreeMemory(buffer);
                }
            }
        }

        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, int wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("wtsapi32.dll")]
        private static extern void WTSFreeMemory(IntPtr memory);
    }
}
