#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Phrase property tree read from recognizer XML; Children stays null for a property with no
    /// nested properties.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
    public class PELVOVANSpeechPhraseProperty
    {
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Value { get; set; }
        [System.Runtime.Serialization.DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Holds a list interface")]
        public IList<PELVOVANSpeechPhraseProperty> Children { get; set; }
    }
}
