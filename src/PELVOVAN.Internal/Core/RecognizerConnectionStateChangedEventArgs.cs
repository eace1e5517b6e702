using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// EventArgs to notify about connection state changes of a recognizer to an Audio Source.
    /// </summary>
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    internal class RecognizerConnectionStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The only member serialized with this event.
        /// </summary>
        [DataMember]
        public RecognizerConnectionState RecognizerConnectionState
        {
            get;
            set;
        }
    }
}
