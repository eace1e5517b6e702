using System;
using System.Diagnostics;
using System.Xml;

namespace PELVOVAN.Internal.Core.DataTransferObjects
{
    /// <summary>
    /// Correlation state of one frontend-remote message: which client and session sent it, its
    /// sequence counters and its timing. The message inspectors hand it from the request to the
    /// reply; PELVOVANSequenceValidationException carries it.
    /// </summary>
    [Serializable]
    public class MessageCorrelator
    {
        [NonSerialized]
        private Stopwatch stopwatch;

        public string Action { get; set; }

        public UniqueId MessageId { get; set; }

        public string SessionId { get; set; }

        public Guid ClientId { get; set; }

        public Guid InstancePrivateId { get; set; }

        public string ContextType { get; set; }

        public ulong CurrentOperationRequestId { get; set; }

        public ulong CurrentAudioRequestId { get; set; }

        public ulong CurrentCallbackRequestId { get; set; }

        public DateTime OperationStartTime { get; set; }

        public DateTime OperationEndTime { get; set; }

        /// <summary>
        /// Set by the dispatch inspector when the request failed validation: the reply is then
        /// replaced by a fault.
        /// </summary>
        public bool ReplaceResponseWithFault { get; set; }

        public Stopwatch Stopwatch
        {
            get { return stopwatch; }
            set { stopwatch = value; }
        }
    }
}
