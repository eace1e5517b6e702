/*
 * Holds text blocks identified by a long id and adds two name lookups that differ only when
 * nothing matches. The string indexer throws KeyNotFoundException, while GetTextBlock returns
 * null. Both return the first block in list order whose Name equals the given name.
 */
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
        internal TextBlockCollection(IEnumerable<TextBlock> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new TextBlock this[string name]
        //----------------------------------------------------------------------------
        {
            get
            {
                // string.Equals(string) is an ordinal, case-sensitive comparison, so "Header" and
                // "header" count as different names. Name is read on each scanned block, so a
                // block with a null Name stops the search with an exception.
                TextBlock found = this.Find(delegate (TextBlock textBlock)
                {
                	return textBlock.Name.Equals( name );
                } );
                if (found == null)
                {
                    throw new KeyNotFoundException("No TextBlock can be found for name: " + name);
                }
                return found;
            }
        }

        //----------------------------------------------------------------------------
        public TextBlock GetTextBlock(string name)
        //----------------------------------------------------------------------------
        {
            // Runs the same search as the indexer, but a miss returns null from List.Find instead
            // of throwing. Callers must check the result.
            return this.Find(delegate(TextBlock textBlock)
            {
            	return textBlock.Name.Equals(name);
            } );
        }

    }
}
