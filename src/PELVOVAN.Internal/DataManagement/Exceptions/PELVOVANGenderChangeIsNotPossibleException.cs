/*
 * Signals that a gender change cannot be carried out. Besides its two message constructors, it
 * supports binary serialization by passing the serialization info to the base class in both
 * directions, and it stores no fields of its own.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANGenderChangeIsNotPossibleException : PELVOVANExceptionBase
    {
        public PELVOVANGenderChangeIsNotPossibleException() :
            base("Gender could not be changed because the feature is not supported by installed engines on the environment.", null)
        { }

        /// <summary>
        /// Lets a caller replace the fixed text. Both message constructors always pass a null inner
        /// exception.
        /// </summary>
        internal PELVOVANGenderChangeIsNotPossibleException(string message) :
            base(message, null)
        { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANGenderChangeIsNotPossibleException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
