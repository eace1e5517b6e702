using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    internal sealed class DeferredRecognitionCollection
        : UniqueObjectCollection<DeferredRecognitionJob, Int64>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        public DeferredRecognitionCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public DeferredRecognitionCollection(int capacity)
            : base(capacity)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public DeferredRecognitionCollection(IEnumerable<DeferredRecognitionJob> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }
    }
}
