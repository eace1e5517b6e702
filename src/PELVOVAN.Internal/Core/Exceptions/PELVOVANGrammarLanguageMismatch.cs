/*
 * Grammar load exception for a recognizer and grammar language mismatch. It uses a default message
 * when none is given, and logging is on by default.
 */
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANGrammarLanguageMismatch : PELVOVANGrammarLoadException
    {
        public PELVOVANGrammarLanguageMismatch(string message = null, Exception innerException = null, bool logException = true) : base(message ?? "The internal grammar could not be loaded due to a mismatch in the recognizer and grammar languages", innerException, logException) { }
    }
}
