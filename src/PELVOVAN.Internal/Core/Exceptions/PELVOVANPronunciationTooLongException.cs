/*
 * Transcription exception whose message shows the too-long pronunciation together with its actual
 * and maximum lengths.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANPronunciationTooLongException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANPronunciationTooLongException(string pronunciation, long length, int maxLength)
            : base(string.Format("The Pronunciation \"{0}\" exceeds the maximum length: {1} > {2}", pronunciation, length, maxLength), null, true)
        { }
    }
}
