/*
 * Exception for use of the recognizer before it is active. Both constructors pass true for logging
 * to the base.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANRecognizerNotActiveException : PELVOVANExceptionBase
    {
        /// <summary>
        /// The default message tells the caller to call Start() first.
        /// </summary>
        public PELVOVANRecognizerNotActiveException()
            : base("The recognition processor is not active. Use Start() first.", null, true)
        { }

        /// <summary>
        /// Uses the caller's message, still with logging turned on.
        /// </summary>
        internal PELVOVANRecognizerNotActiveException(string message)
            : base(message, null, true)
        { }
    }
}
