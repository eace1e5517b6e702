/*
 * Transcription exception whose message shows the too-long spoken form with its actual and maximum
 * lengths.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANSpokenFormTooLongException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANSpokenFormTooLongException(string spokenForm, long length, int maxLength)
            : base(string.Format("The SpokenForm \"{0}\" exceeds the maximum length: {1} > {2}", spokenForm, length, maxLength), null, true)
        { }
    }
}
