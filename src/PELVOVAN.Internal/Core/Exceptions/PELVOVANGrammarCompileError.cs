/*
 * Grammar load exception for a failed grammar compile. A null message is replaced by a default
 * text, and the exception is logged unless logException is false.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANGrammarCompileError : PELVOVANGrammarLoadException
    {
        public PELVOVANGrammarCompileError(string message = null, Exception innerException = null, bool logException = true) : base(message ?? "Compiling the internal grammar failed", innerException, logException) { }
    }
}
