/*
 * Data-contract serializable event arguments for the end of a stream, carrying the stream number
 * and position plus two byte counters.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://vendor.example/persistence/2013-09-06/v1")]
    public class StreamEndEventArgs : EventArgs
    {
        [DataMember]
        public uint StreamNumber { get; set; }

        [DataMember]
        public ulong StreamPosition { get; set; }

        [DataMember]
        public ulong AudioPlugReceivedBytes { get; set; }

        [DataMember]
        public ulong SapiReadBytes { get; set; }
    }
}
