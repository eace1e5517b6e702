/*
 * Data-contract serializable event arguments that identify a stream by number and give a position
 * within it.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://vendor.example/persistence/2013-09-06/v1")]
    public class StreamEventArgs : EventArgs
    {
        [DataMember]
        public uint StreamNumber { get; set; }

        [DataMember]
        public ulong StreamPosition { get; set; }
    }
}
