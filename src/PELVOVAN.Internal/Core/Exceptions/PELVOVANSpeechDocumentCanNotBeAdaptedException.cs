/*
 * Serializable exception carrying only a message, for a speech document that cannot be adapted.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANSpeechDocumentCanNotBeAdaptedException : PELVOVANExceptionBase
    {
        public PELVOVANSpeechDocumentCanNotBeAdaptedException(string message)
            : base(message)
        { }
    }
}
