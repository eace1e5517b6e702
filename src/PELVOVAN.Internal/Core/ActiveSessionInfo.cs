/*
 * Holds the fields of an active session as a data contract: each property carries [DataMember], so
 * DataContractSerializer writes all eight of them.
 */
using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The contract namespace is part of the serialized names, so changing it makes earlier
    /// serialized data unreadable.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = @"http://brivarel.net/persistence/2013-09-06/v1")]
    public class ActiveSessionInfo
    {

        public ActiveSessionInfo()
        {

        }

        [DataMember]
        public Guid EngineAndProfileId { get; set; }
        
        [DataMember]
        public string ProfileId { get; set; }
        
        [DataMember]
        public string EngineId { get; set; }
        
        [DataMember]
        public TopicPackageInfo Topic { get; set; }
        
        [DataMember]
        public SpeechRecognitionPackageInfo SRPackage { get; set; }
        
        [DataMember]
        public ReportingGroup ReportingGroup { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public long AcousticAdaptationAmountSeconds { get; set; }
    }
}
