/*
 * Signals that a sync service is unavailable. Both public constructors pass true as the base's
 * third argument, with or without an inner exception.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANSyncServiceUnavailableException : PELVOVANExceptionBase
    {
        public PELVOVANSyncServiceUnavailableException(string message)
            : base(message, null, true)
        {
        }
        public PELVOVANSyncServiceUnavailableException(string message, Exception innerException)
            : base(message, innerException, true)
        {
        }
        /// <summary>
        /// Adds no fields of its own, so deserialization is left entirely to the base.
        /// </summary>
        protected PELVOVANSyncServiceUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
