/*
 * Represents configuration errors as a serializable PELVOVANExceptionBase subtype; every
 * constructor forwards to the base class.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Common.Exceptions
{
  [Serializable]
    internal class PELVOVANConfigurationException : PELVOVANExceptionBase
    {
         /// <summary>
         /// All parameters are optional, and by default the exception is logged as an error.
         /// </summary>
         public PELVOVANConfigurationException(string message = null, Exception innerException = null, bool logAsError = true) : base(message, innerException, logAsError)
        {
        }

        /// <summary>
        /// A call with just one string binds here rather than to the optional-parameter overload,
        /// because C# prefers the candidate that needs no defaults filled in.
        /// </summary>
        internal PELVOVANConfigurationException(string message) : base (message, null, true) { }

        #region Serialization support

        // Serialization constructor
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }


        /// <summary>
        /// Adds no data of its own and only keeps the serialization permission demand on the
        /// override.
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
