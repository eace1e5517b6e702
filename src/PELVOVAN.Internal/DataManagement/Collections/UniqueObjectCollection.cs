/*
 * A List<T> of objects that carry an Id, with lookup by id layered over the normal list API.
 * Through IUniqueObjectCollection, the same items can be seen as UniqueObject<IdType>. The
 * subclasses in this code only add constructors or extra searches. Adding an item does not check
 * its id, so duplicates can exist and lookups return the first match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    public partial class UniqueObjectCollection<T, IdType>
        : List<T>, IUniqueObjectCollection<T, IdType>
           where T : UniqueObject<IdType>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        internal UniqueObjectCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal UniqueObjectCollection(IEnumerable<T> collection)
            : base( collection )
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal UniqueObjectCollection(int capacity)
            : base( capacity )
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------------------
        public new T this[IdType id]
        //----------------------------------------------------------------------------------------
        {
            get
            {
                // A linear search in list order using Equals on the id. With duplicate ids the
                // first one wins, and the cost grows with Count. A miss throws
                // KeyNotFoundException rather than returning null.
                foreach (T t in this)
                {
                    if (t.Id.Equals(id))
                    {
                        return t;
                    }
                }
                throw new KeyNotFoundException(String.Format("Object with id {0} of type " +
                    "{1} (Use D4E version for hex output) not found in collection of type {2}.", 
                    id, typeof(T).Name, typeof(T).FullName ));
            }
            set
            {
                // Assigning through the id indexer always throws an internal error. Items have to
                // be added or replaced through the List<T> members instead.
                throw new PELVOVANInternalErrorException( string.Format("Wrong usage of indexer: {0}", value));
            }
        }

        /// <summary>
        /// The explicit interface members forward to the public ones, so lookups through
        /// IUniqueObjectCollection behave the same way, including the exception on a missing id.
        /// </summary>
        UniqueObject<IdType> IUniqueObjectCollection<T, IdType>.this[IdType id] => this[id];

        //----------------------------------------------------------------------------
        public bool ContainsKey(IdType id)
        //----------------------------------------------------------------------------
        {
            // Uses the same Equals comparison as the indexer but returns false instead of
            // throwing. An empty collection gives false.
            return this.Any<T>(x => x.Id.Equals(id));
        }

        bool IUniqueObjectCollection<T, IdType>.ContainsKey(IdType id)
        {
            return this.ContainsKey(id);
        }

        /// <summary>
        /// Yields each item upcast to UniqueObject&lt;IdType&gt;, in list order. The non-generic
        /// enumerator below does the same. A foreach on the class itself still uses List&lt;T&gt;'s
        /// own enumerator, and changing the list during any of these enumerations throws
        /// InvalidOperationException.
        /// </summary>
        IEnumerator<UniqueObject<IdType>> IEnumerable<UniqueObject<IdType>>.GetEnumerator()
        {
            foreach (T item in this)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (T item in this)
            {
                yield return item;
            }
        }
    }
}
