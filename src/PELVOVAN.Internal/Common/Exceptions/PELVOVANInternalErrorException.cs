/*
 * Represents internal errors as a PELVOVANExceptionBase subtype; the constructors choose whether
 * and at what level the base logs the exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using log4net.Core;

namespace PELVOVAN.Internal.Common.Exceptions
{
  [Serializable]
    internal class PELVOVANInternalErrorException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Logs as an error unless logAsError is false.
        /// </summary>
        public PELVOVANInternalErrorException(string message = null, Exception innerException = null, bool logAsError = true) : base(message, innerException, logAsError)
        {
        }

        /// <summary>
        /// Takes a log4net Level, so callers can pick a severity other than error.
        /// </summary>
        public PELVOVANInternalErrorException(string message, Exception innerException, Level logLevel) : base(message, innerException, logLevel)
        {

        }

        /// <summary>
        /// A call with a single string binds here because no default parameters need filling in.
        /// </summary>
        internal PELVOVANInternalErrorException(string message) : base (message, null, true) { }

        #region Serialization support

        // Serialization constructor
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANInternalErrorException(SerializationInfo info, StreamingContext context) : base(info, context) { }


        /// <summary>
        /// Only delegates to the base and keeps the serialization permission demand.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Let the base class do the heavy lifting.
            base.GetObjectData(info, context);

        }

        #endregion
    }
}
