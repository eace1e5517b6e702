/*
 * Base of the grammar compile and language mismatch exceptions. A null message becomes a generic
 * load-failure text, and logging is on by default.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANGrammarLoadException : PELVOVANExceptionBase
    {
        public PELVOVANGrammarLoadException(string message = null, Exception innerException = null, bool logException = true) : base(message ?? "The internal grammar could not be loaded", innerException, logException) { }
    }
}
