using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>Class <c>LocalDataCache</c> is already explained in Paragraph "Internal" as the main class
    /// of the PELVOVAN Data Management API. Each user has a unique instance of this class which
    /// provides all the functionality of the entire database API with local access. It inherits
    /// from the class <c>AppDataProvider</c> which provides the basic infrastructure such as common
    /// functions and variables for the PELVOVAN data management API.
    /// </summary>
    /// <list type="bullet">
    /// <listheader>For documentation of this class in context see:</listheader>
    /// <listheader>For documentation of this class in context see:</listheader>
    /// <item>
    /// <description>AppDataAccess</description>
    /// </item>
    /// <listheader>Functions:</listheader>
    /// <listheader>Functions:</listheader>
    /// <item>
    /// <description><b>Guid</b> <b>GetLocalSystemId</b>()</description>
    /// <description>Retrieves the local system id.</description>
    /// </item>
    /// <item>
    /// <description><b>IDatabaseConnection</b> <b>CreateConnection</b>(string auditTrailIdentifier)</description>
    /// <description>reate a  connection.</description>
    /// </item>
    /// <item>
    /// <description><b>AuthenticationResult</b> <b>AuthenticateUser</b>(string userName, string password, out User user)</description>
    /// <description>Authenticates the user.</description>
    /// </item>
    /// <item>
    /// <description><b>AcousticProfileCollection</b> <b>GetAcousticModelAssignments</b>(string userName)</description>
    /// <description>Gets the acoustic model assignments by object.</description>
    /// </item>
    /// <item>
    /// <description><b>AcousticProfileCollection</b> <b>GetAcousticModelAssignments</b>(User user)</description>
    /// <description>Gets the acoustic model assignments by object.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroupCollection</b> <b>GetReportingGroups</b>()</description>
    /// <description>Gets the reporting groups.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroup</b> <b>GetReportingGroup</b>(long reportingGroupId)</description>
    /// <description>Gets the reporting group.</description>
    /// </item>
    /// <item>
    /// <description><b>UserCollection</b> <b>GetAssignedUsers</b>(ReportingGroup reportingGroup)</description>
    /// <description>Gets the assigned users.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroupCollection</b> <b>GetAssignedReportingGroupsByObject</b>(User user, bool useAutomaticFallback)</description>
    /// <description>This is a convenience method.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroupCollection</b> <b>GetAssignedReportingGroups</b>(string userName, bool useAutomaticFallback, out User user)</description>
    /// <description>Gets the assigned reporting groups.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroupCollection</b> <b>GetAssignedReportingGroups</b>(long userId, bool useAutomaticFallback, out User user)</description>
    /// <description>Gets the assigned reporting groups.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroupCollection</b> <b>GetAssignedReportingGroups</b>(User user)</description>
    /// <description>Gets the assigned reporting groups.</description>
    /// </item>
    /// <item>
    /// <description><b>string</b> <b>GetTopicName</b>(Guid topicPackageId)</description>
    /// <description>Gets the topic name.</description>
    /// </item>
    /// <item>
    /// <description><b>SRLanguage</b> <b>GetTopicLanguage</b>(Guid topicPackageId)</description>
    /// <description>Gets a specific topic language.</description>
    /// </item>
    /// <item>
    /// <description><b>ActiveSessionInfo</b> <b>SetUpActiveSessionData</b>(string userLogonName, InputDeviceType inputDeviceType, string reportingGroupName, ProfileType profileType)</description>
    /// <description>This is a shortcut method as it is combining different calls into one.</description>
    /// </item>
    /// <item>
    /// <description><b>ISpeechEngine</b> <b>GetSpeechEngine</b>(Guid speechEngineId)</description>
    /// <description>Returns an <c>ISpeechEngine</c> object, which provides, among others, the functions Recognize</description>
    /// </item>
    /// <item>
    /// <description><b>void</b> <b>SynchronizeLocalDBCache</b>()</description>
    /// <description>Synchronizes the local database cache with the central database instance.</description>
    /// </item>
    /// <item>
    /// <description><b>DeferredRecognitionCollection</b> <b>GetDeferredRecognitionJobsFromCentralRepository</b>()</description>
    /// <description>Gets the deferred recognition jobs.</description>
    /// </item>
    /// <item>
    /// <description><b>DeferredRecognitionCollection</b> <b>GetDeferredRecognitionJobsFromCentralRepository</b>(JobStatus jobStatus)</description>
    /// <description>Gets the deferred recognition jobs.</description>
    /// </item>
    /// <item>
    /// <description><b>DeferredRecognitionCollection</b> <b>GetDeferredRecognitionJobsFromCentralRepository</b>(Guid backendNodeId)</description>
    /// <description>Gets the deferred recognition jobs for specified backend node.</description>
    /// </item>
    /// <item>
    /// <description><b>DeferredRecognitionCollection</b> <b>GetDeferredRecognitionJobsFromCentralRepository</b>(string propertyName, object propertyValue)</description>
    /// <description>Gets the deferred recognition jobs.</description>
    /// </item>
    /// <item>
    /// <description><b>DeferredRecognitionJob</b> <b>GetDeferredRecognitionJobFromCentralRepository</b>(Guid deferredRecognitionDocumentId)</description>
    /// <description>Gets the deferred recognition job.</description>
    /// </item>
    /// <item>
    /// <description><b>User</b> <b>GetUserFromCentralRepository</b>(long userId)</description>
    /// <description>Gets the user from the central repository.</description>
    /// </item>
    /// <item>
    /// <description><b>UserCollection</b> <b>GetUsersFromCentralRepository</b>()</description>
    /// <description>Gets the users from the central repository.</description>
    /// </item>
    /// <item>
    /// <description><b>byte</b>[] <b>RetrieveDeferredRecognitionDocument</b>(DeferredRecognitionJob dr)</description>
    /// <description>Retrieves a deferred document from the central repository.</description>
    /// </item>
    /// <item>
    /// <description><b>void</b> <b>UpdateDeferredRecognitionJobStatus</b>(DeferredRecognitionJob job, JobStatus newstatus, bool isFinalStatus)</description>
    /// <description>This function is for setting the status of job processing, so other nodes can take over a new status.</description>
    /// </item>
    /// <item>
    /// <description><b>void</b> <b>RemoveDeferredRecognitionDocument</b>(DeferredRecognitionJob deferredRecognitionJob)</description>
    /// <description>Removes a deferred document from the shared repository.</description>
    /// </item>
    /// <item>
    /// <description><b>int</b> <b>GetNumberOfFrontendRemoteConnections</b>()</description>
    /// <description>Gets the number of frontend remote connections.</description>
    /// </item>
    /// <item>
    /// <description><b>TextBlockCollection</b> <b>GetUnavailableTextBlocks</b>(IEnumerable TextBlock textBlocks)</description>
    /// <description>Gets unavailable text blocks.</description>
    /// </item>
    /// <item>
    /// <description><b>List TextBlockWithContent GetTextBlocks</b>(SRLanguage language, string topicName)</description>
    /// <description>Gets text blocks from a specified language and topic name.</description>
    /// </item>
    /// <item>
    /// <description><b>ReportingGroupCollection</b> <b>AssignReportingGroups</b>(User user)</description>
    /// <description>Assigns detailed {@link ReportingGroup ReportingGroups} to a user.</description>
    /// </item>
    /// </list>
    internal class LocalDataCache : AppDataProvider, ILocalDataCache
    {
        /// <summary>
        /// constructor, which takes the databasesite attribute to instantiate the super class
        /// </summary>
        /// <param name="databaseSite"></param>
        public LocalDataCache(PELVOVANDataSite databaseSite) : base(databaseSite)
        {
            // The failure timestamp is static, so constructing any instance resets it for every
            // instance in the process.
            JobSubmissionLastFailedConnectionAttemptToServer = DateTime.MinValue;
        }

        private static DateTime _jobSubmissionLastFailedConnectionAttemptToServer;
        internal static DateTime JobSubmissionLastFailedConnectionAttemptToServer { get => _jobSubmissionLastFailedConnectionAttemptToServer; set => _jobSubmissionLastFailedConnectionAttemptToServer = value; }
        /// <summary>
        /// Retrieves the local system id.
        /// </summary>
        /// <returns> the guid of the system</returns> <see cref="PELVOVAN.Internal.DataManagement.SharedClasses.PELVOVANSystemHeader"/>
        public Guid GetLocalSystemId()
        {
            return ClientSite.GetHeader().SystemGuid;
        }

        #region database connection & user & acoustic profiles
        /// <summary>
        /// create a database connection.
        /// </summary>
        /// <param name="auditTrailIdentifier">should be unique, so it should (if it is useful) contain a timestamp and other informations (especially for debugging purposes)</param>
        /// <returns> a Database Connection</returns>
        public PELVOVANDataSite.IDatabaseConnection CreateConnection(string auditTrailIdentifier)
        {
            return ClientSite.CreateConnection(auditTrailIdentifier);
        }

        /// <summary>
        /// Authenticates the user.
        /// </summary>
        /// <param name="userName">the logonName (or user) that should be authenticated</param>
        /// <param name="password">the cleartext password to test against the user with the name userName</param>
        /// <param name="user">the authenticated user object, or null if the authentication fails</param>
        /// <returns>If authentication was successful, return Success, else the other exceptions</returns><see cref="PELVOVAN.Internal.DataManagement.SharedClasses.AuthenticationResult"/>
        public AuthenticationResult AuthenticateUser(string userName, string password, out User user)
        {
            // Starts as UserNotFound so that a result is always defined, even though the loop
            // always runs at least once.
            AuthenticationResult ret = AuthenticationResult.UserNotFound;
            user = null;

            /*
             * if first try does not succeed
             * synchronize and try again */

            for (int i = 0; i < 2 && ret != AuthenticationResult.Authenticated; i++)
            {
                ret = AppDataAccess.UserManagement.AuthenticateUser(userName, password, out user);

                if (ret != AuthenticationResult.Authenticated)
                {
                    PELVOVANContainer.CurrentLog.Debug(string.Format(p.ku(1367603041), userName, i + 1));
                    if (i == 0)
                    {
                        PELVOVANContainer.CurrentLog.Debug(p.ku(1367602991));
                        // A second failure does not trigger another sync; its result is returned
                        // as it is.
                        SynchronizeLocalDBCache();
                    }

                }
                else
                {
                    PELVOVANContainer.CurrentLog.Debug(string.Format(p.ku(1367603141), userName, i + 1));
                }
            }

            return ret;
        }


        /// <summary>
        /// Gets the acoustic model assignments.
        /// </summary>
        /// <param name="userName">name of the user</param>
        /// <returns>A acoustic profile collection</returns> <see cref="PELVOVAN.Internal.DataManagement.Collections.AcousticProfileCollection"/>
        public AcousticProfileCollection GetAcousticModelAssignments(String userName)
        {
            User user = ClientSite.UserAdapter.GetUser(userName);
            if (user == null)
            {
                throw new PELVOVANUserNotFoundException(userName, true);
            }
            else
            {
                return ClientSite.AcousticProfileAdapter.GetUserProfiles(user);
            }
        }

        /// <summary>
        /// Gets the acoustic model assignments.
        /// </summary>
        /// <param name="user">the user</param>
        /// <returns>A acoustic profile collection</returns> <see cref="PELVOVAN.Internal.DataManagement.Collections.AcousticProfileCollection"/>
        public AcousticProfileCollection GetAcousticModelAssignments(User user)
        {
            return ClientSite.AcousticProfileAdapter.GetUserProfiles(user);
        }
        #endregion
        
        #region reporting group & assigned users
        /// <summary>
        /// Gets the reporting groups.
        /// </summary>
        /// <returns>A reporting group collection</returns><see cref="PELVOVAN.Internal.DataManagement.Collections.ReportingGroupCollection"/>
        public ReportingGroupCollection GetReportingGroups()
        {
            return new ReportingGroupCollection(ClientSite.ReportingGroupAdapter.GetObjects());
        }

        /// <summary>
        /// Gets the reporting group.
        /// </summary>
        /// <param name="reportingGroupId">the reporting group id</param>
        /// <returns> A reporting group or null</returns><see cref="PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup"/>
        public ReportingGroup GetReportingGroup(long reportingGroupId)
        {
            return ClientSite.ReportingGroupAdapter.GetObject(reportingGroupId);
        }

        /// <summary>
        /// Gets the assigned users.
        /// </summary>
        /// <param name="reportingGroup">the reporting group</param>
        /// <returns>the assigned users <see cref="PELVOVAN.Internal.DataManagement.Collections.UserCollection"/></returns>
        public UserCollection GetAssignedUsers(ReportingGroup reportingGroup)
        {
            // A null group returns null, not an empty collection.
            if (reportingGroup == null)
            {
                return null;
            }
            else
            {
                UserCollection coll = new UserCollection();

                ReportingGroupAssignmentCollection rgac = ClientSite.ReportingGroupAssignmentAdapter.GetAssignments(reportingGroup);

                foreach (var assignment in rgac)
                {
                    User u = ClientSite.UserAdapter.GetObject(assignment.UserId);
                    // Assignments that point to a user missing from the local cache are skipped.
                    if (u != null)
                    {
                        coll.Add(u);
                    }
                }

                return coll;
            }
        }
        
        /// <summary>
        /// This is a convenience method.
        ///
        /// If you already have the user object and you want to get the assigned reporting groups
        /// and you don't have any other user details available you can use this method.
        /// </summary>
        /// <param name="user">the user object to get the reporting groups for</param>
        /// <param name="useAutomaticFallback">if use the automatic fallback or not</param>
        /// <returns>A reporting group collection including the directly and indirectly assigned
        /// reporting groups to the user</returns><see cref="PELVOVAN.Internal.DataManagement.Collections.ReportingGroupCollection"/>
        /// if the useAutomaticFallback is set to true then <see cref="PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup.IsInherited"/>
        ///</returns>
        public ReportingGroupCollection GetAssignedReportingGroupsByObject(User user, bool useAutomaticFallback)
        {
            if (user == null)
            {
                return null;
            }
            else
            {
                // The useAutomaticFallback flag is not passed on to the call below.
                return GetAssignedReportingGroups(user);
            }
        }

        /// <summary>
        /// Gets the assigned reporting groups.
        /// </summary>
        /// <param name="userName">the logon name of the user specified</param>
        /// <param name="useAutomaticFallback">if use the automatic fallback or not</param>
        /// <param name="user">the user to specify the assigned reporting groups</param>
        /// <returns>A reporting group collection including the directly and indirectly assigned
        /// reporting groups to the user</returns><see cref="PELVOVAN.Internal.DataManagement.Collections.ReportingGroupCollection"/>
        /// if the useAutomaticFallback is set to true then <see cref="PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup.IsInherited"/>
        ///</returns>
        public ReportingGroupCollection GetAssignedReportingGroups(String userName, bool useAutomaticFallback, out User user)
        {
            user = null;
            // A null name returns null with the user left null, instead of throwing. An unknown
            // name throws instead.
            if (userName == null)
            {
                return null;
            }
            else
            {
                user = ClientSite.UserAdapter.GetUser(userName);

                if (user == null)
                {
                    throw new PELVOVANUserNotFoundException(userName, useAutomaticFallback);
                }

                return GetAssignedReportingGroups(user);
            }
        }

        /// <summary>
        /// Gets the assigned reporting groups.
        /// </summary>
        /// <param name="userId">the long value of the user to specify the assigned reporting groups</param>
        /// <param name="useAutomaticFallback">if use the automatic fallback or not</param>
        /// <param name="user">the user to specify the assigned reporting groups</param>
        /// <returns>A reporting group collection including the directly and indirectly assigned
        /// reporting groups to the user</returns><see cref="PELVOVAN.Internal.DataManagement.Collections.ReportingGroupCollection"/>
        /// if the useAutomaticFallback is set to true then <seealso cref="PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup.IsInherited"/>
        ///</returns>
        public ReportingGroupCollection GetAssignedReportingGroups(long userId, bool useAutomaticFallback, out User user)
        {
            user = null;
            // A user id of 0 is treated as "no user" and returns null without a lookup.
            if (userId == 0)
            {
                return null;
            }
            else
            {
                user = ClientSite.UserAdapter.GetObject(userId);

                if (user == null)
                {
                    throw new PELVOVANUserNotFoundException(userId, useAutomaticFallback);
                }

                return GetAssignedReportingGroups(user);
            }
        }

        /// <summary>
        /// Gets the assigned reporting groups.
        /// </summary>
        /// <param name="user">the user to specify the assigned reporting groups</param>
        /// <returns>A reporting group collection including the directly and indirectly assigned
        /// reporting groups to the user see>see cref="PELVOVAN.Internal.DataManagement.Collections.ReportingGroupCollection"/></returns>
        public ReportingGroupCollection GetAssignedReportingGroups(User user)
        {
            ReportingGroupCollection assignedReportingGroups = AssignReportingGroups(user);

            // An empty result also causes a full sync and one more try, so this overload may block
            // while the local cache synchronizes. An empty collection can still be returned after
            // that.
            if (assignedReportingGroups == null || assignedReportingGroups.Count == 0)
            {
                // synchronize anyway and then try once again
                SynchronizeLocalDBCache();

                assignedReportingGroups = AssignReportingGroups(user);
            }

            return assignedReportingGroups;
        }

        /// <summary>
        /// Gets the topic name.
        /// </summary>
        /// <param name="topicPackageId">the topic package id</param>
        /// <returns>the topic name or null</returns><see cref="PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage"/>
        public String GetTopicName(Guid topicPackageId)
        {
            try
            {
                // Only the package-not-found exception is turned into null; any other failure
                // propagates.
                return ClientSite.TopicPackageAdapter.GetTopicByProductId(topicPackageId).PackageInfo.Name;
            }
            catch (PELVOVANTopicPackageNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the topic language.
        /// </summary>
        /// <param name="topicPackageId">the topic package id</param>
        /// <returns>the topic languange or NotSpecified</returns><see cref="PELVOVAN.Internal.DataManagement.SharedClasses.TopicPackage"/><<see cref="PELVOVAN.Internal.Common.SRLanguage"/>/>
        public SRLanguage GetTopicLanguage(Guid topicPackageId)
        {
            try
            {
                return ClientSite.TopicPackageAdapter.GetTopicByProductId(topicPackageId).PackageInfo.Language;
            }
            catch (PELVOVANTopicPackageNotFoundException)
            {
                // An unknown topic package gives NotSpecified instead of throwing.
                return SRLanguage.NotSpecified;
            }
        }

        #endregion
        
        #region active sessions & setting up

        /// <summary>
        /// This is a shortcut method as it is combining different calls into one.
        /// Creates and builds up an active session:
        /// Checks the user configuration and throws an exception in case of errors.
        /// After these checks it has a valid user, valid acoustic profile and a valid reporting group.
        /// Then the SAPI speech engine is built up. If the building up fails an acoustic
        /// profile is reassigned. If this fails, a PELVOVANSpeechResourceException is thrown with
        /// an detailed errormessage.
        /// </summary>
        /// <param name="userLogonName">The user logon name.</param>
        /// <param name="inputDeviceType">
        /// The type of the used microphone/inputdevice. This information belongs
        /// to the acoustic profile and will be checked whether they match. If they 
        /// do not match it will use another one (with the correct settings).
        /// </param>
        /// <param name="reportingGroupName">
        /// The reporting group. If null then uses the first specified
        /// active reporting group of the user. If not null it uses the reporting
        /// group with the specified reportingGroupName. The language of this 
        /// reporting group will be used for the acoustic profile search in case 
         /// the current acousticprofile is NOT okay (microphone type settings).
        /// A new acoustic profile will then be searched, which uses the same speechrecgonitionpackage,
        /// and this topic is also assigned to this user.
        /// </param>
        /// <param name="profileType">The type of profile/sapi engine, like tablet-profile or TE/nonTE profile</param>
        /// <returns>
        /// Returns a new session info including all details of this new ActiveSession.
        /// </returns>
        public ActiveSessionInfo SetUpActiveSessionData(String userLogonName, InputDeviceType inputDeviceType,
            String reportingGroupName, ProfileType profileType)
        {
            // Timing lines are collected here and only written to the log, in the finally block,
            // when the call ran more than 60000 ms past the point where the first connection was
            // opened.
            StringBuilder sb = new StringBuilder();
            Stopwatch sw = Stopwatch.StartNew();
            long bla = 0;

            PELVOVANDataSite.IDatabaseConnection con = null;
            try
            {
                // just log the process timing
                string HM_searchForUser = p.ku(1367603099);
                sb.AppendLine(string.Format(p.ku(1367603111), HM_searchForUser, sw.ElapsedMilliseconds));
                con = ClientSite.CreateConnection(HM_searchForUser);
                bla = sw.ElapsedMilliseconds;
                sb.AppendLine(string.Format(p.ku(1367602792), bla));
                /*-----------------------*/

                // get referenced user by logon name
                bool haveSyncedDB = false;
                User user = ClientSite.UserAdapter.GetUser(userLogonName);
                // just log the process timing
                sb.AppendLine(string.Format(p.ku(1367602739), userLogonName, sw.ElapsedMilliseconds));
                /*-----------------------*/
                #region if no user found sync database and try again
                if (user == null)
                {
                    // An unknown user causes one sync, then one more lookup. If the user is still
                    // missing, a user-not-found exception is thrown.
                    ReinitializeConnection(ref con, p.ku(1367602929));
                    // just log the process timing
                    sb.AppendLine(string.Format(p.ku(1367602819), sw.ElapsedMilliseconds));/*-----------------------*/

                    haveSyncedDB = true;
                    // just log the process timing
                    user = ClientSite.UserAdapter.GetUser(userLogonName);
                    sb.AppendLine(string.Format(p.ku(1367602739), userLogonName, sw.ElapsedMilliseconds));
                    /*-----------------------*/

                    if (user == null)
                    {
                        throw new PELVOVANUserNotFoundException(String.Format(p.ku(1367591295), userLogonName));
                    }
                }

                #endregion
                #region assigned ReportingGroups
                // if no assigned reporting groups sync database and get assigned reporting groups again
                ReportingGroupCollection assignedReportingGroups = AssignReportingGroups(user);
                // just log the process timing
                sb.AppendLine(string.Format(p.ku(1367591188), user, sw.ElapsedMilliseconds));
                /*-----------------------*/
                // if no topics are assigned to this user sync DB and try again
                if (assignedReportingGroups == null || assignedReportingGroups.Count == 0)
                {
                    // sync if not already synced
                    if (!haveSyncedDB)
                    {
                        ReinitializeConnection(ref con, p.ku(1367591422));
                        // just log the process timing
                        sb.AppendLine(string.Format(p.ku(1367591002), sw.ElapsedMilliseconds));/*-----------------------*/

                        haveSyncedDB = true;

                        // try to get reporting groups again
                        assignedReportingGroups = AssignReportingGroups(user);
                        // just log the process timing
                        sb.AppendLine(string.Format(p.ku(1367590913), user, sw.ElapsedMilliseconds));
                        /*-----------------------*/
                    }
                }

                // Reached both when a retry already found nothing and when a sync done earlier for
                // the user lookup left no groups.
                if (assignedReportingGroups == null || assignedReportingGroups.Count == 0)
                {
                    string msg = string.Format(p.ku(1367591147), userLogonName);
                    throw new PELVOVANSpeechResourceException(msg,
                        PELVOVANSpeechResourceException.SpeechResourceExceptionReasons.NotAssigned,
                        false);
                }

                #endregion
                #region find right reporting group
                // find the right reporting group
                ReportingGroup rg = null;

                /// ------------------------------
                /// reporting group is null, get first one
                /// 
                if (string.IsNullOrEmpty(reportingGroupName))
                {
                    // Without a name, the first group of the sorted assignment list is used.
                    rg = ((List<ReportingGroup>)assignedReportingGroups)[0];
                }
                /// ------------------------------
                /// reporting group is not null try to find it
                else
                {
                    rg = assignedReportingGroups.Find(delegate (ReportingGroup reportGrp)
                    {
                        return reportGrp.Name == reportingGroupName;
                    });

                    // A missing named group triggers a sync only if no sync has happened yet in
                    // this call.
                    if (rg == null && !haveSyncedDB)
                    {
                        ReinitializeConnection(ref con, p.ku(1367591041));
                        // just log the process timing
                        sb.AppendLine(string.Format(p.ku(1367591796), sw.ElapsedMilliseconds));/*-----------------------*/
                        haveSyncedDB = true;

                        // get the assigned reporting groups again
                        assignedReportingGroups = AssignReportingGroups(user);

                        // if none assigned throw exception
                        if (assignedReportingGroups == null || assignedReportingGroups.Count == 0)
                        {
                            string msg = string.Format(p.ku(1367591722), userLogonName, reportingGroupName);
                            throw new PELVOVANSpeechResourceException(msg,
                                PELVOVANSpeechResourceException.SpeechResourceExceptionReasons.NotAssigned,
                                false);
                        }

                        // and try to find it again
                        rg = assignedReportingGroups.Find(delegate (ReportingGroup reportGrp)
                        {
                            return reportGrp.Name == reportingGroupName;
                        });
                    }
                }

                // if still nothing found throw exception
                if (rg == null)
                {
                    string msg = string.Format(p.ku(1367591826), userLogonName, reportingGroupName);
                    throw new PELVOVANSpeechResourceException(msg,
                        PELVOVANSpeechResourceException.SpeechResourceExceptionReasons.NotAssigned,
                        false);
                }

                #endregion
                #region get assigned models
                // get the assigned models
                AcousticProfileCollection assignedAcousticModelIds = null;
                assignedAcousticModelIds = GetAcousticModelAssignments(user);
                // just log the process timing
                sb.AppendLine(string.Format(p.ku(1367591493), user, sw.ElapsedMilliseconds));
                /*-----------------------*/
                // sync database if no models
                if (assignedAcousticModelIds == null || assignedAcousticModelIds.Count == 0)
                {
                    // When a sync has already happened, an empty profile collection is passed
                    // straight on to the Contains check below.
                    if (!haveSyncedDB)
                    {
                        ReinitializeConnection(ref con, p.ku(1367591483));
                        // just log the process timing
                        sb.AppendLine(string.Format(p.ku(1367591582), sw.ElapsedMilliseconds));/*-----------------------*/

                        haveSyncedDB = true;

                        assignedAcousticModelIds = GetAcousticModelAssignments(user);
                    }
                }

                // if still no assigned acoustic model throw exception
                if (!assignedAcousticModelIds.Contains(rg.Language, inputDeviceType))
                {
                    if (!haveSyncedDB)
                    {
                        /// get the assigned models and try to find it again
                        ReinitializeConnection(ref con, p.ku(1367592268));
                        // just log the process timing
                        sb.AppendLine(string.Format(p.ku(1367592239), sw.ElapsedMilliseconds));/*-----------------------*/

                        haveSyncedDB = true;

                        assignedAcousticModelIds = GetAcousticModelAssignments(user);
                        /// -------------------------
                    }

                    if (!assignedAcousticModelIds.Contains(rg.Language, inputDeviceType))
                    {
                        string msg = string.Format(p.ku(1367592348), userLogonName, rg.Language, inputDeviceType);
                        throw new PELVOVANSpeechResourceException(msg,
                            PELVOVANSpeechResourceException.SpeechResourceExceptionReasons.NotAssigned,
                            false);
                    }
                }
                #endregion
                #region dispose sql
                // free resources
                if(con != null)
                {
                    con.Dispose();
                    con = null;
                }
                #endregion

                // get sapi engine management
                bool useAP = true;
                ISpeechEngine myIspeechEngine = AppDataAccess.SapiManagement.BuildUpSAPIProfileAndEngine(user, inputDeviceType, rg, null, profileType, useAP);
                // log the process timing
                sb.AppendLine(string.Format(p.ku(1367592017), sw.ElapsedMilliseconds));
                /*-----------------------*/

                #region get packages id's
                // get used topic and sr package ids
                string HM_searchForPackageIds = p.ku(1367591948);
                // This connection stays open only while the topic and recognition package are
                // looked up, and the finally block disposes it even when a lookup throws.
                PELVOVANDataSite.IDatabaseConnection conside = ClientSite.CreateConnection(HM_searchForPackageIds);

                TopicPackage tp;
                SpeechRecognitionPackage srp;
                /// this is just for tracking the process,how long it takes
                try
                {
                    
                    tp = ClientSite.TopicPackageAdapter.GetTopicByProductId(rg.TopicPackageId);
                    sb.AppendLine(string.Format(p.ku(1367592140), rg.TopicPackageId, sw.ElapsedMilliseconds));
                    // The recognition package is found through the topic package of the chosen
                    // reporting group.
                    srp = ClientSite.SRPackageAdapter.GetPackageByProductGuid(tp.PackageInfo.SpeechRecognitionPackageId);
                }
                finally
                {
                    if (conside != null)
                    {
                        conside.Dispose();
                    }
                }
                /*-----------------------*/
                sb.AppendLine(string.Format(p.ku(1367592115), tp.PackageInfo.SpeechRecognitionPackageId, sw.ElapsedMilliseconds));
                /// ----------------------
                #endregion

                /// create new session info
                ActiveSessionInfo asi = new ActiveSessionInfo();
                asi.EngineAndProfileId = myIspeechEngine.Id;
                asi.ProfileId = myIspeechEngine.ProfileId;
                asi.EngineId = myIspeechEngine.EngineId;
                asi.ReportingGroup = rg;
                asi.Topic = tp.PackageInfo;
                asi.SRPackage = srp.PackageInfo;
                asi.UserName = user.LogonName;
                asi.AcousticAdaptationAmountSeconds = myIspeechEngine.AcousticAdaptationAmountSeconds;
                // just log the process timing
                sb.AppendLine(string.Format(p.ku(1367592756), sw.ElapsedMilliseconds));/*-----------------------*/
                return asi;
            }
            finally
            {
                // Disposes the connection if an exception left it open.
                if (con != null)
                {
                    con.Dispose();
                    con = null;
                }
                // just log the process timing
                sb.AppendLine(string.Format(p.ku(1367592953), sw.ElapsedMilliseconds));
                /*-----------------------*/
                if(sw.ElapsedMilliseconds > bla + 60000)
                {
                    PELVOVANContainer.CurrentLog.Info(string.Format(p.ku(1367592835), sb));
                }
                sw.Stop();
            }
        }

        /// <summary>
        /// Returns an <c>ISpeechEngine</c> object, which provides, among others, the functions Recognize
        /// and NotifyAcousticAdaptationAmount. Only one thread can call methods for the same ISpeechEngine
        /// object at the same time. This class is not threadsafe.
        /// </summary>
        /// <param name="speechEngineId">The speech-engine id.</param>
        /// <returns> An ISpeechEngine object with the specified parameters.</returns> /<see cref="PELVOVAN.Internal.Act.Api.ISpeechEngine"/>
        public ISpeechEngine GetSpeechEngine(Guid speechEngineId)
        {
            return AppDataAccess.SapiManagement.GetSpeechEngine(speechEngineId);
        }

        /// <summary>
        /// Synchronizes the local database cache with the central database instance.
        /// </summary>
        public void SynchronizeLocalDBCache()
        {
            PELVOVANContainer.CurrentLog.Info(p.ku(1367592552));
            AppDataAccess.SyncManager.Synchronize();
        }

        #endregion

        #region deferred recognition jobs
        /// <summary>
        /// Gets the deferred recognition jobs.
        /// </summary>
        /// <returns>a overview list of the DeferredRecognitionJobs collection order discendant <see cref="PELVOVAN.Internal.DataManagement.Collections.DeferredRecognitionCollection"/></returns>
        public DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository()
        {
            // Each central repository call connects first if it is not already connected.
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            return new DeferredRecognitionCollection(AppDataAccess.ServerSite.DeferredRecognitionAdapter.GetObjects());
        }

        /// <summary>
        /// Gets the deferred recognition jobs.
        /// </summary>
        /// <param name="jobStatus">the job status</param>
        /// <returns>a overview list of the DeferredRecognitionJobs collection order discendant <see cref="PELVOVAN.Internal.DataManagement.Collections.DeferredRecognitionCollection"/></returns>
        public DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository(JobStatus jobStatus)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            // Filters by status only; the three not-initialized ids and the -1 value are passed
            // for the other filter parameters.
            return new DeferredRecognitionCollection(
                AppDataAccess.ServerSite.DeferredRecognitionAdapter.GetObjects(jobStatus, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, UniqueObject<long>.NotInitializedId, -1));
        }

        /// <summary>
        /// Gets the deferred recognition jobs for specified backend node.
        /// </summary>
        /// <param name="backendNodeId">the backend node's id</param>
        /// <returns>a overview list of the DeferredRecognitionJobs collection order discendant <see cref="PELVOVAN.Internal.DataManagement.Collections.DeferredRecognitionCollection"/></returns>
        public DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository(System.Guid backendNodeId)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            return new DeferredRecognitionCollection(AppDataAccess.ServerSite.DeferredRecognitionAdapter.GetObjects(backendNodeId));
        }



        /// <summary>
        /// Gets the deferred recognition jobs.
        /// </summary>
        /// <param name="propertyName">a propertyname, that the parameter have, default: Extension</param>
        /// <param name="propertyValue">a value, which the the propertyName should contain, default=.rsc</param>
        /// <returns>a overview list of the DeferredRecognitionJobs collection order discendant <see cref="PELVOVAN.Internal.DataManagement.Collections.DeferredRecognitionCollection"/></returns>
        public DeferredRecognitionCollection GetDeferredRecognitionJobsFromCentralRepository(String propertyName, object propertyValue)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            return new DeferredRecognitionCollection(AppDataAccess.ServerSite.DeferredRecognitionAdapter.GetObjects(propertyName, propertyValue));
        }

        /// <summary>
        /// Gets the deferred recognition job.
        /// </summary>
        /// <param name="deferredRecognitionDocumentId">the deferred recognition job id</param>
        /// <returns>the recognition job object <see cref="PELVOVAN.Internal.DataManagement.SharedClasses.DeferredRecognitionJob"/></returns>
        public DeferredRecognitionJob GetDeferredRecognitionJobFromCentralRepository(System.Guid deferredRecognitionDocumentId)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            return AppDataAccess.ServerSite.DeferredRecognitionAdapter.GetJobForDocument(deferredRecognitionDocumentId);
        }

        /// <summary>
        /// Gets the user from the central repository.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <returns>the user object from the central database <see cref="PELVOVAN.Internal.DataManagement.SharedClasses.User"/></returns>
        public User GetUserFromCentralRepository(long userId)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            User user = AppDataAccess.ServerSite.UserAdapter.GetObject(userId);
            if (user == null)
            {
                // An id that is unknown on the central server throws instead of returning null.
                throw new PELVOVANUserNotFoundException(userId,true);
            }
            return user;
        }

        /// <summary>
        /// Gets the users from the central repository.
        /// </summary>
        /// <returns>the collection of all users in the central database see <see cref="PELVOVAN.Internal.DataManagement.Collections.UserCollection"/></returns>
        public UserCollection GetUsersFromCentralRepository()
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            return new UserCollection(AppDataAccess.ServerSite.UserAdapter.GetObjects());
        }

        /// <summary>
        /// Retrieves a deferred document from the central repository.
        /// </summary>
        /// <param name="drJob">the deferred recognition job parameter</param>
        /// <returns>a <c>byte</c> array containing the document</returns>
        public byte[] RetrieveDeferredRecognitionDocument(DeferredRecognitionJob drJob)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }

            // Claims the download by moving the job from Finished to Downloading under this node's
            // id. If the server refuses the transition, for example because the job is not
            // Finished or no longer exists, nothing is pulled and a document-not-found exception
            // is thrown.
            if (!AppDataAccess.ServerSite.DeferredRecognitionAdapter.UpdateStatus(drJob.SpeechDocumentId, DataManagementConfiguration.CurrentNodeId, JobStatus.Finished, JobStatus.Downloading, false, false))
            {
                throw new PELVOVANDocumentNotFoundException(drJob.SpeechDocumentId);
            }
            // The local job object is only changed after the server has accepted the transition,
            // so its Status keeps matching the server's record.
            drJob.Status = JobStatus.Downloading;
            string auditTrailIdentifier = string.Format(p.ku(1367592502), drJob.IntegrationDefinedString, drJob.Id);
            PELVOVANDataSite.IDatabaseConnection con = AppDataAccess.ServerSite.CreateConnection(auditTrailIdentifier);
            try
            {
                byte[] retVal = AppDataAccess.ServerSite.PullFile(drJob.DocumentPath);
                // After the pull succeeds, the job is moved from Downloading to Downloaded with
                // the final-status flag set. If this update is refused, the bytes already pulled
                // are discarded and the same not-found exception is thrown.
                if (!AppDataAccess.ServerSite.DeferredRecognitionAdapter.UpdateStatus(drJob.SpeechDocumentId, DataManagementConfiguration.CurrentNodeId, JobStatus.Downloading, JobStatus.Downloaded, true, false))
                {//throw an exception if the document is not found
                    throw new PELVOVANDocumentNotFoundException(drJob.SpeechDocumentId);
                }
                drJob.Status = JobStatus.Downloaded;

                return retVal;
            }
            finally
            {
                if (con != null) { con.Dispose(); }
            }
        }

        /// <summary>
        /// This function is for setting the status of job processing, so other nodes can take over
        /// a new status. If the job has been taken over, null will be sent! (if this is the case,
        /// the frontend must not continue the processing and stop immediately!)
        /// </summary>
        /// <param name="job">the job parameter</param>
        /// <param name="newstatus">the new jobstatus the job should be set to</param>
        /// <param name="isFinalStatus">if the status is set as the final status or not</param>
        public void UpdateDeferredRecognitionJobStatus(DeferredRecognitionJob job, JobStatus newstatus, bool isFinalStatus)
        {
            //check if connection is established
            if (!AppDataAccess.IsConnectedToServer)
            {AppDataAccess.ConnectToServer();}
            
            //check if the update was successful
            if (!AppDataAccess.ServerSite.DeferredRecognitionAdapter.UpdateStatus(job.SpeechDocumentId, DataManagementConfiguration.CurrentNodeId, job.Status, newstatus, isFinalStatus, false)) 
            {throw new PELVOVANDocumentNotFoundException(job.SpeechDocumentId);}
            
            //set the new status
            job.Status = newstatus;
        }

        /// <summary>
        /// Removes a deferred document from the shared repository.
        /// </summary>
        /// <param name="deferredRecognitionJob">the job parameter</param>
        public void RemoveDeferredRecognitionDocument(DeferredRecognitionJob deferredRecognitionJob)
        {
            if (!AppDataAccess.IsConnectedToServer)
            {
                AppDataAccess.ConnectToServer();
            }
            string auditTrailIdentifier = string.Format(p.ku(1367592645), deferredRecognitionJob.IntegrationDefinedString, deferredRecognitionJob.Id);
            PELVOVANDataSite.IDatabaseConnection con = AppDataAccess.ServerSite.CreateConnection(auditTrailIdentifier);
            try
            {
                // The job record is removed first. If that fails, the document file is left in
                // place and a recognition-not-finished exception is thrown.
                if (!AppDataAccess.ServerSite.DeferredRecognitionAdapter.RemoveDeferredRecognitionJob(deferredRecognitionJob))
                {//throw an exception if the job could not be removed
                    throw new PELVOVANRecognitionNotFinishedException(deferredRecognitionJob.SpeechDocumentId);
                }
                try
                {
                    // The file is deleted only after its job record is gone. A file that is
                    // already missing is logged as a warning and does not fail the removal.
                    AppDataAccess.ServerSite.RemoveFileCollection(new List<string> { deferredRecognitionJob.DocumentPath });
                }
                catch (FileNotFoundException fnfe)
                {//catch a possible exception if the document has already been deleted from the daemon
                    PELVOVANContainer.CurrentLog.Warn(string.Format(p.ku(1367592602), deferredRecognitionJob.DocumentPath), fnfe);
                }
            }
            finally
            {
                if (con != null) { con.Dispose(); }
            }
        }

        /// <summary>
        /// Gets the number of frontend remote connections.
        /// </summary>
        /// <returns>the int value of the current node connections</returns>
        public int GetNumberOfFrontendRemoteConnections()
        {
            //check if connection is established
            if (!AppDataAccess.IsConnectedToServer)
            {AppDataAccess.ConnectToServer();}
            
            //return the number of connections from the current backendnode
            return AppDataAccess.ServerSite.BackendNodeAdapter.GetCurrentNode().FrontendRemoteConnections;
        }

        #endregion

        #region text blocks

        /// <summary>
        /// Gets unavailable text blocks.
        /// </summary>
        /// <param name="textBlocks">A collection of text blocks to find those that are unavailable.</param>
        /// <returns> A collection of unavailable text blocks</returns>
        public TextBlockCollection GetUnavailableTextBlocks(IEnumerable<TextBlock> textBlocks)
        {
            return AppDataAccess.TextBlockManager.GetUnavailableTextBlocks(textBlocks);
        }

        /// <summary>
        /// Gets text blocks from a specified language and topic name.
        /// </summary>
        /// <param name="language">the common master systems language</param>
        /// <param name="topicName">the topic package named</param>
        /// <returns>a list of available text blocks</returns> <see cref="PELVOVAN.Internal.Common.SRLanguage"/><see cref="System.String"/><seealso cref="PELVOVAN.Internal.DataManagement.SharedClasses.TextBlockWithContent"/>
        public List<TextBlockWithContent> GetTextBlocks(SRLanguage language, String topicName)
        {
            // just if sync fails, fall back gracefully

            TextBlockCollection textBlockDescriptions = null;

            try
            {
                // Turns off the sync manager's timeout wait for the text block sync. It is reset
                // to false once the sync has finished, whether or not it throws.
                AppDataAccess.DisableSyncManagerTimeoutWait = true;
                AppDataAccess.SyncManager.SyncTextBlocks(language, topicName);
            }
            catch (Exception ex)
            {
                AppDataAccess.DisableSyncManagerTimeoutWait = false;
                // A failed text block sync is logged and swallowed, so the text blocks below are
                // still read from whatever the local cache already holds.
                PELVOVANContainer.CurrentLog.Error(string.Format(p.ku(1367592615), ex.ToString()));
            }
            finally
            {
                AppDataAccess.DisableSyncManagerTimeoutWait = false;
            }

            // but read after

            List<TextBlockWithContent> tbc = null;
            using (ClientSite.CreateConnection(p.ku(1367589186)))
            {
                // This read runs whether or not the sync succeeded.
                textBlockDescriptions = AppDataAccess.TextBlockManager.GetTextBlocks(language, topicName, false);
                tbc = AppDataAccess.TextBlockManager.GetTextBlockContents(textBlockDescriptions);
            }

            return tbc;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Assigns detailed {@link ReportingGroup ReportingGroups} to a user.
        /// </summary>
        /// <param name="user">the user</param>
        /// <returns> A reporting group collection including the directly and indirectly assigned
        /// reporting groups to the user see <see cref="PELVOVAN.Internal.DataManagement.Collections.ReportingGroupCollection"/></returns>
        private ReportingGroupCollection AssignReportingGroups(User user)
        {
            ReportingGroupCollection retVal = new ReportingGroupCollection();

            using (ClientSite.CreateConnection(p.ku(1367589233)))
            {
                if (user == null)
                {
                    // The null check runs after the connection has been opened; the using block
                    // disposes that connection as the exception leaves the block.
                    throw new ArgumentNullException(p.ku(1367589147));
                }

                // direct assigned reporting groups
                ReportingGroupAssignmentCollection rgac = ClientSite.ReportingGroupAssignmentAdapter.GetAssignments(user);

                // find the valid reporting groups of the assignments
                ReportingGroup baseReportingGroup;
                // All reporting groups are loaded once and searched in memory for each assignment,
                // rather than looking each one up separately.
                ReportingGroupCollection allResGrp = new ReportingGroupCollection(ClientSite.ReportingGroupAdapter.GetObjects());

                foreach (ReportingGroupAssignment child in rgac)
                {
                    baseReportingGroup = allResGrp.Find(delegate (ReportingGroup rg)
                    {
                        // Only groups marked IsValid are kept. An assignment whose group is
                        // missing or invalid is silently skipped, so the result can be empty even
                        // when the user has assignments.
                        return rg.Id == child.ReportingGroupId && rg.IsValid;
                    });

                    if (baseReportingGroup != null)
                    {
                        retVal.Add(baseReportingGroup);
                    }
                }
                // The result is sorted so that callers taking the first entry, such as
                // SetUpActiveSessionData when no group name is given, get a consistent choice.
                retVal.Sort();
            }

            return retVal;
        }

        /// <summary>
        /// Closes the connection, synchronizes the local database cache and opens a new connection.
        /// </summary>
        /// <param name="con">the connection to reinitialize</param>
        /// <param name="auditTrailId">the audit trail identifier of the new connection</param>
        private void ReinitializeConnection(ref PELVOVANDataSite.IDatabaseConnection con, string auditTrailId)
        {
            if (con != null)
            {
                con.Dispose();
                con = null;
            }
            // The connection is disposed before syncing and a new one is opened afterwards, so no
            // open local connection exists while the sync runs.
            SynchronizeLocalDBCache();
            con = ClientSite.CreateConnection(auditTrailId);
        }
        #endregion
    }
}
