/*
 * Serializable exception carrying only a message, for an invalid dictation position.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANInvalidDictationPositionException : PELVOVANExceptionBase
    {
        public PELVOVANInvalidDictationPositionException(string message)
            : base(message)
        { }
    }
}
