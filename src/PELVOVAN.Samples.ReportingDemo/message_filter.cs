/*
 * Declares COM's message filter interface under its standard IID, plus the struct its
 * incoming-call method receives, so a managed object can be passed to CoRegisterMessageFilter to
 * steer calls while a thread is busy.
 */
#region

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#endregion

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// The registered message filter to handle COM errors.
    /// </summary>
    [ComImport, ComConversionLoss, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     Guid("00000016-0000-0000-C000-000000000046")]
    public interface IMessageFilter
    {
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int HandleInComingCall([In] uint callType, IntPtr taskCaller, [In] uint tickCount,
            [In, MarshalAs(UnmanagedType.LPArray)] INTERFACEINFO[] interfaceInfo);

        /// <summary>
        /// Returning -1 cancels the rejected call; another value is a wait in milliseconds before
        /// COM retries.
        /// </summary>
        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int RetryRejectedCall(IntPtr taskCallee, [In] uint tickCount, [In] uint rejectType);

        [PreserveSig]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int MessagePending(IntPtr taskCallee, [In] uint tickCount, uint pendingType);
    }

    /// <summary>
    /// Sequential, 4-byte-packed layout follows the native struct: interface pointer, IID, method
    /// number.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct INTERFACEINFO
    {
        [MarshalAs(UnmanagedType.IUnknown)]
        public object Punk;
        public Guid Iid;
        public ushort Method;
    };
}
