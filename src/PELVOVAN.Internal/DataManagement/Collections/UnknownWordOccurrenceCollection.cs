using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    internal class UnknownWordOccurrenceCollection
        : UniqueObjectCollection<UnknownWordOccurrence, Int64>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        internal UnknownWordOccurrenceCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal UnknownWordOccurrenceCollection( IEnumerable<UnknownWordOccurrence> collection )
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }
    }
}
