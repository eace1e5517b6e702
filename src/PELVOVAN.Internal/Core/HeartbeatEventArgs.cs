/*
 * Event data with a byte count and a recognizer-active flag, serialisable as a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://persistence.example/2013-09-06/v1")]
    internal class HeartbeatEventArgs : EventArgs
    {
        [DataMember]
        public int BytesRead { get; set; }

        [DataMember]
        public bool RecognizerActive { get; set; }
    }
}
