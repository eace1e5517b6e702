/*
 * Reports that an object already exists in the data layer and keeps that object in the Object
 * property. The message either names the object's runtime type or is supplied by the caller, and
 * the object goes through serialization under the ThatObject key.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANAlreadyExistsException : PELVOVANExceptionBase
    {
        private object thatObject;

        /// <summary>
        /// GetType runs while the base message is built, so a null thatObject throws
        /// NullReferenceException before this exception exists.
        /// </summary>
        internal PELVOVANAlreadyExistsException(object thatObject)
            : base(String.Format("An object of type {0} already exists in the Data Layer", thatObject.GetType().Name), null, true)
        {
            Object = thatObject;
        }

        internal PELVOVANAlreadyExistsException(string message, string thatObject)
            : base(message, null, true)
        {
            Object = thatObject;
        }

        internal PELVOVANAlreadyExistsException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANAlreadyExistsException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            // Reads the ThatObject key written by GetObjectData. After the message-only
            // constructor, Object is null, and null is what gets written and read back.
            Object = info.GetValue("ThatObject", typeof(object));
        }

        public object Object
        {
            get { return thatObject; }
            private set { thatObject = value; }

        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ThatObject", this.Object);
        }
    }
}
