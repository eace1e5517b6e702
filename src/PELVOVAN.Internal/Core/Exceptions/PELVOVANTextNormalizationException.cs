/*
 * Internal exception for text normalization failures. Unlike most exceptions here, it is not
 * logged unless logException is passed as true.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANTextNormalizationException : PELVOVANExceptionBase
    {
        internal PELVOVANTextNormalizationException(string message, Exception innerException = null, bool logException = false)
            : base(message, innerException, logException)
        { }
    }
}
