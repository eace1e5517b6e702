using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Core.Interfaces;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The items of a session that can be navigated to (speech-enabled elements and anchors).
    /// </summary>
    internal class NavigableItemCollection : List<INavigableItem>
    {
        /// <summary>
        /// The item with the id; null when there is none.
        /// </summary>
        public INavigableItem Get(Guid id)
        {
            return this.Find(item => item.Id == id);
        }
    }
}
