using System;
using System.Collections.Generic;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using ManagementApiCheck = PELVOVAN.CentralRepository.ManagementApiCheck;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Workflow.Interfaces;
using PELVOVANInternalErrorException = PELVOVAN.Internal.Common.Exceptions.PELVOVANInternalErrorException;

namespace PELVOVAN.Workflow
{
    /// <summary>
    /// Implementation of the IDeferredRecognition interface for the deferred recognition of speech documents.
    /// 
    /// This will be constructed using the WorkflowFactory and initiates the database access.
    /// </summary>
    internal class DeferredRecognition : IDeferredRecognition
    {
        /// <summary>
        /// The local data cache access object
        /// </summary>
        private static AppDataAccessScope _appDataAccess;


        /// <summary>
        /// Constructor is internal because it is constructed by the WorkflowFactory
        /// </summary>
        internal DeferredRecognition()
        {
            // establish database connection
            _appDataAccess = AppDataAccess.Initialize();
        }

        #region IDeferredRecognition implementation
               

        /// <summary>
        /// Submits a <see cref="SpeechDocument"/> to the server for deferred recognition.
        /// </summary>
        /// <param name="document">Document to be recognized.</param>
        /// <param name="priority">Priority of the document.</param>
        /// <param name="recognitionConfiguration">Recognition configuration to be used.</param>
        /// <exception cref="PELVOVANInvalidUserNameException">If the author name of the document is empty.</exception>
        /// <exception cref="PELVOVANUserNotFoundException">If the PELVOVAN user that is the author of the document wasn't
        /// found in the database.</exception>
        /// <exception cref="PELVOVANReportingGroupNotFoundException">If the reporting group of the document wasn't
        /// found in the database.</exception>
        /// <exception cref="PELVOVANUserIsNotAssignedToReportingGroupException">If the specified PELVOVAN user is not assigned
        /// to the reporting group specified in the document.</exception>
        /// <exception cref="PELVOVANDocumentAlreadyInRecognitionException">If the document already has been submitted for
        /// recognition at the server.</exception>
        /// <exception cref="PELVOVANDocumentIsNotAppropriateException">If the recognition flag isn't set to false or no
        /// modifications have been applied to a previously finished job.</exception>
        /// <exception cref="PELVOVANAcousticProfileNotAssignedException">If the author of the document is not assigned to
        /// an acousic profile.</exception>
        /// <exception cref="PELVOVANNotSupportedAudioFormatException">If the audio format of the document is not supported
        /// by PELVOVAN or it's not supported by Enterprise PELVOVAN Server because of licensing.</exception>
        /// <exception cref="PELVOVANAccessDeniedException">If the client system is not authorized to connect to
        /// the PELVOVAN Server.</exception>
        public void Submit(SpeechDocument document, DeferredRecognitionPriorities priority, string recognitionConfiguration)
        {
            // Tracing happens before the thread-safety check, so a call is still logged even when
            // that check or any later step throws.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Submit(document={0}, priority={1}, recognitionConfiguration={2})",
                document, priority, recognitionConfiguration));

