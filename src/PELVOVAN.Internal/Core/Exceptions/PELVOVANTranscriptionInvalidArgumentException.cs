/*
 * Transcription exception that prefixes the given text with a note that one or more arguments were
 * invalid.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANTranscriptionInvalidArgumentException : PELVOVANPhoneticTranscriptionException
    {
        public PELVOVANTranscriptionInvalidArgumentException(string message)
            : base(string.Format("One or more Arguments where invalid: {0}", message), null, true)
        { }
    }
}
