/*
 * Event data that carries the kind of speech interference; it uses the same data contract
 * namespace as HypothesisEventArgs, so SpeechInterference is serialized with it.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://speech.example/persistence/2013-09-06/v1")]
    public class InterferenceEventArgs : EventArgs
    {
        [DataMember]
        public SpeechInterferenceType SpeechInterference { get; set; }
    }
}
