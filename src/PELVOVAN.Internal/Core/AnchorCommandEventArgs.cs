/*
 * Carries an anchor command's Id through data contract serialization, while refusing direct
 * assignment of PhraseInfo and SpeechDisplayAttribute: their setters throw unless a flag, raised
 * and lowered by the serialization callbacks, shows deserialization is under way.
 */
using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://persistence.example/2013-09-06/v1")]
    class AnchorCommandEventArgs : CommandEventArgs
    {
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        /// True only between the OnDeserializing and OnDeserialized callbacks.
        /// </summary>
        private bool _deserializing;

        [OnDeserializing]
        private void OnDeserializingAnchor(StreamingContext context)
        {
            _deserializing = true;
        }

        [OnDeserialized]
        private void OnDeserializedAnchor(StreamingContext context)
        {
            _deserializing = false;
        }

        [DataMember]
        public override PELVOVANPhraseInfo PhraseInfo
        {
            set
            {
                // The serializer calls this setter while reading; it returns without storing the
                // value, so reading succeeds. Any other caller is logged and gets an
                // InvalidOperationException.
                if (_deserializing)
                    return;
                PELVOVANContainer.CurrentLog.Error("PhraseInfo must be set by the anchors");
                throw new InvalidOperationException("PhraseInfo must be set by the anchors");
            }
        }

        [DataMember]
        public override DisplayAttributes SpeechDisplayAttribute
        {
            set
            {
                // Same guard as PhraseInfo: no effect during deserialization, log and throw
                // otherwise.
                if (_deserializing)
                    return;
                PELVOVANContainer.CurrentLog.Error("SpeechDisplayAttribute must be set by the anchors");
                throw new InvalidOperationException("SpeechDisplayAttribute must be set by the anchors");
            }
        }
    }
}
