using System;
using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    internal sealed class UserCollection
        : UniqueObjectCollection<User, Int64>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        internal UserCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        internal UserCollection(IEnumerable<User> c)
            : base(c)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new User this[string c]
        //----------------------------------------------------------------------------
        {
            get
            {
                User f;
                // Uses an ordinal, case-sensitive match on LogonName. An element with a null
                // LogonName throws.
                f = Find(delegate (User g)
                {
                    return g.LogonName.Equals(c);
                } );
                // The indexer throws on a miss, while GetUser returns null.
                if (f == null)
                {
                    throw new KeyNotFoundException("User with LogonName " + c + " not found in collection");
                }
                return f;
            }
        }

        //----------------------------------------------------------------------------
        public User GetUser(string c)
        //----------------------------------------------------------------------------
        {
            // Same match as the indexer, but a miss yields null.
            return this.Find(delegate(User f)
            {
                return f.LogonName.Equals(c);
            });
        }
    }
}
