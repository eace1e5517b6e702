/*
 * An adaptation job kind kept in its own table, reporting the reporting-group adaptation profile
 * type and placing its document under an rga folder named by the job Id, so Id 42 gives
 * ".\rga\42.xml".
 */
using PELVOVAN.Internal.Common;
using System.Data.Linq.Mapping;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// Reporting group adaptation job (partially) misssing from dbdoc
    /// </summary> 
    [Table(Name = "PELVOVAN_RGAStore")]
    internal class ReportingGroupAdaptationJob: AdaptationJob {
        internal ReportingGroupAdaptationJob(): base() {}
        /// <summary>
        /// When fromJob is some other kind of DocumentProcessingJob, the 'as' cast yields null and
        /// null is what the base constructor receives.
        /// </summary>
        internal ReportingGroupAdaptationJob(DocumentProcessingJob fromJob) : base(fromJob as ReportingGroupAdaptationJob) { }
        public override ProfileType ProfileType { get { return ProfileType.ReportingGroupAdaptation;} }

        // override to set a different base path
        public override string DocumentPath { get => string.Format(@".\rga\{0}.xml",Id); }
        /// <summary>
        /// Adds the profile type and document path to the base text.
        /// </summary>
        public override string ToString() { return string.Format(@"{0} (PT:{1}) {2}", base.ToString(), ProfileType, DocumentPath); }
    }
}
