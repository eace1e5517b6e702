/*
 * Wraps a SendOrPostCallback together with a stack-info string and three timestamps. It converts
 * implicitly to a plain SendOrPostCallback that forwards to the wrapped one, so the wrapper can go
 * wherever that delegate is taken while its diagnostic data stays reachable through the delegate's
 * target.
 */
using System;
using System.Threading;

namespace PELVOVAN.Internal.Common
{
    public class ExtendedSendOrPostCallback
    {
        private SendOrPostCallback Callback;
        private string stackInfo;
        private DateTime timeStamp;
        private DateTime enqueuedTimeStamp;
        private DateTime dequeuedTimeStamp;

        public ExtendedSendOrPostCallback()
        {
        }

        public SendOrPostCallback Method
        {
            get { return Callback; }
            set { Callback = value; }
        }

        public String StackInfo
        {
            get { return stackInfo; }
            set { stackInfo = value; }
        }

        public DateTime TimeStamp
        {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        public DateTime EnqueuedTimeStamp
        {
            get { return enqueuedTimeStamp; }
            set { enqueuedTimeStamp = value; }
        }

        public DateTime DequeuedTimeStamp
        {
            get { return dequeuedTimeStamp; }
            set { dequeuedTimeStamp = value; }
        }

        /// <summary>
        /// Lets the holder be passed where a SendOrPostCallback is taken (PELVOVANContainer's
        /// Post and Send); the delegate's target is this holder.
        /// </summary>
        public static implicit operator SendOrPostCallback(ExtendedSendOrPostCallback callback)
        {
            // The delegate is bound to this instance, so Method is read only when the delegate
            // runs; assigning Method after the conversion changes what runs.
            return callback.Invoke;
        }

        private void Invoke(object state)
        {
            // Method must be set before the converted delegate is invoked; a null Method makes
            // this call throw.
            Callback(state);
        }

        public override string ToString()
        {
            // Timestamps that were never assigned print as DateTime.MinValue.
            return String.Format("ExtendedSendOrPostCallback. Stack is: [{0}].TimeStamp: [{1}], EnqueuedTimeStamp[{2}], DequeuedTimeStamp[{3}]", StackInfo, TimeStamp, EnqueuedTimeStamp, DequeuedTimeStamp);
        }
    }
}
