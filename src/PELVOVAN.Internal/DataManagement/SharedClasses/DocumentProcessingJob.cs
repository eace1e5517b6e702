using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core {
    /// <summary>
    /// A background job on one speech document of a user (deferred recognition, adaptation, data
    /// collection): one row of the job table of its kind.
    /// </summary>
    internal abstract class DocumentProcessingJob : UniqueObjectWithInt {
        private long _userId;
        private long _reportingGroupId;
        private long _acousticProfileId;
        private long _nodeId;
        private Guid _speechDocumentId;
        private SRLanguage _language;
        private InputDeviceType _deviceType;
        private JobStatus _status;
        private DateTime _submitDate;
        private DateTime _lastStatusChange;

        protected DocumentProcessingJob() {
            Status = JobStatus.Pending;
        }

        /// <summary>
        /// Copies the job data of source (not its id); a null source gives an empty job.
        /// </summary>
        protected DocumentProcessingJob(DocumentProcessingJob source) : this() {
            if (source == null) {
                return;
            }

            UserId = source.UserId;
            ReportingGroupId = source.ReportingGroupId;
            AcousticProfileId = source.AcousticProfileId;
            NodeId = source.NodeId;
            SpeechDocumentId = source.SpeechDocumentId;
            Language = source.Language;
            DeviceType = source.DeviceType;
            Status = source.Status;
            SubmitDate = source.SubmitDate;
            LastStatusChange = source.LastStatusChange;
        }

        [Column(Name = "userId")]
        public long UserId { get { return _userId; } set { _userId = value; } }

        [Column(Name = "reportingGroupId")]
        public long ReportingGroupId { get { return _reportingGroupId; } set { _reportingGroupId = value; } }

        [Column(Name = "acousticProfileId")]
        public long AcousticProfileId { get { return _acousticProfileId; } set { _acousticProfileId = value; } }

        /// <summary>The backend node working on the job, NotInitializedId while none is.</summary>
        [Column(Name = "nodeId")]
        public long NodeId { get { return _nodeId; } set { _nodeId = value; } }

        [Required]
        [Column(Name = "speechDocumentId")]
        public Guid SpeechDocumentId { get { return _speechDocumentId; } set { _speechDocumentId = value; } }

        [Column(Name = "language")]
        public SRLanguage Language { get { return _language; } set { _language = value; } }

        [Column(Name = "deviceType")]
        public InputDeviceType DeviceType { get { return _deviceType; } set { _deviceType = value; } }

        [Column(Name = "status")]
        public JobStatus Status { get { return _status; } set { _status = value; } }

        [DbIgnore(DatabaseOperations.Update)]
        [Column(Name = "submitDate")]
        public DateTime SubmitDate { get { return _submitDate; } set { _submitDate = value; } }

        [Column(Name = "lastStatusChange")]
        public DateTime LastStatusChange { get { return _lastStatusChange; } set { _lastStatusChange = value; } }

        /// <summary>What the job does.</summary>
        public abstract ProfileType ProfileType { get; }

        /// <summary>Path of the job's speech document in the datasite.</summary>
        public abstract string DocumentPath { get; }

        /// <summary>Name of the job in logs and temporary folders.</summary>
        public virtual string JobName {
            get { return String.Format("{0}; Id = {1}; SpeechDocumentId = {2}", GetType().Name, Id, SpeechDocumentId); }
        }

        /// <summary>
        /// The status a job found in Status after a crash of its node gets: work that was under
        /// way starts again, work that was being finished counts as finished.
        /// </summary>
        public virtual JobStatus GetRecoveryJobStatus() {
            switch (Status) {
                case JobStatus.Assigned:
                case JobStatus.Downloading:
                case JobStatus.Downloaded:
                case JobStatus.InProgress:
                case JobStatus.InRecognition:
                    return JobStatus.Pending;
                case JobStatus.Finishing:
                    return JobStatus.Finished;
                default:
                    return Status;
            }
        }

        internal override void PrepareForInsert() {
            base.PrepareForInsert();
            SubmitDate = LastStatusChange = DateTime.UtcNow;
        }

        public override string ToString() {
            return String.Format("Id = {0}; Status = {1}; UserId = {2}; ReportingGroupId = {3}; SpeechDocumentId = {4}; Language = {5}; DeviceType = {6}",
                Id, Status, UserId, ReportingGroupId, SpeechDocumentId, Language, DeviceType);
        }
    }
}
