/*
 * Lets a lock-timeout exception find out where the thread that holds a contended object is stuck.
 * Constructing the exception registers that object in a shared static table with an unsignaled
 * ManualResetEvent. When the holding code later calls ReportStackTraceIfError with the same
 * object, the event is set and the table entry is replaced by that thread's StackTrace.
 * GetBlockingStackTrace waits up to the given seconds for that swap and then reads the entry, and
 * ToString appends whatever trace it found.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Threading;

namespace PELVOVAN.Internal.Common.Exceptions
{
  [Serializable]
    internal class PELVOVANAdvancedLockTimeoutException : PELVOVANExceptionBase
    {

        #region Static Members

        /// <summary>
        /// Keyed by the monitored object. The value is a ManualResetEvent while a report is awaited
        /// and a StackTrace once one arrives. Every read and write locks on the table itself.
        /// </summary>
        private static readonly Hashtable TrackingList = new Hashtable();
        private object _objectReference;
        private StackTrace _blockStackTrace;

        public static void ReportStackTraceIfError(object obj)
        {
            lock (TrackingList)
            {
                // Objects with no pending timeout are ignored, so callers can invoke this
                // unconditionally.
                if (!TrackingList.ContainsKey(obj))
                {
                    return;
                }

                var signal = TrackingList[obj] as ManualResetEvent;
                if (null != signal)
                {
                    signal.Set();
                }

                // Captured on the calling thread, so the trace shows the holder's stack. A later
                // call for the same object overwrites it with a newer trace.
                TrackingList[obj] = new StackTrace();
            }
        }

        #endregion
      /// <summary>
      /// timeSpan.Seconds is only the seconds component, so a span of 1 minute 30 seconds formats
      /// as 30.
      /// </summary>
      public PELVOVANAdvancedLockTimeoutException(string message, object productActiveCallMonitor, TimeSpan timeSpan) : base(string.Format(StateServicesLocalizedMessages.CmProductActiveCallMonitorNotSignaledWithin, timeSpan.Seconds, message), null, true)
        {
            lock (TrackingList)
            {
                var signaled = new ManualResetEvent(false);

                // Assigning by key replaces any earlier entry for the object, including a trace
                // that was already reported.
                TrackingList[productActiveCallMonitor] = signaled;
            }

            _objectReference = productActiveCallMonitor;

        }

        internal PELVOVANAdvancedLockTimeoutException(string message) : base(message, null, true) { }

        #region Serialization support

        // Serialization constructor

        protected PELVOVANAdvancedLockTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Methods

        /// <summary>
        /// Zero skips waiting and returns only a trace that has already been reported.
        /// </summary>
        public StackTrace GetBlockingStackTrace(int timeToWaitSeconds)
        {
            if (timeToWaitSeconds < 0)
            {
                throw new InvalidOperationException(string.Format(StateServicesLocalizedMessages.PelvovanCantWaitNegative, timeToWaitSeconds));
            }

            ManualResetEvent stackTraceSignal;
            lock (TrackingList)
            {
                stackTraceSignal = TrackingList[_objectReference] as ManualResetEvent;
            }

            if (timeToWaitSeconds > 0 && null != stackTraceSignal)
            {
                // The result of WaitOne is ignored. On timeout the entry is still the event, so
                // the later cast yields null.
                stackTraceSignal.WaitOne(TimeSpan.FromSeconds(timeToWaitSeconds), false);
            }

            lock (TrackingList)
            {
                // Cached so that ToString can include it.
                _blockStackTrace = TrackingList[_objectReference] as StackTrace;
            }

            return _blockStackTrace;
        }

        /// <summary>
        /// The blocking trace appears only after GetBlockingStackTrace has returned a non-null
        /// trace.
        /// </summary>
        public override string ToString()
        {
            string returnValue = base.ToString();
            if (null != _blockStackTrace)
            {
                returnValue = returnValue + StateServicesLocalizedMessages.PelvovanStackTraceLocks + _blockStackTrace;
            }

            return returnValue;
        }

        #endregion
    }
}
