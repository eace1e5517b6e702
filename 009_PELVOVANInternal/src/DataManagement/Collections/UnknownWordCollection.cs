using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    class UnknownWordCollection
        : UniqueObjectCollection< UnknownWord, Int64>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        internal UnknownWordCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal UnknownWordCollection(IEnumerable<UnknownWord> c)
            : base(c)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new UnknownWord this[string c]
        //----------------------------------------------------------------------------
        {
            get
            {
                string f = c;
                // Returns null when no word matches. The comparison is ordinal and case-sensitive.
                return this.Find(delegate(UnknownWord g)
                {
                    // An element with a null Grapheme throws NullReferenceException here.
                    return g.Grapheme.Equals(f);
                });
            }
        }
    }
}
