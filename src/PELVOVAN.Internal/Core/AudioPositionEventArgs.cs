using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Defines the <see cref="AudioPositionEventArgs" />
    /// </summary>
    [DataContract(Namespace = "http://persistence.example/2013-09-06/v1")]
    class AudioPositionEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the AudioPosition
        /// </summary>
        [DataMember]
        public TimeSpan AudioPosition { get; set; }

        /// <summary>
        /// Gets or sets the CorrespondingTextPosition
        /// </summary>
        [DataMember]
        public TextPositionWithSection CorrespondingTextPosition { get; set; }
    }
}
