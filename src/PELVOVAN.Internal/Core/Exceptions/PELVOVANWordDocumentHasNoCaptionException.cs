/*
 * Serializable exception carrying only a message, for a Word document that has no caption.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANWordDocumentHasNoCaptionException : PELVOVANExceptionBase
    {
        public PELVOVANWordDocumentHasNoCaptionException(string message) : base(message) { }
    }
}
