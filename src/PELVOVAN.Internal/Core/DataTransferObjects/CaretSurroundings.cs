using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core.DataTransferObjects
{
    /// <summary>
    /// The surroundings of the caret in a text control, tagged with the name of the element it is in.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    public class CaretSurroundings
    {
        [DataMember]
        public string UIElementName { get; set; }
    }
}
