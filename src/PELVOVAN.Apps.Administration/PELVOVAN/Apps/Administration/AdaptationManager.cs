using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// The adaptation store as the Administration program shows it (AdaStorePage,
    /// AdaStoreDetailsviewControl, AdaStoreGridLayoutProvider): the acoustic and reporting group
    /// adaptation jobs of the central repository.
    /// </summary>
    public static class AdaptationManager
    {
        /// <summary>
        /// One entry of the adaptation store: an adaptation job submitted for a speech document.
        /// </summary>
        public sealed class AdaptationStoreObject : ItemWrapper
        {
            public long Id { get; set; }
            public Guid SpeechDocumentId { get; set; }
            public SRLanguage Language { get; set; }
            public DateTime SubmitDate { get; set; }
            public DateTime LastStatusChange { get; set; }
            public JobStatus Status { get; set; }
            public string User { get; set; }
            public string ReportingGroup { get; set; }
            public InputDeviceType DeviceTyp { get; set; }
            public bool DataCollection { get; set; }
            public ProfileType Type { get; set; }
        }

        /// <summary>
        /// Reads every acoustic and reporting group adaptation job of the central repository, with
        /// the logon name of its user and the name of its reporting group.
        /// </summary>
        public static List<AdaptationStoreObject> GetAdaptationStoreObjects()
        {
            ApplicationLogger.LogMessage("Received adaptation store", null);
            PELVOVANDataSite site = ManagementDataAccess.ServerSite;
            List<AdaptationJob> jobs = new List<AdaptationJob>();
            jobs.AddRange(site.AcousticAdaptationAdapter.GetObjects());
            jobs.AddRange(site.ReportingGroupAdaptationAdapter.GetObjects());
            UserCollection users = ManagementDataAccess.UserAdministration.GetUsers();
            ReportingGroupCollection groups = ManagementDataAccess.ReportingGroupAdministration.GetReportingGroups();

            List<AdaptationStoreObject> entries = new List<AdaptationStoreObject>();
            foreach (AdaptationJob job in jobs)
            {
                User user = users.Find(u => u.Id == job.UserId);
                ReportingGroup group = groups.Find(g => g.Id == job.ReportingGroupId);
                entries.Add(new AdaptationStoreObject
                {
                    Id = job.Id,
                    SpeechDocumentId = job.SpeechDocumentId,
                    Language = job.Language,
                    SubmitDate = job.SubmitDate,
                    LastStatusChange = job.LastStatusChange,
                    Status = job.Status,
                    User = user == null ? string.Empty : user.LogonName,
                    ReportingGroup = group == null ? string.Empty : group.Name,
                    DeviceTyp = job.DeviceType,
                    DataCollection = job.CollectData,
                    Type = job.ProfileType
                });
            }
            return entries;
        }
    }
}
