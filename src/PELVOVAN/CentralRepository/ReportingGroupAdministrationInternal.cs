/*
 * Exposes reporting group administration to callers by forwarding each request to an internal
 * reporting group administration object. Every public method follows the same order: it writes a
 * trace entry, runs a role check inherited from AdministrationInternal, then calls the internal
 * API inside ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping. Results come back
 * through locals that the wrapped delegate assigns. Internal shared-class objects are wrapped in
 * their public ReportingGroup or User counterparts before being returned. The user given to the
 * constructor goes to the base class, where the role checks live.
 */
using System.Collections.Generic;
using PELVOVAN.CentralRepository.Interfaces;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal;

namespace PELVOVAN.CentralRepository
{
    // ReportingGroupAdministrationInternal realizes the ReportingGroupAdministration and internally maps the
    // interface to the corresponding one from the PELVOVAN.Internal.
#pragma warning disable 618
    internal class ReportingGroupAdministrationInternal : AdministrationInternal, PELVOVAN.CentralRepository.Interfaces.IReportingGroupAdministration
    {
        /// <summary>
        /// Internal administration object that every method delegates to; it is readonly, so the
        /// constructor fixes it for the instance's lifetime.
        /// </summary>
        private readonly PELVOVAN.Internal.DataManagement.ManagementAPI.IReportingGroupAdministration m_reportingGroupAdmin;

        internal ReportingGroupAdministrationInternal(PELVOVAN.Internal.DataManagement.ManagementAPI.IReportingGroupAdministration reportingGroupAdmin, User user)
            : base(user)
        {
            this.m_reportingGroupAdmin = reportingGroupAdmin;
        }

        public void CreateReportingGroup(ReportingGroup reportingGroup)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"CreateReportingGroup [{reportingGroup}]");

            // The role check comes before the wrapped call, so if it throws, the internal API is
            // never reached.
            this.SystemAdministratorSecurityCheck(nameof(CreateReportingGroup));

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () => this.m_reportingGroupAdmin.CreateReportingGroup(reportingGroup.InternalReportingGroup), 
                nameof(CreateReportingGroup));
        }

        public void RemoveReportingGroup(string name)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"RemoveReportingGroup [{name}]");

            this.SystemAdministratorSecurityCheck(nameof(RemoveReportingGroup));

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () => this.m_reportingGroupAdmin.RemoveReportingGroup(name), 
                nameof(RemoveReportingGroup));
        }

        public ReportingGroup GetReportingGroup(string name)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"GetReportingGroup [{name}]");

            this.SystemAdministratorSecurityCheck(nameof(GetReportingGroup));

            // Stays null unless the delegate assigns it; a null after the call is treated below as
            // a missing group.
            PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup returnValue = null;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () => returnValue = this.m_reportingGroupAdmin.GetReportingGroup(name),
                nameof(GetReportingGroup));

            // Thrown outside the wrapper, so this not-found exception reaches the caller directly
            // rather than passing through ThreadSafetyCheckAndPelvovanExceptionMapping.
            if (null == returnValue)
            {
                throw new PELVOVANReportingGroupNotFoundException(name);
            }

            return new ReportingGroup(returnValue);
        }

        public List<ReportingGroup> GetReportingGroups()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"GetReportingGroups");

            // Unlike the other methods here, listing uses
            // SystemAdministratorReportingGroupAdministratorSecurityCheck instead of
            // SystemAdministratorSecurityCheck.
            this.SystemAdministratorReportingGroupAdministratorSecurityCheck(nameof(GetReportingGroups));

            // A new list is made on each call and filled inside the delegate, one public
            // ReportingGroup per internal group in the order returned; it stays empty if the
            // internal list is empty.
            List<ReportingGroup> returnValue = new List<ReportingGroup>();

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () =>
                    {
                        List<PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup> iList = this.m_reportingGroupAdmin.GetReportingGroups();

                        foreach (PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup i in iList)
                        {
                            returnValue.Add(new ReportingGroup(i));
                        }
                    }, 
                nameof(GetReportingGroups));

            return returnValue;
        }

        public bool IsUserAssignedToReportingGroup(string reportingGroupName, string userName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                string.Format("IsUserAssignedToReportingGroup [{0}] [{1}]", reportingGroupName, userName));

            this.SystemAdministratorSecurityCheck(nameof(IsUserAssignedToReportingGroup));

            // Defaults to false and only takes the internal answer if the delegate runs.
            bool returnValue = false;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () => returnValue = this.m_reportingGroupAdmin.IsUserAssignedToReportingGroup(reportingGroupName, userName), 
                nameof(IsUserAssignedToReportingGroup));

            return returnValue;
        }
        /// <returns>
        /// List of User objects
        /// Possible exceptions:
        /// PELVOVANException [ST016]: This account has insufficient privileges
        /// PELVOVANException [ST021]: Error occurred at the server
        /// </returns>
        public List<User> GetAssignedUsers(string reportingGroupName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($"Getting Assigned Users [{reportingGroupName}]");

            this.SystemAdministratorSecurityCheck(nameof(GetAssignedUsers));

            // Filled inside the delegate with one public User per internal user; an empty internal
            // list yields an empty result.
            List<User> users = new List<User>();

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(
                () => 
                {
                    List<PELVOVAN.Internal.DataManagement.SharedClasses.User> iUsers = this.m_reportingGroupAdmin.GetAssignedUsers(reportingGroupName);

                    foreach (PELVOVAN.Internal.DataManagement.SharedClasses.User iUser in iUsers)
                    {
                        users.Add(new User(iUser));
                    }
                }, 
                nameof(GetAssignedUsers));

            return users;
        }
    }
}
