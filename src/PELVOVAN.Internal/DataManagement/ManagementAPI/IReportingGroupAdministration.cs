using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of reporting groups and their user assignments (see ReportingGroupAdministration).
    /// </summary>
    internal interface IReportingGroupAdministration
    {
        void CreateReportingGroup(ReportingGroup reportingGroup);
        void RemoveReportingGroup(string reportingGroupName);
        void RemoveReportingGroup(ReportingGroup reportingGroup);
        ReportingGroup GetReportingGroup(long reportingGroupId);
        ReportingGroup GetReportingGroup(string reportingGroupName);
        ReportingGroup GetInvalidReportingGroup(string reportingGroupName);
        ReportingGroupCollection GetReportingGroups();
        void UpdateUnhandledUnknownWordCount(long reportingGroupId);
        void RemoveAssignmentsForUser(User user);
        void AssignReportingGroup(string logonName, string reportingGroupName);
        void AssignReportingGroup(User user, ReportingGroup reportingGroup);
        void UnassignReportingGroup(string logonName, string reportingGroupName);
        void UnassignReportingGroup(User user, ReportingGroup reportingGroup);
        bool IsUserAssignedToReportingGroup(string logonName, string reportingGroupName);
        bool IsUserAssignedToReportingGroup(User user, ReportingGroup reportingGroup);
        ReportingGroupCollection GetAssignedReportingGroups(string logonName);
        ReportingGroupCollection GetAssignedReportingGroups(User user);
        UserCollection GetAssignedUsers(string reportingGroupName);
        UserCollection GetAssignedUsers(ReportingGroup reportingGroup);
    }
}
