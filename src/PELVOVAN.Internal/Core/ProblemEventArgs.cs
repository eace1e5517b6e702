using System;
using System.Runtime.Serialization;
using PELVOVAN.Internal.Common;
using PELVOVAN.Reporting;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// EventArgs for ProblemOccured
    /// </summary>
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    internal class ProblemEventArgs : EventArgs
    {
        /// <summary>
        /// Problem that occured
        /// </summary>
        [DataMember]
        public ProblemReason Reason
        {
            // Serialized as a data contract member together with Details, under the same namespace
            // as the other event args.
            get;
            set;
        }

        /// <summary>
        /// Important details about the problem, may be null
        /// </summary>
        [DataMember]
        public string Details
        {
            get;
            set;
        }
    }
}
