/*
 * Serializable exception carrying only a message, for an internal speech document error.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANSpeechDocumentInternalException : PELVOVANExceptionBase
    {
        public PELVOVANSpeechDocumentInternalException(string message)
            : base(message)
        { }
    }
}
