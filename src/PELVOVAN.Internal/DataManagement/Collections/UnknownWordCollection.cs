/*
 * Holds UnknownWord objects through UniqueObjectCollection, keyed by Int64, and adds a lookup by
 * Grapheme. Both constructors are internal, so only code in this assembly can create one, either
 * empty or from a sequence handed to the base class.
 */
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
        internal UnknownWordCollection(IEnumerable<UnknownWord> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new UnknownWord this[string grapheme]
        //----------------------------------------------------------------------------
        {
            // No throwing variant exists here, unlike the TextBlock and User lookups. A caller
            // must test the result: looking up a grapheme that is absent gives null, and any
            // member access on that result then throws NullReferenceException.
            get
            {
                // Returns null when no word matches. The comparison is ordinal and case-sensitive.
                return this.Find(delegate(UnknownWord word)
                {
                    // An element with a null Grapheme throws NullReferenceException here.
                    return word.Grapheme.Equals(grapheme);
                });
            }
        }
    }
}
