using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Binds binary serialized types (an exported acoustic model's user and profile) to the types
    /// of this assembly by their full name, whatever assembly name and version wrote them; any type
    /// but the user, the profile and the enums and Guid their fields hold is refused.
    /// </summary>
    internal sealed class SerializationTypeConverter : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = typeof(SerializationTypeConverter).Assembly.GetType(typeName, false)
                ?? Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), true);

            if (type != typeof(User) && type != typeof(AcousticProfile) && type != typeof(Guid) && !type.IsEnum)
            {
                throw new SerializationException(string.Format("Type '{0}' is not part of an exported acoustic model.", typeName));
            }

            return type;
        }
    }
}
