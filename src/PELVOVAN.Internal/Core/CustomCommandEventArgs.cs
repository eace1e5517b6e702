using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Command event arguments with the matched grammar rule; the form in which the sessions hand
    /// a recognized command to the reporting layer.
    /// </summary>
    [DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
    [Serializable]
    public class CustomCommandEventArgs : CommandEventArgs
    {
        /// <summary>
        /// Gets or sets the id of the matched rule.
        /// </summary>
        [DataMember]
        public int RuleId { get; set; }

        /// <summary>
        /// Gets or sets the name of the matched rule.
        /// </summary>
        [DataMember]
        public string RuleName { get; set; }
    }
}
