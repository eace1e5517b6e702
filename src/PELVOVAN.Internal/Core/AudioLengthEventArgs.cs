/*
 * Carries an audio duration as event data, marked as a data contract so it can be serialized.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core {
    [DataContract(Namespace = @"http://brivarel.net/persistence/2013-09-06/v1")]
    class AudioLengthEventArgs : EventArgs {
        public AudioLengthEventArgs() {
        }

        [DataMember]
        public TimeSpan AudioLength { get; set; }
    }
}
