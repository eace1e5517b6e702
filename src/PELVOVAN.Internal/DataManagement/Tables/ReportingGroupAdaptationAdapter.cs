/*
 * Maps rows of the reporting-group adaptation job table to ReportingGroupAdaptationJob objects:
 * each column is looked up by the name its descriptor defines and converted with
 * DataSite.DatabaseToManaged to the type of the matching property.
 */
using System.Data;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;

    /// <summary>
    /// Adapter for reporting-group adaptation jobs, ordered by submit date through the base
    /// constructor.
    /// </summary>
    internal class ReportingGroupAdaptationAdapter : DocumentProcessingJobAdapter<ReportingGroupAdaptationJob>
    {
        /// <summary>
        /// Only one sort column is passed to the base, so this constructor sets no order among jobs
        /// that share a submit date.
        /// </summary>
        public ReportingGroupAdaptationAdapter(PELVOVANDataSite dataSite)
            : base(
            dataSite,
             new[] { ReportingGroupAdaptationJobDescriptor.SubmitDateFieldName })
        {
        }

        /// <summary>
        /// Maps one job row. The Valid column name is taken from SpeechDocumentDescriptor, so the
        /// job table must use the same column name.
        /// </summary>
        protected override ReportingGroupAdaptationJob CreateWrapperObject(IDataRecord reader)
        {
            // A new job object is created on every call, so no row's values carry over to the
            // next.
            var job = new ReportingGroupAdaptationJob();
            // Each column is fetched by name through the record indexer, which throws when the
            // name is absent, so every descriptor name used here must be in the result set.
            job.Id = DataSite.DatabaseToManaged<long>(
             reader[ReportingGroupAdaptationJobDescriptor.IdFieldName]);
            job.UserId = DataSite.DatabaseToManaged<long>(
                reader[ReportingGroupAdaptationJobDescriptor.UserIdFieldName]);
            // The speech document key is read as a Guid, while the job, user, group, profile and
            // node keys are read as long.
            job.SpeechDocumentId = DataSite.DatabaseToManaged<Guid>(
                reader[ReportingGroupAdaptationJobDescriptor.SpeechDocumentIdFieldName]);
            job.ReportingGroupId = DataSite.DatabaseToManaged<long>(
                reader[ReportingGroupAdaptationJobDescriptor.ReportingGroupIdFieldName]);
            // Device type, and language below, are read straight into their enum types by the same
            // conversion call.
            job.DeviceType = DataSite.DatabaseToManaged<InputDeviceType>(
                reader[ReportingGroupAdaptationJobDescriptor.DeviceTypeFieldName]);
            job.AcousticProfileId = DataSite.DatabaseToManaged<long>(
                reader[ReportingGroupAdaptationJobDescriptor.AcousticProfileIdFieldName]);
            job.Language = DataSite.DatabaseToManaged<SRLanguage>(
                reader[ReportingGroupAdaptationJobDescriptor.LanguageFieldName]);
            // SubmitDate is also the column the constructor passes to the base for ordering, and
            // both places use the same descriptor constant.
            job.SubmitDate = DataSite.DatabaseToManaged<DateTime>(
                reader[ReportingGroupAdaptationJobDescriptor.SubmitDateFieldName]);
            job.Status = DataSite.DatabaseToManaged<JobStatus>(
                reader[ReportingGroupAdaptationJobDescriptor.StatusFieldName]);
            job.LastStatusChange = DataSite.DatabaseToManaged<DateTime>(
                reader[ReportingGroupAdaptationJobDescriptor.LastStatusChangeFieldName]);
            job.NodeId = DataSite.DatabaseToManaged<long>(
                reader[ReportingGroupAdaptationJobDescriptor.NodeIdFieldName]);
            // The column is a bit, read as a flag as the acoustic adaptation jobs read it.
            job.CollectData = DataSite.DatabaseToManaged<bool>(
                reader[ReportingGroupAdaptationJobDescriptor.CollectDataFieldName]);
            job.Valid = DataSite.DatabaseToManaged<string>(
                reader[SpeechDocumentDescriptor.ValidFieldName]);

            return job;
        }
    }
}
