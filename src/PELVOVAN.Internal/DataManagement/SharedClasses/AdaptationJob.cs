/*
 * Abstract base for adaptation jobs that adds the persisted collectData flag to
 * DocumentProcessingJob and changes the recovery status for jobs caught mid-run.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {

    internal abstract class AdaptationJob : DocumentProcessingJob {
        private Boolean _collectData;

        internal AdaptationJob() {
        }
        
        internal AdaptationJob(AdaptationJob source) : base(source) {
            CollectData = source.CollectData;
        }

        [Required]
        [Column(Name = "collectData")]
        public Boolean CollectData {
            get { return _collectData; }
            set { _collectData = value; }
        }

        /// <summary>
        /// A job still marked InProgress when recovery runs is reported as Failed instead of taking
        /// the base result; every other status is left to the base rule.
        /// </summary>
        public override JobStatus GetRecoveryJobStatus() {
            if (Status == JobStatus.InProgress) {
                return JobStatus.Failed;
            }

            return base.GetRecoveryJobStatus();
        }

        public override string ToString() {
            return String.Format("{0}; CollectData = {1}", base.ToString(), CollectData);
        }
    }
}
