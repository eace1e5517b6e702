using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
namespace PELVOVAN.Internal.DataManagement.Collections
{
    /// <summary>
    /// Collection of Guid-identified objects (the older generation, see UniqueObjectCollection{T}).
    /// </summary>
    public interface IUniqueObjectCollection : IEnumerable<UniqueObject>
    {
        UniqueObject this[Guid id] { get; }

        bool ContainsKey(Guid id);
    }
}
