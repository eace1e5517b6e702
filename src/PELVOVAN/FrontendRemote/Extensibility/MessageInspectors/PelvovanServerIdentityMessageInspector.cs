using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.FrontendRemote.Extensibility.MessageInspectors
{
    /// <summary>
    /// Reflects the PELVOVAN machine Identity.
    /// </summary>
    internal class PelvovanServerIdentityMessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        /// <summary>
        /// The instance private id
        /// </summary>
        private Guid instancePrivateId;
        /// <summary>
        /// The request lock
        /// </summary>
        private readonly object requestLock = new object();

        /// <summary>
        /// This field is never read or written after initialization.
        /// </summary>
        private string ferHostName=String.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="PelvovanServerIdentityMessageInspector"/> class.
        /// </summary>
        /// <param name="instancePrivateId">The instance private id.</param>
        public PelvovanServerIdentityMessageInspector(Guid instancePrivateId)
        {
            this.instancePrivateId = instancePrivateId;
        }

        /// <summary>
        /// Inspects the message when a request is sent from a client to a service.
        /// </summary>
        /// <param name="request">The message to be sent to the service.</param>
        /// <param name="channel">The WCF client object channel.</param>
        /// <param name="instanceContext">The service's instance of context.</param>
        /// <returns>
        /// The object that is returned as the <paramref name="correlationState"/>
        /// argument of the <see cref="M:System.ServiceModel.Dispatcher.IClientMessageInspector.AfterReceiveReply(System.ServiceModel.Channels.Message@,System.Object)"/> method.
        /// This is null if no correlation state is used.The best practice is to make this a <see cref="T:System.Guid"/> to ensure that
        /// no two <paramref name="correlationState"/> objects are the same.
        /// </returns>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            // The dispatch side keeps no correlation state for identity.
            return null;
        }

        /// <summary>
        /// Inspects the message after a reply is received from the service and before it is passed back to the client application.
        /// </summary>
        /// <param name="reply">The message to be transformed into types and handed back to the client application.</param>
        /// <param name="correlationState">Correlation state data.</param>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            lock (this.requestLock)
            {
                // A null reply is passed through unchanged.
                if (reply == null)
                {
                    return;
                }

                // Do not notify current machine info
                if (reply.Headers.Action.Contains(PELVOVAN.Reporting.FrontendRemote.PELVOVANConstantValues.SetServerType))
                {
                    return;
                }
                // The server data header is added only when absent, so an existing one is never
                // duplicated.
                if (reply.Headers.FindHeader(FrontendRemoteServerData.HeaderName, FrontendRemoteServerData.HeaderNamespace) == -1)
                {
                    MessageHeader<FrontendRemoteServerData> content = new MessageHeader<FrontendRemoteServerData>(
                            new FrontendRemoteServerData(this.instancePrivateId));

                    MessageHeader untypedHeader = content.GetUntypedHeader(
                        FrontendRemoteServerData.HeaderName, FrontendRemoteServerData.HeaderNamespace);
                    reply.Headers.Add(untypedHeader);
                    
                }
            }
        }

        /// <summary>
        /// Enables inspection or modification of a message before a request message is sent to a service.
        /// </summary>
        /// <param name="request">The message to be sent to the service.</param>
        /// <param name="channel">The WCF client object channel.</param>
        /// <returns>
        /// The object that is returned as the <paramref name="correlationState"/> argument of  the <see cref="M:System.ServiceModel.Dispatcher.IClientMessageInspector.AfterReceiveReply(System.ServiceModel.Channels.Message@,System.Object)"/> method.
        /// This is null if no correlation state is used.The best practice is to make this a <see cref="T:System.Guid"/> to ensure that no two 
        /// correlationState objects are the same.
        /// </returns>
        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // The client side adds no identity header to requests.
            return null;
        }

        /// <summary>
        /// Enables inspection or modification of a message after a reply message is received but prior to passing it back to the client application.
        /// </summary>
        /// <param name="reply">The message to be transformed into types and handed back to the client application.</param>
        /// <param name="correlationState">Correlation state data.</param>
        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // A null reply is rejected here; a non-null reply is left unchanged.
            if (reply == null)
            {
                throw new ArgumentNullException("reply");
            }
        }
    }
}
