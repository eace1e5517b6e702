/*
 * Event data flagging whether an anchor was added or removed; both flags serialize as
 * data-contract members.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://persistence.example/2013-09-06/v1")]
    class AnchorChangeEventArgs : EventArgs
    {
        [DataMember]
        public bool Added { get; set; }
        [DataMember]
        public bool Removed { get; set; }
    }
}
