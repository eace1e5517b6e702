using System.Collections;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
namespace PELVOVAN.Internal.DataManagement.Collections
{
    /// <summary>
    /// Interface applied to objects which require to be accessible by a key
    /// </summary>
    public interface IUniqueObjectCollection<T, IdType> : IEnumerable<UniqueObject<IdType>>
    {
        /// <summary>
        /// Lookup by key returns the base UniqueObject, not T, so callers cast when they need the
        /// element type.
        /// </summary>
        UniqueObject<IdType> this[IdType id] { get; }

        bool ContainsKey(IdType id);
    }
}
