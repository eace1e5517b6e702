using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Time stamps of one round trip between a frontend-remote client and its server: N0/N1 on the
    /// initiator before sending, N2/N3 on the receiver, N4 back on the initiator.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    public class CommunicationTimeStamps
    {
        [DataMember]
        public DateTime N0_CreationTimeInitiatorSide { get; set; }

        [DataMember]
        public DateTime N1_SendInitiatorSide { get; set; }

        [DataMember]
        public DateTime N2_ArrivalReceiverSide { get; set; }

        [DataMember]
        public DateTime N3_SendBackReceiverSide { get; set; }

        [DataMember]
        public DateTime N4_ArrivalTimeInitiatorSide { get; set; }

        /// <summary>
        /// Names the calls the time stamps passed through; callers append to it.
        /// </summary>
        [DataMember]
        public string Descriptor { get; set; }

        public override string ToString()
        {
            return $"{Descriptor};{N0_CreationTimeInitiatorSide:O};{N1_SendInitiatorSide:O};{N2_ArrivalReceiverSide:O};{N3_SendBackReceiverSide:O};{N4_ArrivalTimeInitiatorSide:O}";
        }
    }
}
