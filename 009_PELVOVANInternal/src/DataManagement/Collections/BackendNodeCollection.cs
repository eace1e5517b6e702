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
        public BackendNodeCollection(int c)
            : base(c)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public BackendNodeCollection(IEnumerable<BackendNode> c)
            : base(c)
        //----------------------------------------------------------------------------
        {
        }
    }

}
