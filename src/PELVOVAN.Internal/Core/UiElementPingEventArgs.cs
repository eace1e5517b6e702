/*
 * Data-contract event argument that pairs an element name with a flag telling whether that element
 * is available.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
/// <summary>
/// Event arg for ping answers
/// </summary>
[DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
internal class UiElementPingEventArgs : EventArgs
{
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public bool IsAvailable { get; set; }
}
}
