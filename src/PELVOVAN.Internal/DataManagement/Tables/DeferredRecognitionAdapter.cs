/*
 * Loads and deletes deferred recognition jobs on top of the shared document processing job
 * adapter. The constructor gives the base "jobName" and "submitDate" as the date columns used for
 * search. GetObjects searches on any one column by equality and returns every match.
 * RemoveDeferredRecognitionJob deletes by document id and status. CreateWrapperObject turns one
 * data record into a job object. Each public method opens its own DataSite connection, labelled
 * with a description text, before building its command.
 */
namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Data;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.Collections;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    internal class DeferredRecognitionAdapter : DocumentProcessingJobAdapter<DeferredRecognitionJob>
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredRecognitionAdapter"/> class.
        /// </summary>
        /// <param name="dataSite">The data site.</param>
        public DeferredRecognitionAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, new string[] { "jobName", "submitDate" })
        {
        }

        #endregion Ctor

        #region Public methods

        /// <summary>
        /// Gets the deferred recognition jobs that match the given critera.
        /// </summary>
        /// <param name="parameterName">Name of the parameter to use to search.</param>
        /// <param name="parameterValue">Value of the parameter to use to search</param>
        public DeferredRecognitionCollection GetObjects(string parameterName, object parameterValue)
        {
            // The parameter value only goes into this description text; the query itself receives
            // it through a CommandParameter.
            string dbTransactionDesc = String.Format("Get deferred recognition jobs where {0}='{1}'", parameterName, parameterValue);
            using (PELVOVANDataSite.IDatabaseConnection dbConn = DataSite.CreateConnection(dbTransactionDesc))
            {
                PELVOVANDataSite.CommandParameter[] commandParams = new PELVOVANDataSite.CommandParameter[] 
            {
                new PELVOVANDataSite.CommandParameter(parameterName, parameterValue, PELVOVANDataSite.CommandParameterCondition.Equal)
            };

                // A limit of -1 means no limit, so every row whose column equals the value is
                // returned.
                DeferredRecognitionCollection retColl = InternalGetObjects(commandParams, -1);

                return retColl;
            }
        }

        /// <summary>
        /// Removes the deferred recognition job specified.
        /// </summary>
        /// <param name="job">The job to remove.</param>
        public bool RemoveDeferredRecognitionJob(DeferredRecognitionJob job)
        {
            int affectedRecords = 0;
            // The description names the job, but the delete below matches on speechDocumentId and
            // status, not on the name.
            string dbTransactionDesc = String.Format("Delete deferred recognition job where job name = {0}", job.UniqueName);
            using (PELVOVANDataSite.IDatabaseConnection dbConn = DataSite.CreateConnection(dbTransactionDesc))
            {
                // Matching on the job's in-memory Status as well means nothing is deleted if
                // another node has changed the status since this object was read.
                PELVOVANDataSite.CommandParameter[] commandParams = new PELVOVANDataSite.CommandParameter[] 
            {
                new PELVOVANDataSite.CommandParameter("speechDocumentId", job.SpeechDocumentId, PELVOVANDataSite.CommandParameterCondition.Equal),
                new PELVOVANDataSite.CommandParameter("status", job.Status, PELVOVANDataSite.CommandParameterCondition.Equal),
            };

                using (IDbCommand deleteCommand = DataSite.CreateDeleteCommand(DataTableName, commandParams))
                {
                    affectedRecords = DatabaseHelper.ExecuteNonQuery(deleteCommand);
                }
            }

            // Zero and several deleted rows both give false here; unlike RemoveJob in the base
            // adapter, no exception is raised for more than one row.
            return affectedRecords == 1;
        }

        #endregion Public methods

        #region Protected implementation

        /// <summary>
        /// Creates the wrapper object from a database record.
        /// </summary>
        /// <param name="dataRecord">A row of data from the underlying data table.</param>
        /// <returns>The created object.</returns>
        protected override DeferredRecognitionJob CreateWrapperObject(IDataRecord dataRecord)
        {
            DeferredRecognitionJob wJob = new DeferredRecognitionJob();
            // Each column is read by name and converted through DatabaseToManaged to the
            // property's type, so the column names must match the table exactly.
            wJob.Id = DataSite.DatabaseToManaged<long>(dataRecord["id"]);
            wJob.UserId = DataSite.DatabaseToManaged<long>(dataRecord["userId"]);
            wJob.SpeechDocumentId = DataSite.DatabaseToManaged<Guid>(dataRecord["speechDocumentId"]);
            wJob.ReportingGroupId = DataSite.DatabaseToManaged<long>(dataRecord["reportingGroupId"]);
            wJob.DeviceType = DataSite.DatabaseToManaged<InputDeviceType>(dataRecord["deviceType"]);
            wJob.AcousticProfileId = DataSite.DatabaseToManaged<long>(dataRecord["acousticProfileId"]);
            wJob.Language = DataSite.DatabaseToManaged<SRLanguage>(dataRecord["language"]);
            wJob.SubmitDate = DataSite.DatabaseToManaged<DateTime>(dataRecord["submitDate"]);
            wJob.Status = DataSite.DatabaseToManaged<JobStatus>(dataRecord["status"]);
            wJob.LastStatusChange = DataSite.DatabaseToManaged<DateTime>(dataRecord["lastStatusChange"]);
            wJob.NodeId = DataSite.DatabaseToManaged<long>(dataRecord["nodeId"]);
            wJob.Priority = DataSite.DatabaseToManaged<int>(dataRecord["priority"]);
            wJob.IntegrationDefinedString = DataSite.DatabaseToManaged<string>(dataRecord["integrationDefinedString"]);
            wJob.Valid = DataSite.DatabaseToManaged<string>(dataRecord["valid"]);

            return wJob;
        }

        #endregion Protected implementation

        #region Private implementation / support

        private DeferredRecognitionCollection InternalGetObjects(PELVOVANDataSite.CommandParameter[] commandParams, int numberToReturn)
        {
            DeferredRecognitionCollection collToReturn = new DeferredRecognitionCollection();
            // Passes the same date column array that the constructor gave the base, so this lookup
            // searches the same columns as the base class queries.
            AddAll(collToReturn, commandParams, new string[] { "jobName", "submitDate" }, numberToReturn);
            return collToReturn;
        }

        #endregion Private implementation / support
    }
}
