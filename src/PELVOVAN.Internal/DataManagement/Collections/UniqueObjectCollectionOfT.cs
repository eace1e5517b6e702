/*
 * A List<T> of UniqueObject subclasses that adds lookup by Guid identifier. It also exposes itself
 * as IEnumerable<UniqueObject> and IUniqueObjectCollection, so code can handle collections of any
 * element type through one interface. Lookups are linear scans over the list, and the explicit
 * interface members forward to the typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    public partial class UniqueObjectCollection<T> : List<T>,
        IEnumerable<UniqueObject>, IUniqueObjectCollection where T : UniqueObject
    {
        #region Constructors

        internal UniqueObjectCollection()
            : base()
        {
        }

        internal UniqueObjectCollection(IEnumerable<T> collection)
            : base(collection)
        {
        }

        internal UniqueObjectCollection(int capacity)
            : base(capacity)
        {
        }

        #endregion

        #region Indexers

        /// <summary>
        /// Scans from index 0 and returns the first item whose Id matches, so if the list holds
        /// duplicate ids the earliest one wins. A missing id throws KeyNotFoundException rather
        /// than returning null, so call ContainsKey first when absence is expected.
        /// </summary>
        public T this[Guid id]
        {
            get
            {
                foreach (var item in this)
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                }

                throw new KeyNotFoundException(String.Format("Item of type {0} ({1}) with identifier {2} does not exist",
                    typeof(T).Name, typeof(T).FullName, id));
            }
        }

        /// <summary>
        /// Lets callers that only know IUniqueObjectCollection use the typed lookup, including its
        /// throwing behaviour.
        /// </summary>
        UniqueObject IUniqueObjectCollection.this[Guid id]
        {
            get { return this[id]; }
        }

        #endregion

        #region Methods

        public bool ContainsKey(Guid id)
        {
            // Also a linear scan; on an empty list it returns false.
            return this.Any<T>(o => o.Id.Equals(id));
        }

        bool IUniqueObjectCollection.ContainsKey(Guid id)
        {
            return ContainsKey(id);
        }

        #endregion

        #region IEnumerable overrides

        /// <summary>
        /// Yields each T upcast to UniqueObject, so a collection of a derived type can be
        /// enumerated as base objects.
        /// </summary>
        IEnumerator<UniqueObject> IEnumerable<UniqueObject>.GetEnumerator()
        {
            foreach (var item in this)
            {
                yield return item;
            }
        }

        #endregion

        #region IEnumerable (non-generic) overrides

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in this)
            {
                yield return item;
            }
        }

        #endregion
    }
}
