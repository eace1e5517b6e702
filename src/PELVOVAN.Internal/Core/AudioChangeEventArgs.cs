/*
 * Event data for an audio change: a start position plus the lengths added and removed, serialized
 * as data-contract members.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://persistence.example/2013-09-06/v1")]
    class AudioChangeEventArgs : EventArgs
    {
        [DataMember]
        public int StartPosition { get; set; }
        [DataMember]
        public int AddedLength { get; set; }
        [DataMember]
        public int RemovedLength { get; set; }
    }
}
