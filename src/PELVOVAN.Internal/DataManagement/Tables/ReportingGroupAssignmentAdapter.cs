/*
 * Manages the rows that link users to reporting groups, each holding a user id, a reporting group
 * id and an assignment date. A single assignment is found by both ids, lists are gathered by
 * either id, and deletions work by group, by user or by the pair. Each method opens a connection
 * through DataSite.CreateConnection with a message naming the call, and rows come back as
 * ReportingGroupAssignment objects through CreateWrapperObject.
 */
namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System.Data;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    internal class ReportingGroupAssignmentAdapter : DataTableAdapterWithInt<ReportingGroupAssignment>
    {
        public ReportingGroupAssignmentAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, false)
        {
        }

        /// <summary>
        /// Returns true when GetAssignment finds a row for the pair, so it runs the same lookup.
        /// </summary>
        public bool IsUserAssignedToReportingGroup(
            long userId,
            long reportingGroupId)
        {
            return this.GetAssignment(userId, reportingGroupId) != null;
        }

        /// <summary>
        /// Finds the first assignment that matches both the reporting group id and the user id by
        /// passing the two conditions to the base GetFirst inside an opened connection.
        /// </summary>
        public ReportingGroupAssignment GetAssignment(
            long userId,
            long reportingGroupId)
        {
            string message = string.Format(
                "ReportingGroupAssignmentAdapter.GetAssignment(userId={0}, reportingGroupId={1})",
                userId,
                reportingGroupId);
            using (DataSite.CreateConnection(message))
            {
                var conditions = new[]
                                     {
                                         new PELVOVANDataSite.CommandParameter(
                                             ReportingGroupAssignmentDescriptor
                                                 .ReportingGroupIdFieldName,
                                             reportingGroupId),
                                         new PELVOVANDataSite.CommandParameter(
                                             ReportingGroupAssignmentDescriptor.UserIdFieldName,
                                             userId)
                                     };

                return this.GetFirst(conditions);
            }
        }

        /// <summary>
        /// Returns all reporting group assignments of the speaker profile.
        /// </summary>
        /// <param name="user">Speaker profile.</param>
        /// <returns>Collection of assignments.</returns>
        public ReportingGroupAssignmentCollection GetAssignments(
            User user)
        {
            // The collection starts empty and is returned unchanged when the user has no
            // assignments.
            var collection = new ReportingGroupAssignmentCollection();
            // user.LogonName is read here, before any query, so a null user throws
            // NullReferenceException.
            string message = string.Format(
                "ReportingGroupAssignmentAdapter.GetAssignments({0})",
                user.LogonName);
            using (DataSite.CreateConnection(message))
            {
                var conditions = new[]
                                     {
                                         new PELVOVANDataSite.CommandParameter(
                                             ReportingGroupAssignmentDescriptor.
                                                 UserIdFieldName, user.Id)
                                     };

                // AddAll fills the collection from rows matching the user id, with null and -1 as
                // its last two arguments; single-row selects in these adapters pass null and 1
                // instead.
                this.AddAll(collection, conditions, null, -1);
            }

            return collection;
        }

        /// <summary>
        /// Returns all speaker profile assignments of the reporting group.
        /// </summary>
        /// <param name="group">Reporting group.</param>
        /// <returns>Collection of assignments.</returns>
        public ReportingGroupAssignmentCollection GetAssignments(
            ReportingGroup group)
        {
            // Works like the user overload but filters on the group id. A null group throws when
            // group.Name is read for the message.
            var collection = new ReportingGroupAssignmentCollection();
            string message = string.Format("ReportingGroupAssignmentAdapter.GetAssignments({0})",
                                           group.Name);
            using (DataSite.CreateConnection(message))
            {
                var conditions = new[]
                                     {
                                         new PELVOVANDataSite.CommandParameter(
                                             ReportingGroupAssignmentDescriptor.
                                                 ReportingGroupIdFieldName,
                                             group.Id)
                                     };

                this.AddAll(collection, conditions, null, -1);
            }

            return collection;
        }

        /// <summary>
        /// Deletes every assignment of the group and returns the number of deleted rows reported by
        /// ExecuteNonQuery.
        /// </summary>
        public int RemoveAssignments(ReportingGroup group)
        {
            string message = string.Format("ReportingGroupAssignmentAdapter.RemoveAssignments({0})",
                               group.Name);

            using (DataSite.CreateConnection(message))
            using (var command = DataSite.CreateDeleteCommand(
                    DataTableName,
                    new PELVOVANDataSite.CommandParameter(
                    ReportingGroupAssignmentDescriptor.ReportingGroupIdFieldName,
                    group.Id)))
            {
                return DatabaseHelper.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Deletes every assignment of the user and returns the number of deleted rows. A null user
        /// throws when user.LogonName is read for the message.
        /// </summary>
        public int RemoveAssignments(User user)
        {
            string message = string.Format("ReportingGroupAssignmentAdapter.RemoveAssignments({0})",
                                user.LogonName);
            using (DataSite.CreateConnection(message))
            using (var command = DataSite.CreateDeleteCommand(
                    DataTableName,
                    new PELVOVANDataSite.CommandParameter(
                    ReportingGroupAssignmentDescriptor.UserIdFieldName,
                    user.Id)))
            {
                return DatabaseHelper.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Removes the specified reporting group assignment from the database
        /// </summary>
        /// <param name="user">Speaker profile</param>
        /// <param name="group">Reporting group</param>
        public void RemoveAssignment(User user, ReportingGroup group)
        {
            // Both ids go into the delete condition, so only the row linking this user to this
            // group is removed. The row count is discarded, so nothing signals when no such
            // assignment exists.
            string message = string.Format("ReportingGroupAssignmentAdapter.Remove({0}, {1})",
                               user.LogonName,
                               group.Name);
            using (DataSite.CreateConnection(message))
            using (var command = DataSite.CreateDeleteCommand(
                    DataTableName,
                    new PELVOVANDataSite.CommandParameter(
                    ReportingGroupAssignmentDescriptor.UserIdFieldName,
                    user.Id),
                    new PELVOVANDataSite.CommandParameter(
                    ReportingGroupAssignmentDescriptor.ReportingGroupIdFieldName,
                    group.Id)))
            {
                DatabaseHelper.ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Maps the current record to a ReportingGroupAssignment by column name. The ids are
        /// converted to long and the date to DateTime, while Valid stays a string.
        /// </summary>
        protected override ReportingGroupAssignment CreateWrapperObject(
                                                    IDataRecord reader)
        {
            var assignment = new ReportingGroupAssignment();
            assignment.Id = DataSite.DatabaseToManaged<long>(
                    reader[ReportingGroupAssignmentDescriptor.
                                                IdFieldName]);
            assignment.Valid = DataSite.DatabaseToManaged<string>(
                    reader[ReportingGroupAssignmentDescriptor.
                                                ValidFieldName]);
            assignment.AssignmentDate = DataSite.DatabaseToManaged<System.DateTime>(
                    reader[ReportingGroupAssignmentDescriptor.
                                                AssignmentDateFieldName]);
            assignment.ReportingGroupId = DataSite.DatabaseToManaged<long>(
                    reader[ReportingGroupAssignmentDescriptor.
                                                ReportingGroupIdFieldName]);
            assignment.UserId = DataSite.DatabaseToManaged<long>(
                    reader[ReportingGroupAssignmentDescriptor.
                                                UserIdFieldName]);

            return assignment;
        }
    }
}
