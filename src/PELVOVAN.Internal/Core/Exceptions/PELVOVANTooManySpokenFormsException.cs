/*
 * Transcription exception for a spoken form used for more graphemes than allowed. The message
 * shows the count and the limit.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANTooManySpokenFormsException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANTooManySpokenFormsException(string spokenForm, int number, int maxNumber)
            : base(string.Format("The SpokenForm \"{0}\" is used for more Graphemes than allowed: {1} > {2}", spokenForm, number, maxNumber), null, true)
        { }
    }
}
