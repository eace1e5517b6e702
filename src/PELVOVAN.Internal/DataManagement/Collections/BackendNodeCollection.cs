using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;


namespace PELVOVAN.Internal.DataManagement.Collections
{
    /// <summary>
    /// Collection of backend nodes
    /// </summary>
    //============================================================================
    class BackendNodeCollection : UniqueObjectCollection<BackendNode, Int64>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        public BackendNodeCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public BackendNodeCollection(int capacity)
            : base(capacity)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public BackendNodeCollection(IEnumerable<BackendNode> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }
    }

}
