using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.Internal.Common.SharedCode
{
    /// <summary>
    /// The Win32 message pump of a reporting thread that has no UI message loop of its own.
    /// </summary>
    internal static class PelvovanWin32Imports
    {
        /// <summary>
        /// Dispatches the messages of the calling thread until WM_QUIT arrives.
        /// </summary>
        internal static void MessagePump()
        {
            MSG msg;
            while (GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }
        }

        /// <summary>
        /// Posts the message to the message queue of the calling thread.
        /// </summary>
        internal static void PostMessage(WindowsMessages message)
        {
            PostThreadMessage(GetCurrentThreadId(), (uint)message, IntPtr.Zero, IntPtr.Zero);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSG
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int ptX;
            public int ptY;
        }

        [DllImport("user32.dll")]
        private static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostThreadMessage(uint threadId, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();
    }
}
