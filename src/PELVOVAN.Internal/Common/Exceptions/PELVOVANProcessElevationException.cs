/*
 * Represents a process elevation error as a serializable PELVOVANExceptionBase subtype; each
 * constructor forwards straight to the base.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Common.Exceptions
{
  [Serializable]
    internal class PELVOVANProcessElevationException : PELVOVANExceptionBase
    {
        /// <summary>
        /// With no arguments, the exception has no message or inner exception and is logged as an
        /// error.
        /// </summary>
        public PELVOVANProcessElevationException(string message = null, Exception innerException = null, bool logAsError = true) : base(message, innerException, logAsError)
        {
        }

        /// <summary>
        /// Chosen over the optional-parameter overload when exactly one string is passed.
        /// </summary>
        internal PELVOVANProcessElevationException(string message) : base(message, null, true) { }

        #region Serialization support

        // Serialization constructor
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANProcessElevationException(SerializationInfo info, StreamingContext context) : base(info, context) { }


        /// <summary>
        /// Adds no fields and only keeps the serialization permission demand.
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
