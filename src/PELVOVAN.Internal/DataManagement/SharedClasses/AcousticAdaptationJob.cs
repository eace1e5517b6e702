/*
 * Acoustic adaptation job stored in table PELVOVAN_AAStore; its document path pads the Id to eight
 * digits, so Id 42 gives Tasks\00000042\AaDocument.bin.
 */
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using System.Data.Linq.Mapping;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {
    [Table(Name = "PELVOVAN_AAStore")]
    internal class AcousticAdaptationJob : AdaptationJob {
        internal AcousticAdaptationJob() {
        }

        /// <summary>
        /// source must be an AcousticAdaptationJob; otherwise the as-cast hands null to the base
        /// copy constructor.
        /// </summary>
        internal AcousticAdaptationJob(DocumentProcessingJob source) : base(source as AcousticAdaptationJob) {
        }

        public override ProfileType ProfileType {
            get { return ProfileType.AcousticAdaptation; }
        }

        public override String DocumentPath {
            get { return String.Format(@"Tasks\{0:00000000}\AaDocument.bin", Id); }
        }

        public override string ToString() {
            return String.Format("{0}; DocumentPath = {1}", base.ToString(), DocumentPath);
        }

    }
}
