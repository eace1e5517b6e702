using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Class for defining the contents of a beforeInsertingTextBlock event
    /// </summary>
    [DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
    class BeforeInsertingTextBlockEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BeforeInsertingTextBlockEventArgs() { }

        /// <summary>
        /// Gets or sets text of to be inserted into TextBlock.
        /// </summary>
        [DataMember]
        public String TextBlockText { get; set; }
    }
}
