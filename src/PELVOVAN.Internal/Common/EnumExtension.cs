using System;
using System.Reflection;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Provides a set of static methods to enumerations.
    /// </summary>
    /// 
    internal static class EnumExtension
    {
        /// <summary>
        /// Gets and array of tEnum
        /// </summary>
        /// 
        /// <typeparam name="TEnum">
        /// Type of enumeration
        /// </typeparam>
        /// 
        /// <returns>
        /// Array of TEnum types.
        /// </returns>
        /// 
        public static TEnum[] GetValues<TEnum>() where TEnum : struct
        {
            // The cast holds only when TEnum is an enum; the struct constraint alone also admits
            // other value types, which fail at runtime.
            return (TEnum[])Enum.GetValues(typeof(TEnum));
        }

        /// <summary>
        /// Gets an attribute on an enum field value
        /// </summary>
        /// 
        /// <typeparam name="T">
        /// The type of the attribute you want to retrieve
        /// </typeparam>
        /// 
        /// <param name="value">
        /// The enum value
        /// </param>
        /// 
        /// <returns>
        /// The attribute of type T that exists on the enum value
        /// </returns>
        /// 
        public static T GetAttr<T>(this Enum value) where T : Attribute
        {
            var type = value.GetType();
            // The field is looked up by the value's name, so a combined flags value or an
            // undefined number yields a null field and a NullReferenceException.
            var fieldInfo = type.GetField(value.ToString());
            // Inherited attributes are not searched; because AllowMultiple is false on EnumAttr,
            // at most one instance is expected.
            var attribs = (T[])fieldInfo.GetCustomAttributes(typeof(T), false);

            // Returns null when the field has no attribute of type T.
            return attribs.Length > 0 ? attribs[0] : null;
        }
    }
}
