using System;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// Finds a type by the full name a WCF fault detail carries (ExceptionDetail.Type), in any
    /// assembly loaded into the process.
    /// </summary>
    internal static class TypeHelper
    {
        /// <summary>
        /// Null when no loaded assembly has a type of that name.
        /// </summary>
        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            Type type = Type.GetType(typeName, false);
            if (type != null)
            {
                return type;
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }
    }
}
