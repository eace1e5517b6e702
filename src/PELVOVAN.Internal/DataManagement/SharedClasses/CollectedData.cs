/*
 * Data collection record in PELVOVAN_DataCollection that reuses another job's identifying fields
 * and adopts that job's ProfileType, stored at Tasks\<Id>\CollectDoc.bin.
 */
using System;
using System.Data.Linq.Mapping;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.SharedClasses {
    [Table(Name = "PELVOVAN_DataCollection")]
    internal class CollectedData : DocumentProcessingJob {
        private ProfileType _dataType;

        public CollectedData() {
        }
        
        /// <summary>
        /// Calls no base copy constructor and copies only the listed fields and no Id, so
        /// DocumentPath follows this record's own Id; the record starts valid. The parameterless
        /// constructor leaves the profile type at its enum default.
        /// </summary>
        public CollectedData(DocumentProcessingJob source) {
            IsValid = true;
            AcousticProfileId = source.AcousticProfileId;
            DeviceType = source.DeviceType;
            Language = source.Language;
            NodeId = source.NodeId;
            ReportingGroupId = source.ReportingGroupId;
            SpeechDocumentId = source.SpeechDocumentId;
            UserId = source.UserId;
            _dataType = source.ProfileType;
        }

        public override ProfileType ProfileType {
            get { return _dataType; }
        }

        public override String DocumentPath {
            get { return String.Format(@"Tasks\{0:00000000}\CollectDoc.bin", Id); }
        }

        public override String ToString() {
            return String.Format("{0}, DocumentPath = {1}; {2}", ProfileType, DocumentPath, base.ToString());
        }
    }
}
