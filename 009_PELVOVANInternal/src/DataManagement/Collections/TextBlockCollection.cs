using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    class TextBlockCollection
        : UniqueObjectCollection<TextBlock, Int64>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        internal TextBlockCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal TextBlockCollection(IEnumerable<TextBlock> c)
            : base(c)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new TextBlock this[string c]
        //----------------------------------------------------------------------------
        {
            get
            {
                string f = c;
                // This lookup is a linear scan and takes the first match. The name comparison is
                // ordinal and case-sensitive.
                TextBlock g = this.Find(delegate (TextBlock h)
                {
                	// A TextBlock whose Name is null makes this throw NullReferenceException. A
                	// null argument simply matches nothing.
                	return h.Name.Equals( f );
                } );
                // The indexer throws on a miss. Use GetTextBlock when a null result is wanted
                // instead.
                if (g == null)
                {
                    throw new KeyNotFoundException("No TextBlock can be found for name: " + f);
                }
                return g;
            }
        }

        //----------------------------------------------------------------------------
        public TextBlock GetTextBlock(string c)
        //----------------------------------------------------------------------------
        {
            // Same comparison as the indexer, but a miss returns null instead of throwing.
            return this.Find(delegate(TextBlock f)
            {
            	return f.Name.Equals(c);
            } );
        }

    }
}
