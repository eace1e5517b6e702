using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;


namespace PELVOVAN.Internal.DataManagement.Collections
{
    /// <summary>
    /// Collection of reporting groups
    /// </summary>
    //============================================================================
    public sealed class ReportingGroupCollection
        : UniqueObjectCollection<ReportingGroup, long>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        public ReportingGroupCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public ReportingGroupCollection(IEnumerable<ReportingGroup> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public ReportingGroup this[string name] =>
            this.Find(x => x.Name == name);
        //----------------------------------------------------------------------------
    }
}
