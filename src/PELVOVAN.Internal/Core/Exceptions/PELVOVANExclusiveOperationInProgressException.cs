/*
 * Exception for an operation refused while an exclusive operation runs. It records the remote
 * client data both in the message and in a read-only property, and carries that data through
 * serialization under the key "frontendRemoteClientData".
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Extensions;
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANExclusiveOperationInProgressException : PELVOVANExceptionBase
    {
        private FrontendRemoteClientData frontendRemoteClientData;

        /// <summary>
        /// The message becomes "message (client text)". The client text comes from the
        /// ToStringExtension call on clientData.
        /// </summary>
        public PELVOVANExclusiveOperationInProgressException(string message, FrontendRemoteClientData clientData)
            : base(string.Format("{0} ({1})", message, clientData.ToStringExtension()))
        {
            this.SetFrontendRemoteClientData(clientData);
        }

        /// <summary>
        /// This constructor leaves FrontendRemoteClientData null.
        /// </summary>
        internal PELVOVANExclusiveOperationInProgressException(string message)
            : base(message) { }

        protected PELVOVANExclusiveOperationInProgressException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key must match the one written in GetObjectData.
            this.SetFrontendRemoteClientData(((FrontendRemoteClientData)info.GetValue("frontendRemoteClientData", typeof(FrontendRemoteClientData))));
        }

        public FrontendRemoteClientData FrontendRemoteClientData
        {
            get { return this.frontendRemoteClientData; }
        } private void SetFrontendRemoteClientData(FrontendRemoteClientData value) { frontendRemoteClientData = value; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("frontendRemoteClientData", this.FrontendRemoteClientData);
        }
    }
}
