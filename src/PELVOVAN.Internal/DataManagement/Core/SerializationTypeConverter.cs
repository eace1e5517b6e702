using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Binds binary serialized types (an exported acoustic model's user and profile) to the types
    /// of this assembly by their full name, whatever assembly name and version wrote them.
    /// </summary>
    internal sealed class SerializationTypeConverter : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return typeof(SerializationTypeConverter).Assembly.GetType(typeName, false)
                ?? Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), true);
        }
    }
}
