/*
 * Transcription exception for a transcription with too many characters. The message shows the
 * spoken form and its actual and maximum lengths.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANTranscriptionTooLongException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANTranscriptionTooLongException(string spokenForm, long length, int maxLength)
            : base(string.Format("The Transcription of SpokenForm \"{0}\" contains too many characters: {1} > {2}", spokenForm, length, maxLength), null, true)
        { }
    }
}
