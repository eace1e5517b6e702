/*
 * Holds TopicPackage objects through PackageCollection, keyed by Int64, and adds a lookup by Name.
 * Because the indexer is declared new, code holding a base-typed reference does not reach it.
 */
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    sealed class TopicPackageCollection : PackageCollection<TopicPackage>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        internal TopicPackageCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public new TopicPackage this[string name]
        //----------------------------------------------------------------------------
        {
            get
            {
                // Unlike the other name indexers, a miss here returns null. The == comparison also
                // tolerates a null Name.
                return this.Find(delegate(TopicPackage package)
                {
                    // String == compares by value and ordinally, so "Topic" and "topic" differ,
                    // and a null name argument matches only a package whose Name is also null.
                    return (package.Name == name);
                });
            }
        }
    }
}
