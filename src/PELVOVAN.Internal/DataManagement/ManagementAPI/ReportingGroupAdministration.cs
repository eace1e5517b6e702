using System;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.Nls;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// provide specific methods to administrate reporting groups.
    /// </summary>
    internal class ReportingGroupAdministration : Administration, IReportingGroupAdministration
    {
        #region ctor
        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="dataSite">PELVOVAN dataSite.</param>
        public ReportingGroupAdministration(PELVOVANDataSite dataSite)
            : base(dataSite)
        {
        }
        #endregion

        #region IReportingGroupAdministration Memebers

        #region ReportingGroup

        /// <summary>
        /// Creates a new rerporting group..
        /// </summary>
        /// <param name="reportingGroup">The new <see cref="ReportingGroup"/>.</param>
        /// <exception cref="PELVOVANAlreadyExistsException"><paramref name="reportingGroup"/> is already existent.</exception>
        public void CreateReportingGroup(ReportingGroup reportingGroup)
        {
            // A valid group with this name blocks creation outright; only an invalid leftover of
            // the same name is cleared away below.
            ReportingGroup existingReportingGroup = GetReportingGroup(reportingGroup.Name);
            if (existingReportingGroup != null)
            {
                throw new PELVOVANAlreadyExistsException(reportingGroup);
            }

            // An invalid group is one whose earlier creation never reached validation, so its name
            // is still taken in storage and must be removed before the insert can reuse it.
            ReportingGroup invalidReportingGroup = GetInvalidReportingGroup(reportingGroup.Name);
            if (invalidReportingGroup != null)
            {
                PELVOVANContainer.CurrentLog.Warn(
                    string.Format(UiText.Msg_FoundInvalidReportingGroupInCreateReportingGroup, invalidReportingGroup));
                // Removal runs the full cleanup for an invalid group: jobs, assignments, unknown
                // words, the invalid row and any scope files it got so far.
                RemoveReportingGroup(invalidReportingGroup);
            }

            // The language is copied from the topic package rather than taken from the caller, so
            // a group always matches the language of its topic.
            TopicPackage topicPackage = ServerSite.TopicPackageAdapter.GetTopicByProductId(reportingGroup.TopicPackageId);
            reportingGroup.Language = topicPackage.Language;
            // The row is inserted before any files are copied; until the file set action validates
            // it, the group counts as invalid and a later create or remove treats it that way.
            ServerSite.ReportingGroupAdapter.InsertObject(reportingGroup, false);

            // Set on the in-memory object only so the configuration built next sees a finished
            // group; the stored row stays invalid until the file set action runs.
            reportingGroup.IsValid = true;

            var configuration = new SapiConfiguration(
                ServerSite, 
                Guid.Empty, 
                new Tuple<User, ReportingGroup, AcousticProfile>(null, reportingGroup, null), 
                null, SpeechEngineUsage.Recognition,
                topicPackage);

            // The file set runs its action after its transfers, so the group is validated in
            // storage only if copying gets that far; a failed copy leaves an invalid group for the
            // next create to clean up.
            FileSet fileSet = new FileSet(string.Format(UiText.CreateReportingGroupFileset_0, reportingGroup.Name), false);

            fileSet.Action = delegate
            {
                ServerSite.ReportingGroupAdapter.ValidateObject(reportingGroup);
                return true;
            };

            //now copy all installable files of the reporting group from 
            //the PELVOVAN SR-package (copyOf <> PelvovanStdSrFileProperty) to
            //the scopes db group folder 
            foreach (var sapiFile in configuration.InstallerDictionary.Values)
            {
                // Only files flagged as reporting group files and marked installable are copied;
                // all other entries in the installer dictionary belong to the package or other
                // scopes.
                if (
                    !sapiFile.HasFlag(FilePropertyFlags.PelvovanReportingGroupFile) ||
                    !sapiFile.IsInstallable)
                {
                    continue;
                }

                // CopyOf names the package file this group file is created from; the indexer
                // throws if that key is missing from the dictionary, which aborts creation before
                // any copy starts.
                SapiFile sourceFile = configuration.InstallerDictionary[sapiFile.CopyOf];

                var transferInfo = new FileSet.FileTransferInfo();
                transferInfo.SourceServerPath = sourceFile.DatabasePath;

                transferInfo.DestinationServerPath = sapiFile.DatabasePath;

                transferInfo.FileDescription =
                    string.Format(UiText.PELVOVANDictationFileDescription_FileExtension_ProductId, reportingGroup.Name, reportingGroup.Id);

                fileSet.AddFileTransferInfo(transferInfo);
            }

            // If no file qualifies, the set still runs and its action still validates the group.
            ServerSite.CopyFileSet(fileSet);

            PELVOVANContainer.CurrentLog.Info(string.Format(UiText.Msg_ReportingGroupCreated, reportingGroup.Name));
        }

        /// <summary>
        /// Removes a existing reporting group.
        /// </summary>
        /// <param name="reportingGroupName">The name of the reporting group to remove.</param>
        /// <remarks>
        /// The specified <see cref="ReportingGroup" />, all it's assignments to users
        /// and giving words as well as all occurrences of these words are removed.
        /// </remarks>
        /// <exception cref="PELVOVANReportingGroupNotFoundException">There is no <see cref="ReportingGroup" />
        /// with the specified key.</exception>
        public void RemoveReportingGroup(string reportingGroupName)
        {
            // Lookup by name finds valid groups only, so an invalid group cannot be removed
            // through this overload and needs the object overload.
            ReportingGroup reportingGroup = GetReportingGroup(reportingGroupName);

            if (reportingGroup == null)
            {
                throw new PELVOVANReportingGroupNotFoundException(reportingGroupName, true);
            }

            RemoveReportingGroup(reportingGroup);
        }

        /// <summary>
        /// Removes a existing reporting group.
        /// </summary>
        /// <param name="reportingGroup">The <see cref="ReportingGroup"/>to remove.</param>
        /// <remarks>
        /// The specified <see cref="ReportingGroup" />, all it's assignments to users
        /// and giving words as well as all occurrences of these words are removed.
        /// </remarks>
        public void RemoveReportingGroup(ReportingGroup reportingGroup)
        {
            try
            {
                PELVOVANContainer.CurrentLog.Info(string.Format(UiText.Msg_RemovingReportingGroup, reportingGroup.Name));

                // Jobs are aborted first so nothing still running refers to the assignments, words
                // or files removed after it; the uninitialized ids widen the abort to every user
                // and profile of the group.
                AbortJobs(reportingGroup.Id, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId);

                ServerSite.ReportingGroupAssignmentAdapter.RemoveAssignments(reportingGroup);

                var unknownWords = ServerSite.UnknownWordAdapter.GetUnknownWords(reportingGroup);
                // Occurrences are removed before their word so no occurrence is left pointing to a
                // deleted word.
                foreach (var unknownWord in unknownWords)
                {
                    ServerSite.UnknownWordOccurrenceAdapter.RemoveOccurrences(unknownWord.Id);
                    ServerSite.UnknownWordAdapter.RemoveObject(unknownWord.Id);
                }

                // Valid and invalid groups live apart in storage and need different remove calls;
                // for a valid group a file error is fatal, for an invalid one it is only logged.
                if (reportingGroup.IsValid)
                {
                    ServerSite.ReportingGroupAdapter.RemoveObject(reportingGroup);
                    RemoveScopeFiles(reportingGroup);
                }
                else
                {
                    ServerSite.ReportingGroupAdapter.RemoveInvalidObject(reportingGroup);
                    try
                    {
                        //Not finished reporting groups may not have installened grammar files, but 
                        //we try to remove the folioder anyway.
                        RemoveScopeFiles(reportingGroup);
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Warn(string.Format(UiText.Msg_ExceptionRemovingReportingGroupFiles, reportingGroup), ex);

                        //this exception can be ignored: It is thrown if attempting to remove a unfinished reportingGroup.
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found cases from the adapters, leaves as an
                // internal error with the cause attached; earlier steps already done are not
                // rolled back.
                throw new PELVOVANInternalErrorException(UiText.Msg_ExceptionRemovingReportingGroup, ex, true);
            }
        }

        /// <summary>
        /// Gets a <see cref="ReportingGroup"/> by its key
        /// </summary>
        /// <param name="reportingGroupId">The key of the <see cref="ReportingGroup"/>.</param>
        /// <returns>The specified <see cref="ReportingGroup"/>.</returns>
        /// <remarks>
        /// Returns null if the specified <see cref="ReportingGroup"/> does not exists. 
        /// </remarks>

        public ReportingGroup GetReportingGroup(long reportingGroupId)
        {
            return ServerSite.ReportingGroupAdapter.GetObject(reportingGroupId);
        }

        /// <summary>
        /// Gets a <see cref="ReportingGroup"/> by its name.
        /// </summary>
        /// <param name="reportingGroupName">The name of the <see cref="ReportingGroup"/>.</param>
        /// <returns>The specified <see cref="ReportingGroup"/>.</returns>
        /// <remarks>
        /// Returns null if the specified <see cref="ReportingGroup"/> does not exists. 
        /// </remarks>
        public ReportingGroup GetReportingGroup(string reportingGroupName)
        {
            return ServerSite.ReportingGroupAdapter.GetReportingGroup(reportingGroupName);
        }

        /// <summary>
        /// Gets a invalid ReportingGroup
        /// </summary>
        /// <param name="reportingGroupName">The name of the <see cref="ReportingGroup"/>.</param>
        /// <returns>The specified <see cref="ReportingGroup"/>.</returns>
        /// <remarks>
        /// Returns null if the specified <see cref="ReportingGroup"/> does not exists. 
        /// </remarks>
        public ReportingGroup GetInvalidReportingGroup(string reportingGroupName)
        {
            return ServerSite.ReportingGroupAdapter.GetInvalidReportingGroup(reportingGroupName);
        }

        /// <summary>
        /// Gets all <see cref="ReportingGroup">ReportingGroups</see>.
        /// </summary>
        /// <value>
        /// All <see cref="ReportingGroup">ReportingGroups</see>.
        /// </value>
        public ReportingGroupCollection GetReportingGroups()
        {
            return new ReportingGroupCollection(ServerSite.ReportingGroupAdapter.GetObjects());
        }

        #endregion

        /// <summary>
        /// Updates the number of unhandled unknown words in a reporting group.
        /// </summary>
        /// <param name="reportingGroupId">The reporting groups ID.</param>
        /// <remarks>
        /// The actualization  is normally done as a postaction of the 
        /// <see cref="IUnknownWordAdministration.RemoveUnknownWord(UnknownWord)"/>.
        /// In this case, the call of this method is not necessary.
        /// </remarks>
        public void UpdateUnhandledUnknownWordCount(long reportingGroupId)
        {
            ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(reportingGroupId);
        }

        /// <summary>
        /// Removes all <see cref="ReportingGroupAssignment">ReportingGroupAssignments</see> of a <see cref="User"/>
        /// </summary>
        /// <param name="user">The <see cref="User"/>.</param>
        /// <remarks>
        /// Use this method when you want to remove a <see cref="User"/>.
        /// </remarks>
        public void RemoveAssignmentsForUser(User user)
        {
            ServerSite.ReportingGroupAssignmentAdapter.RemoveAssignments(user);
        }
        #region Assignmet to Users

        /// <summary>
        /// Assigns a <see cref="ReportingGroup"/> to a <see cref="User"/>
        /// </summary>
        /// <param name="logonName">The <see cref="User.LogonName"/>.</param>
        /// <param name="reportingGroupName">The<see cref="ReportingGroup.Name"/>.</param>
        /// <exception cref="InvalidOperationException">The <see cref="ReportingGroup"/> is already assinged to the <see cref="User"/>.</exception> 
        public void AssignReportingGroup(string logonName, string reportingGroupName)
        {
            User user = ServerSite.UserAdapter.GetUser(logonName);
            ReportingGroup reportingGroup = GetReportingGroup(reportingGroupName);
            if (reportingGroup == null)
            {
                throw new PELVOVANReportingGroupNotFoundException(reportingGroupName, log4net.Core.Level.Info);
            }

            AssignReportingGroup(user, reportingGroup);
        }


        /// <summary>
        /// Assigns a <see cref="ReportingGroup"/> to a <see cref="User"/>
        /// </summary>
        /// <param name="user">The <see cref="User"/>.</param>
        /// <param name="reportingGroup">The<see cref="ReportingGroup"/>.</param>
        /// <exception cref="InvalidOperationException">The <see cref="ReportingGroup"/> is already assinged to the <see cref="User"/>.</exception> 
        public void AssignReportingGroup(User user, ReportingGroup reportingGroup)
        {
            var transactionName = string.Format(
                UiText.SQLTransaction_ReportingGroupAssignment_0_1, 
                user.LogonName, 
                reportingGroup.Name);

            // Check and insert share one transaction so a duplicate assignment is not created
            // between the lookup and the insert; leaving without Succeed drops the transaction.
            using (var transaction = ServerSite.CreateTransaction(transactionName, false))
            {
                // The assignment is built from the stored user, not the passed one, so a caller
                // may pass a user that only carries the logon name.
                var fullUser = ServerSite.UserAdapter.GetUser(user.LogonName);
                // The duplicate check uses the stored user's id as well.
                if (GetReportingGroupAssignment(fullUser, reportingGroup) != null)
                {
                    PELVOVANContainer.CurrentLog.Info(UiText.Msg_ReportingGroupAlreadyAssignedToUser);
                    throw new InvalidOperationException(UiText.Msg_ReportingGroupAlreadyAssignedToUser);
                }

                var newAssignment = new ReportingGroupAssignment(fullUser, reportingGroup);
                ServerSite.ReportingGroupAssignmentAdapter.InsertObject(newAssignment, false);

                PELVOVANContainer.CurrentLog.Info(string.Format(UiText.Msg_ReportingGroup_0_AssignedToUser_1, user.LogonName, reportingGroup.Name));

                transaction.Succeed();
            }
        }

                /// <summary>
        /// Unassigns a <see cref="ReportingGroup"/> from a <see cref="User"/>.
        /// </summary>
        /// <param name="logonName">The <see cref="User.LogonName"/>.</param>
        /// <param name="reportingGroupName">The<see cref="ReportingGroup.Name"/>.</param>
        /// <exception cref="InvalidOperationException">The specified <see cref="User"/> does not exist.</exception>
        /// <exception cref="InvalidOperationException">The <see cref="ReportingGroup"/> is not assinged to the <see cref="User"/></exception>
        /// <remarks>
        /// This action aborts all <see cref="Job">Jobs</see> assinged to the specified <see cref="User"/>.
        /// </remarks>
        public void UnassignReportingGroup(string logonName, string reportingGroupName)
        {
            User user = ServerSite.UserAdapter.GetUser(logonName);
            if (user == null)
            {
                throw new PELVOVANUserNotFoundException(logonName, true);
            }

            ReportingGroup reportingGroup = GetReportingGroup(reportingGroupName);

            if (reportingGroup == null)
            {
                throw new PELVOVANReportingGroupNotFoundException(reportingGroupName, true);
            }

            UnassignReportingGroup(user, reportingGroup);
        }


        /// <summary>
        /// Unassigns a <see cref="ReportingGroup"/> from a <see cref="User"/>.
        /// </summary>
        /// <param name="user">The <see cref="User"/>.</param>
        /// <param name="reportingGroup">The<see cref="ReportingGroup"/>.</param>
        /// <exception cref="InvalidOperationException">The <see cref="ReportingGroup"/> is not assinged to the <see cref="User"/></exception>
        /// <remarks>
        /// This action aborts all <see cref="Job">Jobs</see> assinged to the specified <see cref="User"/>.
        /// </remarks>
        public void UnassignReportingGroup(User user, ReportingGroup reportingGroup)
        {
            PELVOVANContainer.CurrentLog.Info(string.Format(UiText.Msg_UnassignReportingGroupFromUser, reportingGroup.Name, user.LogonName));

            // Only jobs of this user in this group are aborted, before the assignment goes, so no
            // job outlives the right it ran under.
            AbortJobs(reportingGroup.Id, user.Id, UniqueObject<long>.NotInitializedId);
            ServerSite.ReportingGroupAssignmentAdapter.RemoveAssignment(user, reportingGroup);

            PELVOVANContainer.CurrentLog.Debug(UiText.Msg_ProfileUnassigned);
        }

        /// <summary>
        /// Validates wether a <see cref="ReportingGroup"/> is assigned to a <see cref="User"/>.
        /// </summary>
        /// <param name="logonName">The <see cref="User.LogonName"/>.</param>
        /// <param name="reportingGroupName">The<see cref="ReportingGroup.Name"/>.</param>
        /// <returns> <c> true </c> if the <see cref="ReportingGroup"/> is assigned 
        /// to the <see cref="User"/>; <c> false </c> otherwise.</returns>
        public bool IsUserAssignedToReportingGroup(string logonName, string reportingGroupName)
        {
            User user = ServerSite.UserAdapter.GetUser(logonName);
            ReportingGroup reportingGroup = GetReportingGroup(reportingGroupName);

            if (user == null || reportingGroup == null)
            {
                // An unknown user or group name yields false rather than an exception, unlike the other
                // name based methods here.
                return false;
            }

            return IsUserAssignedToReportingGroup(user, reportingGroup);
        }

        /// <summary>
        /// Validates wether a <see cref="ReportingGroup"/> is assigned to a <see cref="User"/>.
        /// </summary>
        /// <param name="user">The <see cref="User"/>.</param>
        /// <param name="reportingGroup">The<see cref="ReportingGroup"/>.</param>
        /// <returns> <c> true </c> if the <see cref="ReportingGroup"/> is assigned 
        /// to the <see cref="User"/>; <c> false </c> otherwise.</returns>
        public bool IsUserAssignedToReportingGroup(User user, ReportingGroup reportingGroup)
        {
            // The user is reloaded by logon name so the id used for the check comes from storage.
            var fullUser = ServerSite.UserAdapter.GetUser(user.LogonName);
            return ServerSite.ReportingGroupAssignmentAdapter.IsUserAssignedToReportingGroup(fullUser.Id, reportingGroup.Id);
        }

        /// <summary>
        /// Returns a collection of <see cref="ReportingGroup">ReportingGroups</see>
        /// assigned to a <see cref="User"/>.
        /// </summary>
        /// <param name="logonName">The <see cref="User.LogonName"/>.</param>
        /// <returns>The assigned <see cref="ReportingGroup">ReportingGroups</see>.</returns>
        public ReportingGroupCollection GetAssignedReportingGroups(string logonName)
        {
            User user = ServerSite.UserAdapter.GetUser(logonName);
            if (user == null)
            {
                throw new PELVOVANUserNotFoundException(logonName, true);
            }

            return GetAssignedReportingGroups(ServerSite.UserAdapter.GetUser(logonName));
        }

        /// <summary>
        /// Returns a collection of <see cref="ReportingGroup">ReportingGroups</see>
        /// assigned to a given <see cref="User"/>. 
        /// </summary>
        /// <param name="user">The <see cref="User"/>. If <c>null</c> is passed, the
        /// method will return all <see cref="ReportingGroup">ReportingGroups</see>. </param>
        /// <returns>The assigned <see cref="ReportingGroup">ReportingGroups</see>.</returns>
        public ReportingGroupCollection GetAssignedReportingGroups(User user)
        {
            // Every group is loaded once and picked by id, which assumes each assignment points to
            // an existing valid group; a missing one fails at the indexer.
            ReportingGroupCollection allReportingGroups = GetReportingGroups();

            // if user is null, the method will return all ReportingGroups
            ReportingGroupAssignmentCollection assignments = GetAssignments(user);

            var assignedReportingGroups = new ReportingGroupCollection();
            foreach (ReportingGroupAssignment a in assignments)
            {
                assignedReportingGroups.Add(allReportingGroups[a.ReportingGroupId]);
            }

            return assignedReportingGroups;
        }

        /// <summary>
        /// Returns a collection of <see cref="User">Users</see>
        /// which are assigned to a given given.
        /// </summary>
        /// <param name="reportingGroupName">The reportingGroups name.</param>
        /// <returns></returns>
        public UserCollection GetAssignedUsers(string reportingGroupName)
        {
            ReportingGroup reportingGroup = GetReportingGroup(reportingGroupName);
            if (reportingGroup == null)
            {
                PELVOVANContainer.CurrentLog.Error(UiText.Ex_ReportingGroupNotFound);
                throw new PELVOVANReportingGroupNotFoundException(reportingGroupName, true);
            }

            return GetAssignedUsers(reportingGroup);
        }

        /// <summary>
        /// Returns a collection of <see cref="User">Users</see>
        /// which are assigned to a given given.
        /// </summary>
        /// <param name="reportingGroup">The reportingGroups.</param>
        /// <returns></returns>
        public UserCollection GetAssignedUsers(ReportingGroup reportingGroup)
        {
            if (reportingGroup == null)
            {
                PELVOVANContainer.CurrentLog.Error(UiText.Ex_ReportingGroupNotFound);
                throw new ArgumentNullException(UiText.Msg_ReportingGroupIsNull, UiText.Name_ReportingGroup);
            }

            ReportingGroupAssignmentCollection assignments = GetAssignments(reportingGroup);
            // All users are loaded once and each assignment is resolved by user id against that
            // collection.
            UserCollection allUsers = new UserCollection(ServerSite.UserAdapter.GetObjects());
            UserCollection assignedUsers = new UserCollection();

            foreach (ReportingGroupAssignment a in assignments)
            {
                assignedUsers.Add(allUsers[a.UserId]);
            }

            return assignedUsers;
        }

        private ReportingGroupAssignmentCollection GetDefaultReportingGroupAssignmentCollection()
        {
            return new ReportingGroupAssignmentCollection(ServerSite.ReportingGroupAssignmentAdapter.GetObjects());
        }

        private ReportingGroupAssignmentCollection GetAssignments(User user)
        {
            // A null user widens the result to every assignment, which is how the user overload
            // returns all groups for null.
            if (user == null)
            {
                return GetDefaultReportingGroupAssignmentCollection();
            }

            return ServerSite.ReportingGroupAssignmentAdapter.GetAssignments(user);
        }

        private ReportingGroupAssignmentCollection GetAssignments(ReportingGroup reportingGroup)
        {
            if (reportingGroup == null)
            {
                return GetDefaultReportingGroupAssignmentCollection();
            }

            return ServerSite.ReportingGroupAssignmentAdapter.GetAssignments(reportingGroup);
        }

        private ReportingGroupAssignment GetReportingGroupAssignment(User user, ReportingGroup reportingGroup)
        {
            return ServerSite.ReportingGroupAssignmentAdapter.GetAssignment(user.Id, reportingGroup.Id);
        }

        private void RemoveScopeFiles(ReportingGroup reportingGroup)
        {
            // The configuration is rebuilt from the topic package so file paths match those used
            // at creation; a missing topic package makes this throw.
            TopicPackage topic = ServerSite.TopicPackageAdapter.GetTopicByProductId(reportingGroup.TopicPackageId);
            var configuration = new SapiConfiguration(
                ServerSite,
                Guid.Empty,
                new Tuple<User, ReportingGroup, AcousticProfile>(null, reportingGroup, null),
                null, SpeechEngineUsage.Recognition,
                topic);

            RemoveFiles(configuration, FilePropertyFlags.PelvovanReportingGroupFile,
                string.Format(UiText.UnattachedFilesetDescription_0_PELVOVANReportingGroupFiles, reportingGroup.Name));
        }
        #endregion

        #endregion
    }
}
