/*
 * Transcription exception for a spoken form that yields too many combinations. The count is a long
 * and is shown in the message against an int maximum.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANTranscriptionTooManyCombinationsException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANTranscriptionTooManyCombinationsException(string spokenForm, long combinations, int maxCombinations)
            : base(string.Format("The SpokenForm \"{0}\" produces too many calculation combinations: {1} > {2}", spokenForm, combinations, maxCombinations), null, true)
        { }
    }
}
