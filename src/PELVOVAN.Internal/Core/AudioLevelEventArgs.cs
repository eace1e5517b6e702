/*
 * Event data carrying an audio level and a stream position, serializable both through a data
 * contract and through the Serializable attribute.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core {
    [Serializable]
    [DataContract(Namespace = @"http://brivarel.net/persistence/2013-09-06/v1")]
    class AudioLevelEventArgs : EventArgs {
        public AudioLevelEventArgs() {
        }

        [DataMember]
        public int AudioLevel { get; set; }
        
        [DataMember]
        public long StreamPosition { get; set; }
    }
}
