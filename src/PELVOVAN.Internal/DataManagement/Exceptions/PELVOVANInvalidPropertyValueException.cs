/*
 * Describes a property found to hold an invalid value on some object. It records the PropertyInfo,
 * the property's name and type, the owning object and its type, and the value read at the time of
 * the throw. The three-argument constructor delegates to the four-argument one with no inner
 * exception, and that constructor fills every field from the PropertyInfo and the object.
 * GetObjectData writes six keys, and the serialization constructor reads them back under the same
 * names.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANInvalidPropertyValueException : PELVOVANExceptionBase
    {
        private PropertyInfo propertyInfo;

        private string propertyName;
        
        private Type propertyType;
        
        private object propertyValue;

        private object thatObject;

        private Type thatObjectType;

        internal PELVOVANInvalidPropertyValueException(string message, PropertyInfo propertyInfo, object thatObject)
            : this(message, propertyInfo, thatObject, null)
        {
        }

        /// <summary>
        /// propertyInfo.PropertyType, propertyInfo.Name and thatObject.GetType() are read in the
        /// body, so a null for either argument throws NullReferenceException from here instead of
        /// producing this exception.
        /// </summary>
        internal PELVOVANInvalidPropertyValueException(string message, PropertyInfo propertyInfo, object thatObject, Exception innerException)
            : base(message, innerException, true)
        {
            PropertyInfo = propertyInfo;
            PropertyType = propertyInfo.PropertyType; 
            PropertyName = propertyInfo.Name;
            Object = thatObject;
            // ObjectType and PropertyName must be set before the try block, because the fallback
            // message in the catch formats them.
            ObjectType = thatObject.GetType();
            // A failing getter must not hide the original error. Its exception is stored as the
            // value instead, so PropertyValue can be an PELVOVANInternalErrorException.
            try
            {
                // This reads through the PropertyInfo property, not the parameter, so the
                // assignment above must come first. Passing null index arguments suits non-indexed
                // properties only. An indexed one throws, and that exception lands in the catch.
                PropertyValue = PropertyInfo.GetValue(thatObject, null);
            }
            catch (Exception ex)
            {
                // Suppose a property Total on type Shop.Order has a getter that throws. The stored
                // value then becomes an exception whose message is Unable to get value of property
                // Shop.Order.Total, because ObjectType prints its full name with the namespace.
                PropertyValue = new PELVOVANInternalErrorException(String.Format("Unable to get value of property {0}.{1}", ObjectType, PropertyName),ex,true);
            }
        }

        internal PELVOVANInvalidPropertyValueException(string message)
            : base(message, null, true)
        {
        }

        #pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        internal PELVOVANInvalidPropertyValueException(SerializationInfo info, StreamingContext context)
        #pragma warning restore 628 
            : base(info, context)
        {
            // Each key mirrors one AddValue call in GetObjectData. Renaming either side makes this
            // read throw SerializationException.
            PropertyInfo = (PropertyInfo)info.GetValue("PropertyInfo", typeof(PropertyInfo));
            PropertyName = (string)info.GetValue("PropertyName", typeof(string));
            PropertyType = (Type)info.GetValue("PropertyType", typeof(Type));
            PropertyValue = info.GetValue("PropertyValue", typeof(object));
            Object = info.GetValue("ThatObject", typeof(object));
            ObjectType = (Type)info.GetValue("ThatObjectType", typeof(Type));
        }

        public PropertyInfo PropertyInfo
        {
            get { return propertyInfo; }
            private set { propertyInfo = value; }

        }

        public string PropertyName
        {
            get { return propertyName; }
            private set { propertyName = value; }
        }

        public Type PropertyType
        {
            get { return propertyType; }
            private set { propertyType = value; }
        }

        public object PropertyValue
        {
            get { return propertyValue; }
            private set { propertyValue = value; }
        }

        public object Object
        {
            get { return thatObject; }
            private set { thatObject = value; }

        }
        public Type ObjectType
        {
            get { return thatObjectType; }
            private set { thatObjectType = value; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("PropertyInfo", PropertyInfo);
            info.AddValue("PropertyName", PropertyName);
            info.AddValue("PropertyType", PropertyType);
            info.AddValue("PropertyValue", PropertyValue);
            info.AddValue("ThatObject", Object);
            info.AddValue("ThatObjectType", ObjectType);
        }
    }
}
