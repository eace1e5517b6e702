namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The IOleWindow Interface
    /// </summary>
    [ComImport]
    [Guid("00000114-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleWindow
    {
        /// <summary>
        /// Gets the Window Handle
        /// </summary>
        /// <param name="phwnd">The Window Handle</param>
        void GetWindow(out IntPtr phwnd);

        /// <summary>
        /// Determines whether context-sensitive help mode should be entered.
        /// </summary>
        /// <param name="enterMode">The enter Mode</param>
        void ContextSensitiveHelp([In, MarshalAs(UnmanagedType.Bool)] bool enterMode);
    }
}
