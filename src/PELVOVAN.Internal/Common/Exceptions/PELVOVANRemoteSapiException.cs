using System;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The exception that is thrown when failed to recognize words remotely.
    /// </summary>
    /// 
    [Serializable]
    public class PELVOVANRemoteSapiException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANRemoteSapiException"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        public PELVOVANRemoteSapiException(string message)
            : base(message, null, true)
        {
        }
    }
}
