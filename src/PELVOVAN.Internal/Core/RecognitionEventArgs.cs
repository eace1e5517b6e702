using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// EventArgs for RecognitionComplete event and recognition results
    /// </summary>
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    public class RecognitionEventArgs : EventArgs
    {
        /// <summary>
        /// The results of a recognition of audio input
        /// </summary>
        [DataMember]
        public PELVOVANRecognitionResult Result
        {
            get;
            set;
        }

        /// <summary>
        /// Contains timestamps for restoring communication channels in async/event-based communication services (Optional, engine/wrapper dependend)
        /// </summary>
        [DataMember]
        public CommunicationTimeStamps CommunicationTimeStamps
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Throws if Result is null.
            return string.Format("{0} {1}", base.ToString(), this.Result.RecognizedText);
        }
    }
}
