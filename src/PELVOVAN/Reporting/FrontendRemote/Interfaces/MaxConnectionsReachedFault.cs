using System.Diagnostics.CodeAnalysis;

namespace PELVOVAN.Reporting.FrontendRemote.Interfaces
{
    /// <summary>
    /// Represents SOAP fault that can be used when the maximum number of connections to the service, specified by maxConnectionsInPool is reached.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Existing codebase and reasonable amount of dependencies.")]
    [System.Runtime.Serialization.DataContract]
    internal class MaxConnectionsReachedFault
    {
        /// <summary>
        /// The message is stored as given, with no null or empty check, so a fault may carry a null
        /// Message.
        /// </summary>
        public MaxConnectionsReachedFault(string message) {
            Message = message;
        }

        /// <summary>
        /// Serialized as a data member while the setter is private, so only the constructor or
        /// deserialization assigns it; a client reading the fault sees exactly the text passed in.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public string Message { get; private set; }
    }
}
