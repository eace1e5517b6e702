/*
 * Holds one recognized word in a form the data-contract serializer can persist: its text, its
 * position in the text, and its audio offset and length relative to the owning recognition result.
 * The owning result is kept only in memory. AbsoluteAudioOffset therefore works for words built
 * with the copy constructor and gives -1 for words without a parent, including freshly
 * deserialized ones.
 */
using System;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;
using System.Xml.Serialization;

namespace PELVOVAN.Internal.Core
{
    [Serializable]
    [DataContract(Namespace = "http://vendor.example/persistence/2013-09-06/v1")]
    public class SpeechResultWord
    {
        public const string NONSPEECHWORD = "<NON_SPEECH>";

        /// <summary>
        /// Parent is not serializable
        /// </summary>
        [NonSerialized]
        private readonly PELVOVANRecognitionResult _parent;
        private DisplayAttributes _displayAttributes;
        /// <summary>
        /// Set only by the TextDisplayAttributes setter, so any assignment, even of null, counts as
        /// valid.
        /// </summary>
        private bool _isTextDisplayAttributesValid;

        public SpeechResultWord()
        {
        }

        /// <summary>
        /// Copies the word's data under a new parent. The display attributes are copied through the
        /// field, so the copy's IsTextDisplayAttributesValid starts false, and the obsolete members
        /// are not copied.
        /// </summary>
        public SpeechResultWord(SpeechResultWord other, PELVOVANRecognitionResult parent)
        {
            Grapheme = other.Grapheme;
            AudioOffset = other.AudioOffset;
            AudioLength = other.AudioLength;
            CharacterPositionOffset = other.CharacterPositionOffset;
            DocumentSectionName = other.DocumentSectionName;
            _parent = parent;
            _displayAttributes = other._displayAttributes;
        }

        #region public properties

        [DataMember]
        public string Grapheme { get; set; }

        [DataMember]
        public long AudioOffset { get; set; }

        [DataMember]
        public long AudioLength { get; set; }

        [DataMember]
        [Obsolete("ResultAudioOffset is deprecated - XYZ: 2019-05-22: kept for compatibility with older SDs")]
        public long ResultAudioOffset { get; set; }

        [DataMember]
        public int CharacterPositionOffset { get; set; }

        [DataMember]
        public string DocumentSectionName { get; set; }

        [DataMember]
        [Obsolete("ResultAudioOffset is deprecated, use Parent.Id instead - XYZ: 2019-05-22: kept for compatibility with older SDs")]
        public Guid ResultId { get; set; }

        /// <summary>
        /// Word offset plus the parent result's AudioOffset, e.g. 1200 + 30000 = 31200; -1 when
        /// there is no parent.
        /// </summary>
        public long AbsoluteAudioOffset
        {
            get
            {
                if (_parent != null)
                {
                    return _parent.AudioOffset + this.AudioOffset;
                }

                return -1;
            }
        }

        [ScriptIgnore]
        [XmlIgnore]
        public PELVOVANRecognitionResult Parent
        {
            get
            {
                return _parent;
            }
        }

        [DataMember]
        public DisplayAttributes TextDisplayAttributes
        {
            get
            {
                return _displayAttributes;
            }

            set
            {
                _displayAttributes = value;
                _isTextDisplayAttributesValid = true;
            }
        }

        public bool IsTextDisplayAttributesValid
        {
            get
            {
                return _isTextDisplayAttributesValid;
            }
        }

        #endregion
    }
}
