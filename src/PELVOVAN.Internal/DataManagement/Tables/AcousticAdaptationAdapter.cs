using System.Data;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;

    /// <summary>
    /// The acoustic adaptation jobs (PELVOVAN_AAStore).
    /// </summary>
    internal class AcousticAdaptationAdapter : DocumentProcessingJobAdapter<AcousticAdaptationJob>
    {
        public AcousticAdaptationAdapter(PELVOVANDataSite dataSite)
            : base(
            dataSite,
             new[] { ReportingGroupAdaptationJobDescriptor.SubmitDateFieldName })
        {
        }

        protected override AcousticAdaptationJob CreateWrapperObject(IDataRecord reader)
        {
            var job = new AcousticAdaptationJob();
            job.Id = DataSite.DatabaseToManaged<long>(reader[ReportingGroupAdaptationJobDescriptor.IdFieldName]);
            job.UserId = DataSite.DatabaseToManaged<long>(reader[ReportingGroupAdaptationJobDescriptor.UserIdFieldName]);
            job.SpeechDocumentId = DataSite.DatabaseToManaged<Guid>(reader[ReportingGroupAdaptationJobDescriptor.SpeechDocumentIdFieldName]);
            job.ReportingGroupId = DataSite.DatabaseToManaged<long>(reader[ReportingGroupAdaptationJobDescriptor.ReportingGroupIdFieldName]);
            job.DeviceType = DataSite.DatabaseToManaged<InputDeviceType>(reader[ReportingGroupAdaptationJobDescriptor.DeviceTypeFieldName]);
            job.AcousticProfileId = DataSite.DatabaseToManaged<long>(reader[ReportingGroupAdaptationJobDescriptor.AcousticProfileIdFieldName]);
            job.Language = DataSite.DatabaseToManaged<SRLanguage>(reader[ReportingGroupAdaptationJobDescriptor.LanguageFieldName]);
            job.SubmitDate = DataSite.DatabaseToManaged<DateTime>(reader[ReportingGroupAdaptationJobDescriptor.SubmitDateFieldName]);
            job.Status = DataSite.DatabaseToManaged<JobStatus>(reader[ReportingGroupAdaptationJobDescriptor.StatusFieldName]);
            job.LastStatusChange = DataSite.DatabaseToManaged<DateTime>(reader[ReportingGroupAdaptationJobDescriptor.LastStatusChangeFieldName]);
            job.NodeId = DataSite.DatabaseToManaged<long>(reader[ReportingGroupAdaptationJobDescriptor.NodeIdFieldName]);
            job.CollectData = DataSite.DatabaseToManaged<bool>(reader[ReportingGroupAdaptationJobDescriptor.CollectDataFieldName]);
            job.Valid = DataSite.DatabaseToManaged<string>(reader[SpeechDocumentDescriptor.ValidFieldName]);
            return job;
        }
    }
}
