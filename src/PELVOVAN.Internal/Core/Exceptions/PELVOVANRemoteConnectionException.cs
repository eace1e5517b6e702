using PELVOVAN.Internal.Common.Exceptions;
using System;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANRemoteConnectionException : PELVOVANExceptionBase
    {
        /// <summary>
        /// Failure classes for remote calls, so callers can decide whether to retry, reconnect or
        /// give up.
        /// </summary>
        public enum ConnectionFailures
        {
            Unknown,
            /// <summary>
            /// Backend is not running or using the wrong port
            /// </summary>
            EndpointNotFound,
            /// <summary>
            /// The session ID is invalid (one reason), or the client is lacking permissions
            /// </summary>
            PermissionDenied,
            /// <summary>
            /// Expiration timeout reached while sending or receiving. This may have multiple root cause such as backend overfloaded etc.
            /// </summary>
            Timeout,
            /// <summary>
            /// The backend thinks that an operation that does not allow other operations is in process
            /// Disposing the Service Channel is recommended here. If the backend continues with the former operation, the client however is lost from it.
            /// </summary>
            ExclusiveOperationInProgress,
            /// <summary>
            /// The client is faulted and can not be used any longer. This may have multiple root causes such as network outage, firewall blocking access, the service unexpectly stopping etc.
            /// </summary>
            ChannelFaulted,
            /// <summary>
            /// The used backend method does not exist, e.g. because the backend does not match the client version.
            /// </summary>
            ClientServerContractMismatch,
            /// <summary>
            /// If the client is patched to use/not-to-use speex silently but the setting is different, the server will refuse to send audio to the client, because it might not be able to decode it correctly.
            /// </summary>
            UseSpeexSettingDifferent,
            /// <summary>
            /// The client tried to connect but the fronted has reached it's maximum number of connections
            /// </summary>
            MaxConnectionsReached
        }

        /// <summary>
        /// Not serialized, so the reason is lost if the exception crosses a serialization boundary.
        /// </summary>
        private ConnectionFailures reason;        

        /// <summary>
        /// Note the reason comes first, before message and inner exception.
        /// </summary>
        public PELVOVANRemoteConnectionException(ConnectionFailures reason, string message, Exception innerException) : base(message, innerException)
        {
            this.SetReason(reason);
        }

        /// <summary>
        /// This overload leaves Reason at Unknown, the first member.
        /// </summary>
        internal PELVOVANRemoteConnectionException(string message) : base(message) { }

        public ConnectionFailures Reason
        {
            get { return this.reason; }
        } private void SetReason(ConnectionFailures value) { reason = value; }
    }
}
