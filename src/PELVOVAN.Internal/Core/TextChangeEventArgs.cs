/*
 * Describes one text change as a data-contract event argument: the reason, the start position, and
 * the lengths added and removed.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
[DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
internal class TextChangeEventArgs : EventArgs
{
    [DataMember]
    public TextChangeReason Reason {get; set;}
    [DataMember]
    public int StartPosition { get; set; }
    [DataMember]
    public int AddedLength { get; set; }
    [DataMember]
    public int RemovedLength { get; set; }
}
}
