/*
 * Dumps any object as text, one "Name=value" line per public property, reading each value through
 * reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PELVOVAN.Internal.Common.Extensions
{
    static class SerializationExtension
    {
        /// <summary>
        /// Serializes the specified object by using its public properties.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public static string ToStringExtension(this object obj)
        {
            if (obj == null)
                return "null";

            StringBuilder ret = new StringBuilder();
            // Property order follows GetProperties, which does not guarantee any order.
            PropertyInfo[] publicProerties = obj.GetType().GetProperties();
            foreach (PropertyInfo prop in publicProerties)
            {
                ret.Append(prop.Name);
                ret.Append("=");
                // Indexers need arguments to be read, so they get a placeholder instead of a
                // value.
                if (prop.GetIndexParameters().Length > 0)
                    ret.Append("Indexed Property");
                else
                    ret.Append(prop.GetValue(obj, null));
                ret.Append(Environment.NewLine);
            }

            return ret.ToString();
        }

    }
}
