/*
 * Deferred recognition job stored in PELVOVAN_DeferredRecognitionStore that carries a priority and
 * a caller-supplied string. Jobs sort by priority and then newest submission first, and their
 * documents live at Tasks\<Id>\DrDocument.bin.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel.DataAnnotations;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {
    [Table(Name = "PELVOVAN_DeferredRecognitionStore")]
    internal sealed class DeferredRecognitionJob : DocumentProcessingJob, IComparable<DeferredRecognitionJob> {
        
        private int _priority;
        private string _integrationDefinedString;

        internal DeferredRecognitionJob() {
        }

        internal DeferredRecognitionJob(String integrationDefinedString) {
            IntegrationDefinedString = integrationDefinedString;
        }

        /// <summary>
        /// source must be a DeferredRecognitionJob; for any other type the as-cast gives the base
        /// null and the explicit casts below throw.
        /// </summary>
        internal DeferredRecognitionJob(DocumentProcessingJob source) : base(source as DeferredRecognitionJob) {
            Priority = ((DeferredRecognitionJob)source).Priority;
            IntegrationDefinedString = ((DeferredRecognitionJob)source).IntegrationDefinedString;
        }
        
        [Required]
        [Column(Name = "priority")]
        public int Priority {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// Validation accepts an empty string but not null, and at most 128 characters.
        /// </summary>
        [Required(AllowEmptyStrings = true)]
        [Column(Name = "integrationDefinedString")]
        [StringLength(128)]
        public string IntegrationDefinedString {
            get { return _integrationDefinedString; }
            set { _integrationDefinedString = value; }
        }

        public override ProfileType ProfileType {
            get { return ProfileType.DeferredRecognition; }
        }

        /// <summary>
        /// Identifies the job by type name, Id, IntegrationDefinedString and SpeechDocumentId.
        /// </summary>
        public override String JobName {
            get { return String.Format("{0}; Id = {1}; IntegrationDefinedString = {2}; SpeechDocumentId = {3}", GetType().Name, Id, IntegrationDefinedString, SpeechDocumentId);  }
        }

        public override string DocumentPath {
            get { return String.Format(@"Tasks\{0:00000000}\DrDocument.bin", Id); }
        }

        /// <summary>
        /// Lower Priority sorts first: 1 against 3 gives -2. On equal priority the SubmitDate
        /// comparison is negated, so a job submitted at 10:05 sorts before one from 10:00.
        /// </summary>
        public int CompareTo(DeferredRecognitionJob other) {
            if (Priority != other.Priority) {
                return Priority - other.Priority;
            }

            return -SubmitDate.CompareTo(other.SubmitDate);
        }
    }
}
