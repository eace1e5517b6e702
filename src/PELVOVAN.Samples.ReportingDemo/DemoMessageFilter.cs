/*
 * Installs a COM message filter for the current thread and puts the previous one back on disposal.
 * RegisterNew wraps a new instance in a COM IMessageFilter pointer, registers it with
 * CoRegisterMessageFilter and keeps the previous filter it returns; Dispose registers that saved
 * pointer again. While installed, incoming calls are accepted, calls rejected with retry-later are
 * retried, and pending messages get default processing.
 */
using System;
using System.Runtime.InteropServices;

namespace PELVOVAN.Samples.ReportingDemo
{
    public sealed class DemoMessageFilter : IMessageFilter
    {
        /// <summary>
        /// Filter that was active before RegisterNew; zero when none was registered.
        /// </summary>
        private IntPtr _oldFilter = IntPtr.Zero;

     
        public static DemoMessageFilter RegisterNew()
        {
            IntPtr previousFilter;

            var filter = new DemoMessageFilter();

            var iFilter = Marshal.GetComInterfaceForObject(filter, typeof(IMessageFilter));

            int hr = NativeMethods.CoRegisterMessageFilter(iFilter, out previousFilter);

            // A nonzero HRESULT means registration failed; no instance is returned then, so there
            // is nothing to restore.
            if (hr != 0)
            {
                throw new Exception("Registering MessageFilter failed.");
            }

            filter._oldFilter = previousFilter;
            return filter;
        }

        public void Dispose()
        {
            IntPtr previousFilter;
            // Restore the old IMessageFilter
            int hr = NativeMethods.CoRegisterMessageFilter(_oldFilter, out previousFilter);

            if (hr != 0)
            {
                System.Diagnostics.Trace.TraceError("Restoring previous MessageFilter failed.");
            }
            _oldFilter = IntPtr.Zero;
        }      

        #region IMessageFilter Members

        public int HandleInComingCall(uint callType, IntPtr taskCaller, uint tickCount, INTERFACEINFO[] interfaceInfo)
        {
            System.Diagnostics.Trace.WriteLine("DemoMessageFilter: HandleInComingCall");
            return 0; //SERVERCALL_ISHANDLED
        }

        public int RetryRejectedCall(IntPtr taskCallee, uint tickCount, uint rejectType)
        {
            System.Diagnostics.Trace.WriteLine("DemoMessageFilter: RetryRejectedCall");
            // Asks COM to retry after 100 milliseconds when the server asks to retry later;
            // otherwise the call is cancelled.
            if (rejectType == 2) //SERVERCALL_RETRYLATER
            {
                return 100;
            }
            return -1;
        }

        public int MessagePending(IntPtr taskCallee, uint tickCount, uint pendingType)
        {
            System.Diagnostics.Trace.WriteLine("DemoMessageFilter: MessagePending");
            return 2; //PENDINGMSG_WAITDEFPROCESS
        }

        #endregion
    }
}
