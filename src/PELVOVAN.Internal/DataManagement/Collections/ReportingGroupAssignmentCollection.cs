using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;


namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    internal sealed class ReportingGroupAssignmentCollection
        : UniqueObjectCollection<ReportingGroupAssignment, long>
        //============================================================================
    {
        //----------------------------------------------------------------------------
        public ReportingGroupAssignmentCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public ReportingGroupAssignmentCollection( IEnumerable<ReportingGroupAssignment> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }
    }
}
