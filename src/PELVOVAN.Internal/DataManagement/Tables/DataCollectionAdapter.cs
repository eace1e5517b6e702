namespace PELVOVAN.Internal.DataManagement.Tables
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    #endregion

    /// <summary>
    /// Document processing jobs table.
    /// </summary>
    internal class DataCollectionAdapter : DocumentProcessingJobAdapter<CollectedData>
    {
        #region Constructors & Destructor

        /// <summary>
        /// Passes SubmitDate to the job base adapter; how the base uses it is decided there.
        /// </summary>
        public DataCollectionAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, new string[] { "SubmitDate" })
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Update the status of the job in the database, together with the last status change timestamp.
        /// </summary>
        /// <param name="entity">Document processing job to be processed</param>
        /// <param name="status">Status to be assigned to the specified job</param>
        /// <param name="flag">Not used by this table</param>
        /// <returns>True if one row was updated, false if no row was updated</returns>
        public override bool UpdateStatus(CollectedData entity, JobStatus status, bool flag)
        {
            var commandUpdateFields = new List<PELVOVANDataSite.CommandParameter>();
            var commandKeyFields = new List<PELVOVANDataSite.CommandParameter>();

            // The text holds the new status, not the current one, and is passed only to the
            // connection factory; the update is keyed on the id alone.
            string queryStr = string.Format("SpeechDocumentId='{0}' and Status='{1}'", entity.JobName, status);
            using (this.DataSite.CreateConnection(queryStr))
            {
                commandUpdateFields.Add(new PELVOVANDataSite.CommandParameter("Status", status));
                // The change time is stored in UTC, so readers comparing it with local time must
                // convert it first.
                commandUpdateFields.Add(new PELVOVANDataSite.CommandParameter("LastStatusChange", DateTime.UtcNow));

                // The row is chosen by id only, so the update happens whatever status the job held
                // before.
                commandKeyFields.Add(new PELVOVANDataSite.CommandParameter("Id", entity.Id));

                using (var command = this.DataSite.CreateUpdateCommand(
                    this.DataTableName,
                    commandUpdateFields.ToArray(),
                    commandKeyFields.ToArray()))
                {
                    var affectedRows = DatabaseHelper.ExecuteNonQuery(command);
                    // The id identifies at most one row, so more than one affected row means the
                    // table is inconsistent and is treated as an internal error instead of a
                    // failed update.
                    switch (affectedRows)
                    {
                        case 0: return false;
                        case 1: return true;
                        default:
                            throw new PELVOVANInternalErrorException(
                                String.Format("Expected to update at most 1 row in table DataCollectionJob while updating status of job {0} to {1}, but {2} rows were affected.", entity.Id, entity.JobName, entity.Status, affectedRows));
                    }
                }
            }
        }

        /// <summary>
        /// Method to get the value of a specific record, represented by the given data reader.
        /// </summary>
        /// <param name="dataReader">Data reader containing the row to be read</param>
        /// <returns>Entity built from the data in the given row</returns>
        protected override CollectedData CreateWrapperObject(IDataRecord dataReader)
        {
            CollectedData result = new CollectedData();

            result.Id = DataSite.DatabaseToManaged<Int64>(dataReader["Id"]);
            result.UserId = DataSite.DatabaseToManaged<Int64>(dataReader["UserId"]);
            result.SpeechDocumentId = DataSite.DatabaseToManaged<Guid>(dataReader["SpeechDocumentId"]);
            result.ReportingGroupId = DataSite.DatabaseToManaged<Int64>(dataReader["ReportingGroupId"]);
            result.DeviceType = DataSite.DatabaseToManaged<InputDeviceType>(dataReader["DeviceType"]);
            result.AcousticProfileId = DataSite.DatabaseToManaged<Int64>(dataReader["AcousticProfileId"]);
            result.Language = DataSite.DatabaseToManaged<SRLanguage>(dataReader["Language"]);
            result.SubmitDate = DataSite.DatabaseToManaged<DateTime>(dataReader["SubmitDate"]);
            result.Status = DataSite.DatabaseToManaged<JobStatus>(dataReader["Status"]);
            result.LastStatusChange = DataSite.DatabaseToManaged<DateTime>(dataReader["LastStatusChange"]);
            result.NodeId = DataSite.DatabaseToManaged<Int64>(dataReader["NodeId"]);
            result.Valid = DataSite.DatabaseToManaged<String>(dataReader["Valid"]);


            return result;
        }

        #endregion
    }
}
