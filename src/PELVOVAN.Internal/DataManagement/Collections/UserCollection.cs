/*
 * Holds User objects through UniqueObjectCollection, keyed by Int64, and adds two lookups by
 * LogonName that share one match rule. Callers that need the user to exist use the indexer, which
 * turns a miss into KeyNotFoundException. Callers that can handle absence use GetUser and test for
 * null.
 */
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
        internal UserCollection(IEnumerable<User> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new User this[string logonName]
        //----------------------------------------------------------------------------
        {
            get
            {
                // Find leaves found null when nothing matches, which includes an empty collection.
                User found;
                // Uses an ordinal, case-sensitive match on LogonName. An element with a null
                // LogonName throws.
                found = Find(delegate (User user)
                {
                    // A null logonName matches no user here, so the indexer then throws
                    // KeyNotFoundException.
                    return user.LogonName.Equals(logonName);
                } );
                // The indexer throws on a miss, while GetUser returns null.
                if (found == null)
                {
                    // The message embeds the requested name. A null logonName is concatenated as
                    // empty text.
                    throw new KeyNotFoundException("User with LogonName " + logonName + " not found in collection");
                }
                return found;
            }
        }

        //----------------------------------------------------------------------------
        public User GetUser(string logonName)
        //----------------------------------------------------------------------------
        {
            // Same match as the indexer, but a miss yields null.
            return this.Find(delegate(User user)
            {
                // Keep this predicate identical to the indexer's so that both lookups agree on
                // which user a name finds.
                return user.LogonName.Equals(logonName);
            });
        }
    }
}
