using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// Custom type. Results from a possible NE + FER communication are time stamped on both sides to optimize the Speech 2 Text Engine selection.
    /// </summary>
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Existing codebase and reasonable amount of dependencies.")]
    [DataContract(Namespace= @"http://brivarel.example/persistence/2013-09-06/v1", Name = "NeCommunicationTimeStamps")]
    [KnownType(typeof(DateTime))]
    [KnownType(typeof(TimeSpan))]
    public class NeCommunicationTimeStamps
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NeCommunicationTimeStamps"/> class.
        /// </summary>
        public NeCommunicationTimeStamps() { }
        
        /// <summary>
        /// Gets or sets the time stamp made on the speech source when the speech chunk arrived. 
        /// </summary>
        /// <value>
        /// A date time object representing the client side timestamp.
        /// </value>
        [DataMember]
        public DateTime CreationTimeClientSide { get; set; }

        /// <summary>
        /// Gets or sets the time stamp made on the speech source when the speech chunk arrived.. 
        /// </summary>
        /// <value>
        /// A date time object representing the server side timestamp.
        /// </value>
        [DataMember]
        public DateTime CreationTimeServerSide { get; set; }

        /// <summary>
        /// Gets or sets the time stamp made on the speech to text engine when the speech chunk arrived.
        /// </summary>
        /// <value>
        /// A date time object representing the client side timestamp.
        /// </value>
        [DataMember]
        public DateTime ArrivalTimeClientSide { get; set; }

        /// <summary>
        /// Gets or sets the time stamp made on the speech to text engine when the speech chunk arrived.
        /// </summary>
        /// <value>
        /// A date time object representing the server side timestamp.
        /// </value>
        [DataMember]
        public DateTime ArrivalTimeServerSide { get; set; }

        /// <inheritdoc />
        public override string ToString() {
            // Semicolon-separated in the order creation client, creation server, arrival client,
            // arrival server, using the current culture's DateTime format.
            return $"{CreationTimeClientSide};{CreationTimeServerSide};{ArrivalTimeClientSide};{ArrivalTimeServerSide}";
        }
    }
}
