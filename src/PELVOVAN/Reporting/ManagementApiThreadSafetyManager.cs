using System;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Reporting.Exceptions;

namespace PELVOVAN.Reporting
{
    // This class helps catching threading violations in any client program
    //  that uses the PELVOVAN Management APIs. The first call records the owning thread;
    //  later calls from another thread throw, unless the process runs in-proc and
    //  enforcement has not been switched on via IsEnforce.
    internal sealed class ManagementApiThreadSafetyManager
    {
        bool _isEnforce = false;
        int? threadId = null;

        public ManagementApiThreadSafetyManager()
        {
        }

        internal bool IsEnforce
        {
            get { return _isEnforce; }
            // Setting the flag, to either value, also rebinds the owner to the thread that sets
            // it.
            set
            {
                threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                _isEnforce = value;
            }
        }

        internal void CheckConsistency()
        {
            // The first call only records the owning thread and never throws.
            if (threadId == null)
            {
                threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                return;
            }

            // Once an owner is recorded, this is true exactly when the caller runs on a different
            // thread.
            bool isAppDomainMT = (threadId == null || threadId != Thread.CurrentThread.ManagedThreadId);
            //'isInProcPELVOVAN' is 'true' if currently running inside a host process, otherwise, it is external PELVOVAN Client and 'false'
            bool isInProcPELVOVAN = PELVOVANContainer.ProcessInfo.FileName.ToLower().Contains("cloudserver") || PELVOVANContainer.ProcessInfo.FileName.ToLower().Contains("speach");
            // A call from another thread throws unless the process name matches one of the
            // in-process hosts and enforcement is off.
            bool isExtPELVOVAN = isAppDomainMT && (IsEnforce || (!isInProcPELVOVAN));
            if (isExtPELVOVAN)
            {
                string message = string.Format("This is an non-premitted attempt to call a Control API from a different thread or in a mix of MT and ST mode. Control object is in thread {0} while request is coming from {1}", threadId, System.Threading.Thread.CurrentThread.ManagedThreadId);
                throw new PELVOVANThreadSafetyException(message);
            }
        }
    }
}