            // Check Thread-Safety
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(delegate()
            {
                long millis;

                // PELVOVAN Activation
                string licenseMessage;
                // A license message is only logged as a warning here. Whether a denied submit
                // throws is left to the activation call itself; this code does not stop on the
                // message.
                PELVOVANContainer.Activation.ActivationInternalIsAllowedDefRcgJobSubmit(out licenseMessage);
                if (!String.IsNullOrEmpty(licenseMessage))
                {
                    PELVOVANContainer.CurrentLog.Warn(licenseMessage);
                }

                // Load the internal SpeechDocumentCore for access
                SpeechDocumentCore core;
                // Core and header are assigned inside the try block. Any failure there is logged
                // and rethrown, so the checks below always see both values set.
                SpeechDocumentHeader header;
                try
                {
                    core = document.GetInternalSpeechDocument();
                    
                    // check if the document has got a supported audioformat
                    core.Audio.CheckPELVOVANSupportedFormat();
                    // The sound length is truncated to whole milliseconds. For example, 99.9 ms
                    // becomes 99 and is rejected by the 100 ms check below.
                    millis = (long)core.Audio.SoundLength.TotalMilliseconds;

                    header = core.Header;
                }
                catch (Exception e)
                {
                    PELVOVANContainer.CurrentLog.Error("Failed to get internal speech document", e);
                    throw;
                }
                // Audio shorter than 100 ms is treated as having no audio at all. The check runs
                // before the modification-history check, so an almost empty document reports this
                // reason first.
                if (millis < 100)
                {
                    throw new PELVOVANDocumentIsNotAppropriateException(header.DocumentID, 
                        "No audio for submitted UTTERANCE (<100ms).");
                }
                // The document is rejected when the recognition flag is false and no modifications
                // were made since a previous job finished.
                if (!header.ModificationHistory.IsAppropriateForDeferredRecognition())
                {
                    throw new PELVOVANDocumentIsNotAppropriateException(header.DocumentID,
                        "Submit for DefRcg but recognition flag false and no modifications.");
                }

                // This delegate may run twice. The first pass (triedSyncs 0) uses the cache as it
                // stands. If the first pass throws one of the user or reporting-group exceptions,
                // the cache is synchronized and the delegate runs again. Every step inside must
                // therefore be safe to repeat.
                Util.ReTryWithSync(delegate(int triedSyncs)
                {
                    // determine user- and reporting-group-guids from names
                    User user;
                    // The first pass reads the local cache without syncing. Only the retry asks
                    // the cache to sync while it resolves the user.
                    bool withSyncLocalCache = triedSyncs != 0;

                    ILocalDataCache localCache = AppDataAccess.LocalDataCache;
                    string authorName = header.ModificationHistory.Current.AuthorName;
                    string reportingGroupName = header.ModificationHistory.Current.ReportingGroupName;
                    // The user is returned through an out parameter alongside the groups. It is
                    // only read further down, after a matching reporting group has been found.
                    ReportingGroupCollection reportingGroups = localCache.GetAssignedReportingGroups(
                        authorName, withSyncLocalCache, out user);
                    if (reportingGroups != null && reportingGroups.Count > 0)
                    {
                        ReportingGroup reportingGroup = reportingGroups.Find(delegate(ReportingGroup rg)
                        {
                            // Reporting group names are matched with exact, case-sensitive string
                            // equality.
                            return rg.Name == reportingGroupName;
                        });
                        if (reportingGroup != null)
                        {
                            // The resolved group's Guid and language are written into the current
                            // modification entry of the header. The submit below sends that same
                            // header, so these values go to the server with the document.
                            header.ModificationHistory.Current.ReportingGroupId = reportingGroup.Guid;
                            header.ModificationHistory.Current.Language = reportingGroup.Language;
                        } 
                        else
                        {
                            // The author is not assigned to the named group, so the full group
                            // list decides which error to raise. If no group has this name
                            // anywhere, the group is reported as not found. If it exists, the
                            // author is reported as not assigned to it.
                            ReportingGroupCollection allReportingGroups = localCache.GetReportingGroups();
                            if (allReportingGroups.Count == 0 || allReportingGroups.Find(
                                delegate(ReportingGroup rg) { return rg.Name == reportingGroupName; }) == null)
                            {
                                throw new PELVOVANReportingGroupNotFoundException(reportingGroupName);
                            }
                            // The retry flag is passed into the exception, so the caller can tell
                            // whether the failure still happened after a cache sync.
                            throw new PELVOVANUserIsNotAssignedToReportingGroupException(authorName, reportingGroupName, 
                                withSyncLocalCache);
                        }
                    } 
                    else
                    {
                        // A null or empty list of assigned groups means the author belongs to no
                        // group, so no lookup in the full group list is made.
                        throw new PELVOVANUserIsNotAssignedToReportingGroupException(authorName, reportingGroupName, 
                            withSyncLocalCache);
                    }
                    // This line is reached only when a matching group was found; every other
                    // branch above throws.
                    header.ModificationHistory.Current.AuthorId = user.Guid;
                    header.ModificationHistory.Current.AuthorGender = user.Gender;

                    // Check connection to Application Server
                    if (!AppDataAccess.IsConnectedToServer)
                    {
                        AppDataAccess.ConnectToServer();
                    }

                    // The document's internal core is fetched again rather than reusing core. The
                    // header fields set above must be visible through this object for the server
                    // to receive them.
                    AppDataAccess.DeferredRecognitionManager.SubmitSpeechDocument(document.GetInternalSpeechDocument(), (int)priority,
                        recognitionConfiguration, withSyncLocalCache);
                });
            }, "Submit");
        }

        /// <summary>
        /// Deletes the specified workflow item from the deferred recognition manager.
        /// </summary>
        /// <param name="id">Guid of the item to be deleted.</param>
        /// <exception cref="PELVOVANAccessDeniedException">If the client system is not authorized to connect to the PELVOVAN Server.</exception>
        public void Delete(Guid id)
        {
            // Delete never checks whether the job exists or what state it is in. Any such error
            // comes from the sync manager call.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Delete(id={0})", id));

            // Check Thread-Safety
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(delegate()
            {
                // Check connection to Application Server
                if (!AppDataAccess.IsConnectedToServer)
                {
                    AppDataAccess.ConnectToServer();
                }

                AppDataAccess.SyncManager.DeleteRecognitionJob(id);
            }, "Delete");
        }

        /// <summary>
        /// Retrieves a completed job from the server and removes it from the server.
        /// </summary>
        /// <param name="jobId">JobId specifying the item to be retrieved.</param>
        /// <returns>A document with the results of the completed recognition for this item.</returns>
        /// <exception cref="PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANDocumentNotFoundException">If the specified
        /// job was not found.</exception>
        /// <exception cref="PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANRecognitionNotFinishedException">If the
        /// recognition of the specified job has not finished yet.</exception>
        /// <exception cref="PELVOVANAccessDeniedException">If the client system is not authorized to connect to the PELVOVAN Server.</exception>
        public SpeechDocument Retrieve(Guid jobId)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Retrieve(id={0})", jobId));
            try
            {
                // The one-argument overload passes a null predicate, so the job is always removed
                // from the server after a successful fetch.
                return Retrieve(jobId, null);
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Failed to retrieve deferred recognition result", e);
                throw;
            }
        }

        /// <summary>
        /// Retrieves a completed job from the server. If no predicate is given, the job will be removed from the
        /// server. If a predicate is given, the job will be removed from the server if the predicate returns true.
        /// 
        /// Note that if the predicate returns false or throws an exception, the job remains in the server with its
        /// status set to finished.
        /// </summary>
        /// <param name="jobId">JobId specifying the item to be retrieved.</param>
        /// <param name="completionPredicate">Predicate to call to find out if the job should be deleted or not.
        /// If this is null, the job will be removed from the server.</param>
        /// <returns>A document with the results of the completed recognition for this item.</returns>
        /// <exception cref="PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANDocumentNotFoundException">If the specified
        /// job was not found.</exception>
        /// <exception cref="PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANRecognitionNotFinishedException">If the
        /// recognition of the specified job has not finished yet.</exception>
        /// <exception cref="PELVOVANAccessDeniedException">If the client system is not authorized to connect to the PELVOVAN Server.</exception>
        public SpeechDocument Retrieve(Guid jobId, Predicate<SpeechDocument> completionPredicate)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("Retrieve(id={0})", jobId));

            SpeechDocument document = null;

            // Check Thread-Safety
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(delegate()
            {
                // Check connection to Application Server
                if (!AppDataAccess.IsConnectedToServer)
                {
                    AppDataAccess.ConnectToServer();
                }

                // A job that no longer exists surfaces as PELVOVANDocumentNotFoundException, not as a
                // null document.
                DeferredRecognitionJob job = AppDataAccess.LocalDataCache.GetDeferredRecognitionJobFromCentralRepository(jobId);

                if (job == null)
                {
                    throw new PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANDocumentNotFoundException(jobId);
                }

                // Only jobs in FinishedRecognition can be fetched. Any other state is logged at
                // debug level with the node and the last status change in UTC, and then throws.
                if (job.Status != JobStatus.FinishedRecognition)
                {
                    PELVOVANContainer.CurrentLog.Debug(String.Format(
                        "DefRcg.Retrieve(): job status: {0}, nodeId: {1}, status change: {2}",
                        job.Status, job.NodeId, job.LastStatusChange.ToUniversalTime()));
                    throw new PELVOVAN.Internal.DataManagement.Exceptions.PELVOVANRecognitionNotFinishedException(job.SpeechDocumentId);
                }

                byte[] buffer = AppDataAccess.LocalDataCache.RetrieveDeferredRecognitionDocument(job);

                // The document is built before the job is removed. If the buffer cannot be parsed,
                // the exception leaves the job on the server.
                document = new SpeechDocument(buffer);

                if (completionPredicate == null)
                {
                    AppDataAccess.LocalDataCache.RemoveDeferredRecognitionDocument(job);
                }
                else
                {
                    try
                    {
                        // The predicate decides removal. If it returns false or throws, the job is
                        // explicitly set back to FinishedRecognition so that a later Retrieve can
                        // fetch it again.
                        if (completionPredicate(document))
                        {
                            AppDataAccess.LocalDataCache.RemoveDeferredRecognitionDocument(job);
                        }
                        else
                        {
                            // completionPredicate returned false, set job back to finished state
                            AppDataAccess.LocalDataCache.UpdateDeferredRecognitionJobStatus(job,
                                JobStatus.FinishedRecognition, true);
                            PELVOVANContainer.CurrentLog.Warn("either the document could not be stored in the database " +
                                "or an unexpected thing happened.");
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from the predicate is logged and swallowed, so the caller
                        // still gets the document back.
                        PELVOVANContainer.CurrentLog.Warn("got exception from completionPredicate", e);
                        // completionPredicate threw an exception, set job to finished state
                        try
                        {
                            AppDataAccess.LocalDataCache.UpdateDeferredRecognitionJobStatus(job,
                                JobStatus.FinishedRecognition, true);
                        }
                        catch (Exception e2)
                        {
                            // A failure to restore the status is only logged. It must not hide the
                            // document that was already fetched.
                            PELVOVANContainer.CurrentLog.Error("Failed to update deferred recognition job status", e2);
                        }
                    }
                }
            }, "Retrieve");

            // This is set only inside the delegate. It stays null if the thread-safety wrapper
            // returns without running the body.
            return document;
        }

        /// <summary>
        /// Retrieves information about an item from the server.
        /// </summary>
        /// <param name="itemId">ID specifying the item for which information is to be retrieved.</param>
        /// <returns>A <see cref="WorkflowInfo"/> object containing information about the item.</returns>
        /// <exception cref="PELVOVANWorkflowItemNotFoundException">If the specified item was not found in the database.</exception>
        /// <exception cref="PELVOVANInvalidDocumentGuidException">If the id of the document within the job is empty.</exception>
        /// <exception cref="PELVOVANAccessDeniedException">If the client system is not authorized to connect to the PELVOVAN Server.</exception>
        public WorkflowInfo GetWorkflowInfo(Guid itemId)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format("GetWorkflowInfo(itemId={0})", itemId));

            WorkflowInfo workflowInfo = null;

            // Check Thread-Safety
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(delegate()
            {
                // Unlike Retrieve, this method makes no connection check before querying the
                // central repository.
                DeferredRecognitionCollection resultFromApplicationServer;
                try
                {
                    resultFromApplicationServer =
                    AppDataAccess.LocalDataCache.GetDeferredRecognitionJobsFromCentralRepository(itemId);
                }
                catch (Exception e)
                {
                    // Any repository failure is wrapped as an internal error, so callers never see
                    // the raw exception type.
                    throw new PELVOVANInternalErrorException("Retrieval of deferred recognition job failed", e, true);
                }

                if (resultFromApplicationServer.Count == 0)
                {
                    throw new PELVOVANWorkflowItemNotFoundException(itemId);
                }

                // An item id must match exactly one job. More than one match is reported as an
                // internal error, not as a result.
                if (resultFromApplicationServer.Count > 1)
                {
                    throw new PELVOVANInternalErrorException(string.Format(
                        "Query returned more than one result ({0})", resultFromApplicationServer.Count));
                }

                // The predicate accepts every job; it just takes the single entry confirmed by the
                // count checks above.
                DeferredRecognitionJob job = resultFromApplicationServer.Find(delegate(DeferredRecognitionJob not_used)
                                                                                 {
                                                                                     return true;
                                                                                 });

                User user = AppDataAccess.LocalDataCache.GetUserFromCentralRepository(job.UserId);
                // A job whose status the client may not see is reported as an internal error, not
                // as not found.
                workflowInfo = new WorkflowInfo(user.LogonName, job);
                if (!workflowInfo.VisibleToClient)
                {
                    throw new PELVOVANInternalErrorException(string.Format(
                        "Can't find current job status (={0}) in hash map for status id={1}", job.Status, itemId));
                }

            }, "GetWorkflowInfo");

            return workflowInfo;
        }

        /// <summary>
        /// Queries a list of items using a certain query string and query parameters from the server.
        /// </summary>
        /// <param name="query">
        /// Query string defined in <see cref="IDeferredRecognition"/>.
        /// Valid query strings are DocumentId, Username, ReportingGroup, PriorityLevel, JobStatus and NodeId.
        /// If either no query or an empty string based query is used, all items are returned.
        /// Throws an <see cref="ArgumentException"/> if the query string is invalid.
        /// </param>
        /// <param name="queryParameter">
        /// Query parameter for the query string defined in <see cref="IDeferredRecognition"/>.<br />
        /// For query string Equal, the values are the following:
        /// DocumentId -> <see cref="Guid"/>; documentId,
        /// Username -> string; userLogonName,
        /// ReportingGroup -> string; rgName,
        /// PriorityLevel -> <see cref="DeferredRecognitionPriorities"/>; deferredRecognitionPriorities,
        /// JobStatus -> <see cref="DeferredRecognitionStages"/>; deferredRecognitionStages,
        /// Use default ToString method of type object e.g. for integers.<br />
        /// If either no query or an empty string based query is used, parameter is not used.<br />
        /// Throws an <see cref="ArgumentException"/> if the query string is invalid, the parameter has the wrong
        /// type or no user with the specified name exists.
        /// </param>
        /// <returns>A list of <see cref="WorkflowInfo"/> objects containing information about the items.</returns>
        /// <exception cref="ArgumentException">If the specified querry string or parameter isn't valid.</exception>
        /// <exception cref="PELVOVANAccessDeniedException">If the client system is not authorized to connect to
        /// the PELVOVAN Server.</exception>
        public List<WorkflowInfo> QueryItems(string query, object queryParameter)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(
                "QueryItems(query={0}, queryParameter={1})", query, queryParameter));

            List<WorkflowInfo> workflowInfoList = new List<WorkflowInfo>();

            // Check Thread-Safety
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(delegate()
            {
                const String equalFilterDocumentId = "DocumentId";
                const String equalFilterUsername = "Username";
                const String equalFilterReportingGroup = "ReportingGroup";
                const String equalFilterPriorityLevel = "PriorityLevel";
                const String equalFilterJobStatus = "JobStatus";
                const String equalFilterNodeId = "NodeId";
                const String equalFilterNothing = "";

                // All users are loaded once, up front. They serve both the Username filter and the
                // mapping from job user ids to logon names in the loop below.
                UserCollection users =
                    AppDataAccess.LocalDataCache.GetUsersFromCentralRepository();

                // Public query names are translated to repository column names. Some parameters
                // are also converted: a logon name becomes a user id, and a stage becomes an
                // internal JobStatus.
                switch (query)
                {
                    case null:
                    case equalFilterNothing:
                        // A null or empty query becomes null, which makes the fetch below return
                        // all jobs and ignore queryParameter.
                        query = null;
                        break;
                    case equalFilterDocumentId:
                        query = "SpeechDocumentId";
                        if (!(queryParameter is Guid))
                        {
                            PELVOVANContainer.CurrentLog.Error(
                                "Query parameter has not the right type for document id comparison");
                            throw new ArgumentException(
                                "WorkflowManagementApi.QueryItems(): queryParameter not Guid.");
                        }
                        break;
                    case equalFilterUsername:
                        query = "UserLogonName";
                        User queriedUser = users.Find(delegate(User u)
                        {
                            // A parameter that is not a string becomes null through the as cast,
                            // so no user matches and an ArgumentException is thrown.
                            return u.LogonName.Equals(queryParameter as string);
                        });
                        if (queriedUser == null)
                        {
                            PELVOVANContainer.CurrentLog.Error(
                                "Query parameter does not name an existing user");
                            throw new ArgumentException(
                                "WorkflowManagementApi.QueryItems(): no user with this logon name.", "queryParameter");
                        }
                        queryParameter = queriedUser.Id;
                        break;
                    // ReportingGroup, PriorityLevel and NodeId pass the parameter through
                    // unchecked. A wrong type only fails in the repository query, where it is
                    // wrapped as an internal error.
                    case equalFilterReportingGroup:
                        query = "ReportingGroupName";
                        break;
                    case equalFilterPriorityLevel:
                        query = "PriorityLevel";
                        break;
                    case equalFilterJobStatus:
                        {
                            query = "JobStatus";
                            if (!(queryParameter is DeferredRecognitionStages))
                            {
                                PELVOVANContainer.CurrentLog.Error(
                                    "Query parameter has not the right type for JobStatus comparison");
                                throw new ArgumentException(
                                    "WorkflowManagementApi.QueryItems(): queryParameter not DeferredRecognitionStages.",
                                    "queryParameter");
                            }

                            DeferredRecognitionStages deferredRecognitionStages =
                                (DeferredRecognitionStages)queryParameter;
                            // Only these five public stages map to internal statuses. Any other
                            // enum value, such as a cast integer, is rejected.
                            switch (deferredRecognitionStages)
                            {
                                case DeferredRecognitionStages.AwaitingRecognition:
                                    queryParameter = JobStatus.AwaitingRecognition;
                                    break;

                                case DeferredRecognitionStages.Finished:
                                    queryParameter = JobStatus.FinishedRecognition;
                                    break;

                                case DeferredRecognitionStages.InRecognition:
                                    queryParameter = JobStatus.InRecognition;
                                    break;

                                case DeferredRecognitionStages.Failed:
                                    queryParameter = JobStatus.Failed;
                                    break;

                                case DeferredRecognitionStages.Canceled:
                                    queryParameter = JobStatus.Canceled;
                                    break;

                                default:
                                    PELVOVANContainer.CurrentLog.Error(
                                        "deferred recognition stage used in query is not compliant to documentation:" +
                                        deferredRecognitionStages);
                                    throw new ArgumentException(String.Format(
                                        "WorkflowManagementApi.QueryItems(): deferred recognition stage used " +
                                        "not compliant to documentation:{0}", deferredRecognitionStages),
                                        "queryParameter");
                            }
                        }
                        break;
                    case equalFilterNodeId:
                        query = "NodeId";
                        break;

                    default:
                        {
                            PELVOVANContainer.CurrentLog.Error("Unknown query string: " + query);
                            throw new ArgumentException(
                                string.Format("WorkflowManagementApi.QueryItems(): Unknown query({0}).", query), "query");
                        }
                }

                DeferredRecognitionCollection deferredRecognitionJobs;
                try
                {
                    deferredRecognitionJobs =
                        string.IsNullOrEmpty(query)
                        ? AppDataAccess.LocalDataCache.GetDeferredRecognitionJobsFromCentralRepository()
                        : AppDataAccess.LocalDataCache.GetDeferredRecognitionJobsFromCentralRepository(query,
                                                                                                        queryParameter);
                }
                catch (Exception e)
                {
                    throw new PELVOVANInternalErrorException("Retrieval of deferred recognition job failed", e, true);
                }

                foreach (DeferredRecognitionJob job in deferredRecognitionJobs)
                {
                    string logonName = null;
                    try
                    {
                        // A job whose user is missing from the cache still gets listed, with a
                        // null logon name.
                        User user = users[job.UserId];
                        logonName = user == null
                                        ? null
                                        : user.LogonName;
                    }
                    catch (KeyNotFoundException)
                    {
                        logonName = null;
                    }

                    // A job that fails to convert into WorkflowInfo is silently left out, so one
                    // bad row cannot stop the listing.
                    try
                    {
                        WorkflowInfo info = new WorkflowInfo(logonName, job);

                        if (info.VisibleToClient)
                        {
                            workflowInfoList.Add(info);
                        }
                        else
                        {
                            PELVOVANContainer.CurrentLog.Debug(String.Format(
                                "WorkflowInfo: not visible outside: {0}, Id={1}, docId={2}, status={3}",
                                info.VisibleToClient, job.Id, job.SpeechDocumentId, job.Status));
                        }
                    }
                    catch
                    {
                    }
                }

            }, "QueryItems");

            return workflowInfoList;
        }
        #endregion

        /// <summary>
        /// Closes all opened connections to the database.
        /// </summary>
        internal void Close()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Close()");

            // The field is static, so closing any instance disposes the data access shared by
            // every instance. Setting it to null makes a second Close do nothing.
            if (_appDataAccess != null)
            {
                _appDataAccess.Dispose();
                _appDataAccess = null;
            }
        }

    }
}
