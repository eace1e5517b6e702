namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.Exceptions;
    using System.Collections.Generic;

    /// <summary>
    /// Serves as the base class for <see cref="DataTableAdapterWithInt{TWrapper}"/> wrapper
    /// for document processing job tables.
    /// </summary>
    /// <typeparam name="TJob">The wrapper type</typeparam>
    internal abstract class DocumentProcessingJobAdapter<TJob> : DataTableAdapterWithInt<TJob> 
        where TJob : DocumentProcessingJob
    {
        /// <summary>
        /// Columns used to order search results; set once in the constructor and passed to AddAll
        /// by the general searches.
        /// </summary>
        string[] _dateColumnsUsedForSearch;

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentProcessingJobAdapter{TJob}"/> class.
        /// </summary>
        /// <param name="dataSite">The <see cref="PELVOVANDataSite"/> using the adapter.</param>
        /// <param name="dateColumnsUsedForSearch">The date columns used for search.</param>
        public DocumentProcessingJobAdapter(PELVOVANDataSite dataSite, string[] dateColumnsUsedForSearch)
            : base(dataSite, true)
        {
            // The base is created with an auto-increment key, so inserts without an assigned id
            // take the key the database generates.
            _dateColumnsUsedForSearch = dateColumnsUsedForSearch;
        }

        #endregion Ctor

        #region Public methods

        /// <summary>
        /// Gets the total count of object of type <typeparamref name="TJob"/> that match the parameters.
        /// </summary>
        /// <param name="reportingGroupId">The reporting group id.</param>
        /// <param name="status">The status jobs they must be in.</param>
        /// <returns>The total count of object of type <typeparamref name="TJob"/> 
        /// that match the parameters.</returns>
        public virtual int GetObjectCount(long reportingGroupId, JobStatus status)
        {
            string dbTransactionDesc = String.Format("Get count of objects of type '{0}'", this.DataTableName);

            // The transaction is read-only work; Succeed is called only after the reader has been
            // closed.
            using (PELVOVANDataSite.IDatabaseTransaction dbTran = DataSite.CreateTransaction(
                dbTransactionDesc, false))
            {
                object rawResult = null;
                // Values are formatted directly into the SQL; status is cast to its int value, and
                // isVoid uses the data site's database form of false.
                string whereClause = String.Format("isVoid = {0} AND status = {1}", DataSite.ManagedToDatabase(false), (int)status);

                // A reporting group id of NotInitializedId or lower means the count is not limited
                // to one reporting group.
                if (reportingGroupId > UniqueObject<long>.NotInitializedId)
                {
                    whereClause += String.Format(" AND reportingGroupId = {0}", reportingGroupId);
                }

                using (IDbCommand searchCommand = DataSite.CreateCommand(String.Format("SELECT COUNT(*) FROM {0} WHERE " + whereClause, 
                    this.DataTableName)))
                {
                    using (IDataReader dataReader = DatabaseHelper.ExecuteReader(searchCommand, CommandBehavior.Default))
                    {
                        if (dataReader.Read() == true)
                        {
                            rawResult = dataReader.GetValue(0);
                        }
                    }
                }
                dbTran.Succeed();

                // When no row can be read the count is 0.
                return (rawResult == null ? 0 : DataSite.DatabaseToInt(rawResult));
            }
        }

        /// <summary>
        /// Gets the objects that match the given parameters.
        /// </summary>
        /// <param name="status">The status jobs they must be in.
        /// Use <see cref="JobStatus.Any"/> for any status</param>
        /// <param name="reportingGroupId">The reporting group they must belong to.
        /// Use <see cref="UniqueObject{TKey}.NotInitializedId"/> for 
        /// no specific reporting group</param>
        /// <param name="userId">The user id they must belong to.
        /// Use <see cref="UniqueObject{TKey}.NotInitializedId"/> for 
        /// no specific user</param>
        /// <param name="acousticProfileId">The acoustic profile id they must belong to.
        /// Use <see cref="UniqueObject{TKey}.NotInitializedId"/> for 
        /// no specific acoustic profile</param>
        /// <param name="numberToReturn">only return a limited token number of objects, use -1 to return all of them.</param>
        /// <returns>The sequence of jobs that match all given criteria.</returns>
        public virtual UniqueObjectCollection<TJob, long> GetObjects(JobStatus status, long reportingGroupId, 
            long userId, long acousticProfileId, int numberToReturn)
        {
            UniqueObjectCollection<TJob, long> retColl = new UniqueObjectCollection<TJob, long>();
            List<PELVOVANDataSite.CommandParameter> commandParamList = new List<PELVOVANDataSite.CommandParameter>();

            // JobStatus.Any adds no status condition, so jobs in every status match.
            if (status != JobStatus.Any)
            {
                commandParamList.Add(new PELVOVANDataSite.CommandParameter("status", status, PELVOVANDataSite.CommandParameterCondition.Equal));
            }

            // Each id filter is added only when the id is above NotInitializedId; passing
            // NotInitializedId for all of them leaves only the status condition.
            if (reportingGroupId > UniqueObject<long>.NotInitializedId)
            {
                commandParamList.Add(new PELVOVANDataSite.CommandParameter("reportingGroupId", reportingGroupId, PELVOVANDataSite.CommandParameterCondition.Equal));
            }

            if (userId > UniqueObject<long>.NotInitializedId)
            {
                commandParamList.Add(new PELVOVANDataSite.CommandParameter("userId", userId, PELVOVANDataSite.CommandParameterCondition.Equal));
            }

            if (acousticProfileId > UniqueObject<long>.NotInitializedId)
            {
                commandParamList.Add(new PELVOVANDataSite.CommandParameter("acousticProfileId", acousticProfileId, PELVOVANDataSite.CommandParameterCondition.Equal));
            }

            string dbTransactionDesc = String.Format("Find objects where status {0} for job '{1}'.", status, reportingGroupId);
            using (PELVOVANDataSite.IDatabaseTransaction dbTran = DataSite.CreateTransaction(
                dbTransactionDesc, false))
            {
                // Passing -1 for numberToReturn returns all matching rows.
                AddAll(retColl, commandParamList.ToArray(), _dateColumnsUsedForSearch, numberToReturn);
                dbTran.Succeed();
            }

            return retColl;
        }

        /// <summary>
        /// Gets all objects with the given status for recovery.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="minLastStatusTime">The minimum last status time to recover.</param>
        public UniqueObjectCollection<TJob, long> GetObjectsForRecovery(JobStatus status, DateTime minLastStatusTime)
        {
            UniqueObjectCollection<TJob, long> retColl = new UniqueObjectCollection<TJob, long>();
            string dbTransactionDesc = String.Format("Find objects where status = '{0}' and lastStatusChange <= '{1}'", status, minLastStatusTime);
            using (PELVOVANDataSite.IDatabaseTransaction dbTran = DataSite.CreateTransaction(
                dbTransactionDesc, false))
            {

                List<PELVOVANDataSite.CommandParameter> commandParamList = new List<PELVOVANDataSite.CommandParameter>();
                commandParamList.Add(new PELVOVANDataSite.CommandParameter("status", status, PELVOVANDataSite.CommandParameterCondition.Equal));
                // Selects jobs whose last status change is at or before the given time, so only
                // entries that have stayed in one status since then are recovered.
                commandParamList.Add(new PELVOVANDataSite.CommandParameter("lastStatusChange", minLastStatusTime, PELVOVANDataSite.CommandParameterCondition.LessOrEqual));
                AddAll(retColl, commandParamList.ToArray(), _dateColumnsUsedForSearch, -1);
                dbTran.Succeed();
            }
            return retColl;
        }

        /// <summary>
        /// Gets all the jobs for the given document id.
        /// </summary>
        /// <param name="speechDocumentId">The speech document id.</param>
        /// <returns>All the jobs for the given document id.</returns>
        public UniqueObjectCollection<TJob, long> GetObjects(Guid speechDocumentId)
        {
            UniqueObjectCollection<TJob, long> retColl = new UniqueObjectCollection<TJob, long>();
            string dbTransactionDesc = String.Format("Find objects where speechDocumentId = '{0}'", speechDocumentId);
            using (PELVOVANDataSite.IDatabaseTransaction dbTran = DataSite.CreateTransaction(
                dbTransactionDesc, false))
            {
                PELVOVANDataSite.CommandParameter[] commandParams = new PELVOVANDataSite.CommandParameter[] 
                {
                    new PELVOVANDataSite.CommandParameter("speechDocumentId", speechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal)
                };

                // No sort columns are given, so the order of the jobs returned is not fixed.
                AddAll(retColl, commandParams, null, -1);
                dbTran.Succeed();
            }

            return retColl;
        }

        /// <summary>
        /// Gets the status of the object.
        /// </summary>
        /// <param name="objToUpdate">The object to update.</param>
        /// <returns>The status of the object</returns>
        /// <exception cref="PELVOVANObjectNotFoundException">Thrown if the job of <paramref name="objToUpdate"/> is not found in the queue.</exception>
        public JobStatus GetStatus(TJob objToUpdate)
        {
            string dbTransactionDesc = String.Format("Get status of '{0}' for job id '{1}'", typeof(TJob).Name, objToUpdate.SpeechDocumentId);
            using (DataSite.CreateConnection(dbTransactionDesc))
            {
                // Reads the status of at most one row for the document; if several jobs share a
                // document id, which one is read is not fixed.
                using (IDbCommand statusCommand = DataSite.CreateSelectCommand(this.DataTableName, new string[] { "status" }, 
                    new PELVOVANDataSite.CommandParameter[] 
                    { 
                        new PELVOVANDataSite.CommandParameter("speechDocumentId", objToUpdate.SpeechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal)
                    },
                    null, 1))
                {
                    PELVOVANContainer.CurrentLog.Debug(string.Format("Status command: {0}", statusCommand.CommandText));
        
                    object rawStatus = null;
                    using (IDataReader statusResult = DatabaseHelper.ExecuteReader(statusCommand, CommandBehavior.SingleRow))
                    {
                        if (statusResult.Read() == true)
                        {
                            rawStatus = statusResult[0];
                        }
                    }
        
                    // A missing row is reported as an exception rather than returned as a default
                    // status.
                    if (rawStatus == null)
                    {
                        throw new PELVOVANObjectNotFoundException("Unable to get status because job not found in queue.",
                            typeof(TJob), "speechDocumentId", objToUpdate.SpeechDocumentId, null, true);
                    }
        
                    return DataSite.DatabaseToManaged<JobStatus>(rawStatus);
                }
            }
        }

        /// <summary>
        /// Updates the status of the job specified.
        /// </summary>
        /// <param name="speechDocumentId">The speech document id.</param>
        /// <param name="nodeId">The node id performing the update.</param>
        /// <param name="fromStatus">From status.</param>
        /// <param name="toStatus">To status.</param>
        /// <param name="forceNodeMatch">if set to <see langword="true" /> [force node match].</param>
        /// <param name="forceFromStatusMatch">if set to <see langword="true" /> [force from status match].</param>
        /// <returns><see langword="true"/> if the update succedeed; <see langword="false"/>
        /// if it failed.</returns>
        public bool UpdateStatus(Guid speechDocumentId, long nodeId, JobStatus fromStatus, 
            JobStatus toStatus, bool forceNodeMatch, bool forceFromStatusMatch)
        {
            string dbTransactionDesc = String.Format("Update status of job id '{0}' from '{1}' to '{2}' for node id '{3}' on machine '{4}'", speechDocumentId,
                fromStatus, toStatus, nodeId, Environment.MachineName);
            using (PELVOVANDataSite.IDatabaseConnection dbConn = DataSite.CreateConnection(dbTransactionDesc))
            {
                List<PELVOVANDataSite.CommandParameter> updateParams = new List<PELVOVANDataSite.CommandParameter>();
                List<PELVOVANDataSite.CommandParameter> whereParams = new List<PELVOVANDataSite.CommandParameter>();
                // The update is a compare-and-set: it only applies while the row still has
                // fromStatus, so when several nodes try at once only one of them gets a row back.
                updateParams.Add(new PELVOVANDataSite.CommandParameter("status", toStatus, PELVOVANDataSite.CommandParameterCondition.Equal));
                updateParams.Add(new PELVOVANDataSite.CommandParameter("lastStatusChange", DateTime.UtcNow, PELVOVANDataSite.CommandParameterCondition.Equal));
                whereParams.Add(new PELVOVANDataSite.CommandParameter("speechDocumentId", speechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal));
                whereParams.Add(new PELVOVANDataSite.CommandParameter("status", fromStatus, PELVOVANDataSite.CommandParameterCondition.Equal));
                // With forceNodeMatch the job must already belong to nodeId; without it, the job
                // is claimed by writing nodeId.
                if (forceNodeMatch == true)
                {
                    whereParams.Add(new PELVOVANDataSite.CommandParameter("nodeId", nodeId, PELVOVANDataSite.CommandParameterCondition.Equal));
                }
                else
                {
                    updateParams.Add(new PELVOVANDataSite.CommandParameter("nodeId", nodeId, PELVOVANDataSite.CommandParameterCondition.Equal));
                }

                // Despite its name, this flag only adds a reset of valid to false; the fromStatus
                // condition is always applied.
                if (forceFromStatusMatch == true)
                {
                    updateParams.Add(new PELVOVANDataSite.CommandParameter("valid", false, PELVOVANDataSite.CommandParameterCondition.Equal));
                }

                using (IDbCommand updateCommand = DataSite.CreateUpdateCommand(this.DataTableName,
                    updateParams.ToArray(),
                    whereParams.ToArray()))
                {
                    int recordsAffected = DatabaseHelper.ExecuteNonQuery(updateCommand);
                    switch (recordsAffected)
                    {
                        // Zero rows means another node changed the status first or the node id did
                        // not match; this is an expected race and returns false.
                        case 0:
                            PELVOVANContainer.CurrentLog.Warn(String.Format("Status update conflict: job id '{0}' from '{1}' to '{2}' for node id '{3}' on machine '{4}' failed without no updates because the job is not in '{1}' or the node id does not match.",
                                speechDocumentId, fromStatus, toStatus, nodeId, Environment.MachineName));
                            return false;
                        case 1:
                            return true;
                        default:
                            // More than one row means several jobs share the document id; this
                            // breaks the one-job-per-document rule and is thrown.
                            throw new PELVOVANInternalErrorException(String.Format("Job speech document id '{0}' status update returned rows affected '{1}'.", speechDocumentId, recordsAffected));
                    }
                }
            }
        }

        /// <summary>
        /// Updates the status of the job's document for the given node (see the overload above).
        /// </summary>
        public bool UpdateStatus(TJob job, SharedClasses.BackendNode node, JobStatus fromStatus, JobStatus toStatus, bool forceNodeMatch, bool forceFromStatusMatch)
        {
            return UpdateStatus(job.SpeechDocumentId, node.Id, fromStatus, toStatus, forceNodeMatch, forceFromStatusMatch);
        }

        /// <summary>
        /// Updates the status of the object.
        /// </summary>
        /// <param name="objToUpdate">The object to update.</param>
        /// <param name="status">The new status.</param>
        /// <param name="forceValid">
        /// if set to <see langword="true" /> we also reset the Valid flag to success if the job fails.</param>
        /// <returns>
        /// <see langword="true"/> if the update succedeed; <see langword="false"/>
        /// if it failed.
        /// </returns>
        public virtual bool UpdateStatus(TJob objToUpdate, JobStatus status, bool forceValid)
        {
            string dbTransactionDesc = String.Format("Update '{0}' to '{1}'", objToUpdate.JobName, status);
            using (DataSite.CreateConnection(dbTransactionDesc))
            {
                List<PELVOVANDataSite.CommandParameter> updateParams = new List<PELVOVANDataSite.CommandParameter>();
                List<PELVOVANDataSite.CommandParameter> whereParams = new List<PELVOVANDataSite.CommandParameter>();
                updateParams.Add(new PELVOVANDataSite.CommandParameter("status", status, PELVOVANDataSite.CommandParameterCondition.Equal));
                updateParams.Add(new PELVOVANDataSite.CommandParameter("lastStatusChange", DateTime.UtcNow, PELVOVANDataSite.CommandParameterCondition.Equal));
                // Only the document id is matched here, so this overload has no compare-and-set
                // protection and overwrites whatever status is stored.
                whereParams.Add(new PELVOVANDataSite.CommandParameter("speechDocumentId", objToUpdate.SpeechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal));

                if (forceValid)
                {
                    updateParams.Add(new PELVOVANDataSite.CommandParameter("valid", false, PELVOVANDataSite.CommandParameterCondition.Equal));
                }

                using (IDbCommand updateCommand = DataSite.CreateUpdateCommand(this.DataTableName, updateParams.ToArray(), whereParams.ToArray()))                
                {
                    int recordsAffected = DatabaseHelper.ExecuteNonQuery(updateCommand);
                    switch (recordsAffected)
                    {
                        case 0:
                            // Losing a Pending to Assigned race to another node is routine, so it
                            // is logged at Info; every other zero-row case is logged at Warn.
                            if (objToUpdate.Status == JobStatus.Pending && status == JobStatus.Assigned)
                            {
                                PELVOVANContainer.CurrentLog.Info(String.Format("Job id '{0}' update conflict; unable to update '{1}' from '{2}' to '{3}', rows affected '{4}'. This may be an issue if this error is seen frequently in a short time. It's most likely another node as assigned the job before this node could update it.", objToUpdate.Id, 
                                    objToUpdate.JobName, objToUpdate.Status, status, recordsAffected));
                            }
                            else
                            {
                                PELVOVANContainer.CurrentLog.Warn(String.Format("Job id '{0}' update conflict; unable to update '{1}' from '{2}' to '{3}', rows affected '{4}'. This may be an issue if this error is seen frequently in a short time. It's most likely another node as assigned the job before this node could update it.", objToUpdate.Id, 
                                    objToUpdate.JobName, objToUpdate.Status, status, recordsAffected));
                            }
                            return false;
                        case 1:
                            return true;
                        default:
                            throw new PELVOVANInternalErrorException(String.Format(
                                "Job id '{0}' update unable to update '{1}' from '{2}' to '{3}' - unexpected amount of rows affected '{4}'", 
                                objToUpdate.Id, objToUpdate.JobName, objToUpdate.Status, status, recordsAffected));
                    }
                }
            }
        }
        /// <summary>
        /// Removes the job the given object.
        /// </summary>
        /// <param name="objToRemove">The object to remove.</param>
        /// <param name="jobStatus">The job status.</param>
        /// <returns><see langword="true"/> if the job was removed; otherwise <see langword="false"/>.</returns>
        public bool RemoveJob(TJob objToRemove, JobStatus jobStatus)
        {
            string dbTransactionDesc = String.Format("Update status of '{0}'", objToRemove.JobName);
            using (DataSite.CreateConnection(dbTransactionDesc))
            {
                // The delete also matches the expected status, so a job whose status has changed
                // since it was read is not removed.
                PELVOVANDataSite.CommandParameter[] whereParams = new PELVOVANDataSite.CommandParameter[] 
                {
                    new PELVOVANDataSite.CommandParameter("speechDocumentId", objToRemove.SpeechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal),
                    new PELVOVANDataSite.CommandParameter("status", jobStatus, PELVOVANDataSite.CommandParameterCondition.Equal)
                };

                using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(this.DataTableName, whereParams))
                {
                    int recordsAffected = DatabaseHelper.ExecuteNonQuery(deleteCommand);
                    switch (recordsAffected)
                    {
                        case 0:
                            PELVOVANContainer.CurrentLog.Warn(String.Format("Job id '{0}' delete conflict; unable to remove '{1}' with status '{2}' (expected status '{3}'), rows affected '{4}'.", objToRemove.Id,
                                objToRemove.JobName, objToRemove.Status, jobStatus, recordsAffected));
                            return false;
                        case 1:
                            return true;
                        default:
                            throw new PELVOVANInternalErrorException(String.Format("Job id '{0}' delete unable to remove '{1}' with status '{2}' (expected status '{3}') unexpected amount of rows affected '{4}'", objToRemove.Id, objToRemove.JobName, objToRemove.Status, jobStatus, recordsAffected));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the job the specified object.
        /// </summary>
        /// <param name="objToRemove">The object to remove.</param>
        /// <returns><see langword="true"/> if the job was removed; otherwise <see langword="false"/>.</returns>
        public bool RemoveJob(TJob objToRemove)
        {
            string dbTransactionDesc = String.Format("Update status of '{0}'", objToRemove.JobName);
            using (DataSite.CreateConnection(dbTransactionDesc))
            {
                // Deletes by document id alone, whatever the stored status is.
                PELVOVANDataSite.CommandParameter[] whereParams = new PELVOVANDataSite.CommandParameter[] 
                { 
                    new PELVOVANDataSite.CommandParameter("speechDocumentId", objToRemove.SpeechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal) 
                };

                using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(this.DataTableName, whereParams))
                {
                    int recordsAffected = DatabaseHelper.ExecuteNonQuery(deleteCommand);
                    switch (recordsAffected)
                    {
                        case 0:
                            PELVOVANContainer.CurrentLog.Warn(String.Format("Job id '{0}' delete conflict; unable to remove '{1}' from '{2}', rows affected '{3}'.", objToRemove.Id,
                                objToRemove.JobName, objToRemove.Status, recordsAffected));
                            return false;
                        case 1:
                            return true;
                        default:
                            // More than one deleted row means the document id was not unique; the
                            // rows are already deleted when this is thrown.
                            throw new PELVOVANInternalErrorException(String.Format("Job id '{0}' delete unable to remove '{1}' with status '{2}' unexpected amount of rows affected '{3}'", objToRemove.Id, objToRemove.JobName, objToRemove.Status, recordsAffected));
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether job exists for the specified document id.
        /// </summary>
        /// <param name="speechDocumentId">The speech document id.</param>
        /// <returns>
        /// 	<c>true</c> if a job exists for the document; otherwise, <c>false</c>.
        /// </returns>
        public bool IsDocumentSubmitted(Guid speechDocumentId)
        {
            string dbTransactionDesc = String.Format("Check submitted status for document {0}", speechDocumentId.ToString());
            using (DataSite.CreateConnection(dbTransactionDesc))
            {
                using (IDbCommand command = DataSite.CreateSelectCommand(this.DataTableName, new string[] { "speechDocumentId" }, 
                    new PELVOVANDataSite.CommandParameter[] 
                    { 
                        new PELVOVANDataSite.CommandParameter("speechDocumentId", speechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal)
                    }, null, 1))
                {
                    using (IDataReader dataReader = DatabaseHelper.ExecuteReader(command, CommandBehavior.SingleRow))
                    {
                        // Only the existence of a row is checked; at most one row is requested.
                        if (dataReader.Read() == true)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the job corresponding to the given document id.
        /// </summary>
        /// <param name="speechDocumentId">The speech document id.</param>
        public TJob GetJobForDocument(Guid speechDocumentId)
        {
            string dbTransactionDesc = String.Format("Check submitted status for document {0}", speechDocumentId.ToString());

            using (DataSite.CreateConnection(dbTransactionDesc))
            {
                PELVOVANDataSite.CommandParameter[] commandParams = 
                    new PELVOVANDataSite.CommandParameter[] { new PELVOVANDataSite.CommandParameter("speechDocumentId", speechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal) };
                // With no sort columns, GetFirst's choice among several matching rows is not
                // fixed.
                return GetFirst(commandParams, null);
            }
        }

        #endregion Public methods
    }
}
