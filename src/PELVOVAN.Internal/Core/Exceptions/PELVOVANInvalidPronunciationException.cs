/*
 * Transcription exception for an invalid pronunciation. A null, empty or whitespace pronunciation
 * is shown as "<empty>" in the message.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANInvalidPronunciationException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANInvalidPronunciationException(string spokenForm, string pronunciation)
            : base(string.Format("Invalid pronunciation: {0} - {1}", spokenForm, (string.IsNullOrWhiteSpace(pronunciation) ? "<empty>" : pronunciation)), null, true)
        { }
    }
}
