using System.Collections.Generic;

namespace PELVOVAN.CentralRepository.Interfaces
{
    /// <summary>
    /// Builds an interface for anything related to report group administration.
    /// </summary>
    public interface IReportingGroupAdministration
    {
        /// <summary>
        /// Creates the reporting group.
        /// </summary>
        /// <param name="group">The group.</param>		
        /// <exception cref="Exceptions.SpeechResourceException">a reporting group with the provided reporting group name already exists</exception>
        void CreateReportingGroup(ReportingGroup group);

        /// <summary>
        /// Removes the reporting group.
        /// </summary>
        /// <param name="reportingGroupName">Name of the reporting group.</param>
        void RemoveReportingGroup(string reportingGroupName);

        /// <summary>
        /// Gets the reporting group.
        /// </summary>
        /// <param name="reportingGroupName">Name of the reporting group.</param>
        /// <returns>Returns the name of the reporting group.</returns>
        ReportingGroup GetReportingGroup(string reportingGroupName);

        /// <summary>
        /// Gets the reporting groups.
        /// </summary>
        /// <returns>An instance of a list of reporting groups.</returns>
        List<ReportingGroup> GetReportingGroups();

        /// <summary>
        /// Determine whether [is user assigned to reporting group] [the specified logon name].
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="reportingGroupName">Name of the reporting group.</param>
        /// <returns> Returns <note ename="true"/> if logon is successfull. Returns <note ename="false"/> if none matching user account was found.</returns>
        bool IsUserAssignedToReportingGroup(string logonName, string reportingGroupName);

        /// <summary>
        /// Gets the assigned users.
        /// </summary>
        /// <param name="reportingGroupName">Name of the reporting group.</param>
        /// <returns>An instance of a list of users.</returns>
        List<User> GetAssignedUsers(string reportingGroupName);
    }
}
