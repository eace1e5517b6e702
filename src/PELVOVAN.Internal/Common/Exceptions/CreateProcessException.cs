using System;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The exception that is thrown when failed to create a new process.
    /// </summary>
    /// 
    [Serializable]
    internal class CreateProcessException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateProcessException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        public CreateProcessException(string message)
            : base(message, null, true)
        {
        }
    }
}
