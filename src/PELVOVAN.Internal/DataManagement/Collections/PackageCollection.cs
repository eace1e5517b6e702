using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    class PackageCollection<T> 
        : UniqueObjectCollection<T, Int64>
        where T : Package
    //============================================================================
    {
        //----------------------------------------------------------------------------
        public PackageCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public PackageCollection(int capacity)
            : base(capacity)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public PackageCollection(IEnumerable<T> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

    }
}
