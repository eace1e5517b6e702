using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Reporting.Exceptions
{
    /// <summary>
    /// An exception for when a report is used in a non thread safe way.
    /// </summary>
    [Serializable]
    internal class PELVOVANThreadSafetyException : PELVOVANExceptionBase
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the <see cref="PELVOVANThreadSafetyException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message which describes the error.</param>
        internal PELVOVANThreadSafetyException(string message)
            : base(message, null, true)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="PELVOVANThreadSafetyException"/> class using serialization.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANThreadSafetyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
