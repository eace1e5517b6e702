/*
 * Reports a lookup that found nothing, recording the type searched, the property used for the
 * search and the value that did not match. The two full constructors differ only in how logging is
 * controlled: one takes a boolean flag and the other a log4net Level, and both pass it to the
 * base. The message-only constructor leaves all three details null. There is no GetObjectData
 * override and the serialization constructor reads nothing, so these details are not carried
 * through serialization and are null after deserialization.
 */
using log4net.Core;
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANObjectNotFoundException : PELVOVANExceptionBase
    {
        private Type objectType;
        public Type ObjectType { get { return objectType; } }

        private string propertyName;
        public string PropertyName { get { return propertyName; } }

        private object identifier;
        public object Identifier { get { return identifier; } }

        /// <summary>
        /// innerException and logException are optional. A call with only the first four arguments
        /// passes null and true to the base.
        /// </summary>
        internal PELVOVANObjectNotFoundException(string message, Type objectType, string propertyName, object identifier, Exception innerException = null, bool logException = true) :
            base(message, innerException, logException)
        {
            this.SetObjectType(objectType);
            this.SetPropertyName(propertyName);
            this.SetIdentifier(identifier);
        }

        internal PELVOVANObjectNotFoundException(string message, Type objectType, string propertyName, object identifier, Exception innerException, Level logLevel) :
            base(message, innerException, logLevel)
        {
            this.SetObjectType(objectType);
            this.SetPropertyName(propertyName);
            this.SetIdentifier(identifier);
        }

        internal PELVOVANObjectNotFoundException(string message) :
            base(message, null, true)
        { }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANObjectNotFoundException(SerializationInfo info, StreamingContext context) :
            base (info, context)
        { }

        private void SetObjectType(Type objectType)
        {
            this.objectType = objectType;
        }

        private void SetPropertyName(string propertyName)
        {
            this.propertyName = propertyName;
        }

        private void SetIdentifier(object identifier)
        {
            this.identifier = identifier;
        }
    }
}
