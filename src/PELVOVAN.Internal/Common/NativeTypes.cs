using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// NTSTATUS values returned by the ntdll query functions.
    /// </summary>
    internal enum NTStatus : uint
    {
        Success = 0x00000000,
        BufferOverflow = 0x80000005,
        InfoLengthMismatch = 0xC0000004
    }

    /// <summary>
    /// Information classes of NtQuerySystemInformation.
    /// </summary>
    internal enum SystemInformationClass
    {
        SystemHandleInformation = 16
    }

    /// <summary>
    /// Information classes of NtQueryObject.
    /// </summary>
    internal enum ObjectInformationClass
    {
        ObjectBasicInformation = 0,
        ObjectNameInformation = 1,
        ObjectTypeInformation = 2
    }

    /// <summary>
    /// Access rights of OpenProcess.
    /// </summary>
    [Flags]
    internal enum ProcessAccessRights : uint
    {
        DupHandle = 0x00000040,
        All = 0x001F0FFF
    }

    /// <summary>
    /// Flags of FlashWindowEx.
    /// </summary>
    [Flags]
    internal enum FLASHW : uint
    {
        STOP = 0,
        CAPTION = 1,
        TRAY = 2,
        ALL = 3,
        TIMER = 4,
        TIMERNOFG = 12
    }

    /// <summary>
    /// The FLASHWINFO structure of FlashWindowEx.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct FLASHWINFO
    {
        public uint Size;
        public IntPtr Hwnd;
        public uint Flags;
        public uint Count;
        public uint Timeout;
    }
}
