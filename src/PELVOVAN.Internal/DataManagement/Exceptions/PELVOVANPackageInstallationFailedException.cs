/*
 * Signals that installing a package failed. Every constructor funnels into the
 * message-and-inner-exception form, and serialization adds nothing beyond what the base class
 * stores.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANPackageInstallationFailedException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Passes both a null message and a null inner exception to the base, so any default text
        /// comes from there.
        /// </summary>
        internal PELVOVANPackageInstallationFailedException() :
            this(null, null)
        { }

        internal PELVOVANPackageInstallationFailedException(string message) :
            this(message, null)
        { }

        internal PELVOVANPackageInstallationFailedException(string message, Exception innerException) :
            base(message, innerException)
        { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        internal PELVOVANPackageInstallationFailedException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
