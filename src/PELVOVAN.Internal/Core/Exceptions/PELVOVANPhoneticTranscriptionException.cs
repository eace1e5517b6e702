/*
 * Common base of the transcription and lexicon exceptions. Its constructor is protected, so only
 * subclasses can create it, and each must say whether it is logged.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANPhoneticTranscriptionException : PELVOVANExceptionBase
    {
        protected PELVOVANPhoneticTranscriptionException(string message, Exception innerException, bool logException)
            : base(message, innerException, logException)
        { }       
    }
}
