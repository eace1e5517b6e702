/*
 * Serializable exception carrying only a message, raised when an anchor cannot be parsed.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANAnchorParseException : PELVOVANExceptionBase
    {
        public PELVOVANAnchorParseException(string message) : base(message) { }
    }
}
