using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Reporting.FrontendRemote;
using PELVOVAN.Reporting.FrontendRemote.MessageInspectors;

namespace PELVOVAN.FrontendRemote.Extensibility.MessageInspectors
{
    /// <summary>
    /// Client side message inspector.
    /// </summary>
    internal class PelvovanClientMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// Message Sequence Strategy
        /// </summary>
        private readonly MessageSequenceStrategy strategy;
        /// <summary>
        ///  The identifier
        /// </summary>
        private Guid instancePrivateId;

        /// <summary>
        /// The last fer instance private id
        /// </summary>
        private Guid ferLastInstancePrivateId;
        /// <summary>
        /// The request lock
        /// </summary>
        private readonly object requestLock = new object();
        /// <summary>
        /// The response lock
        /// </summary>
        private readonly object responseLock = new object();
        /// <summary>
        /// The context type
        /// </summary>
        private String contextType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PelvovanClientMessageInspector"/> class.
        /// </summary>
        /// <param name="instancePrivateId">The instance private id.</param>
        /// <param name="contextType">Type of the context.</param>
        public PelvovanClientMessageInspector(Guid instancePrivateId, String contextType)
        {
            // The id is stamped on every outgoing request that lacks the client data header.
            this.instancePrivateId = instancePrivateId;
            this.contextType = contextType;
            // Multiple sequencing is used only when the configured strategy text contains the
            // Multiple name, so any other or unknown value falls back to no sequencing.
            if (!FrontendRemoteClient.WcfMessageSequencingStrategy.Contains(MessageSequencingStrategy.Multiple.ToString()))
            {
                this.strategy = new NoSequencing();
            }
            else
            {
                this.strategy = new MultiSequence();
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
        public object BeforeSendRequest(ref System.ServiceModel.Channels.Message request, System.ServiceModel.IClientChannel channel)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // A header that is already present is left as is, so a caller's own client data header
            // is never replaced or duplicated.
            if (request.Headers.FindHeader(FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace) == -1)
            {
                MessageHeader<FrontendRemoteClientData> content = new MessageHeader<FrontendRemoteClientData>(
                    new FrontendRemoteClientData(this.instancePrivateId));
                MessageHeader untypedHeader = content.GetUntypedHeader(
                    FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);
                request.Headers.Add(untypedHeader);
            }

            MessageCorrelator result;
            // Increment may change the request and the correlator, so building and numbering share
            // one lock to keep concurrent sends from interleaving.
            lock (requestLock)
            {
                result = new MessageCorrelator();
                result.Action = request.Headers.Action;
                result.OperationStartTime = DateTime.UtcNow;
                // The channel is used without a null check, so a null channel throws here.
                result.SessionId = channel.SessionId;
                result.MessageId = request.Headers.MessageId;
                result.ClientId = this.instancePrivateId;
                result.ContextType = this.contextType;
                result.Stopwatch = Stopwatch.StartNew();
                this.strategy.Increment(ref request, ref result);
            }
            // The correlator returned here comes back as correlationState in AfterReceiveReply.
            return result;
        }

        /// <summary>
        /// Enables inspection or modification of a message after a reply message is received but prior to passing it back to the client application.
        /// </summary>
        /// <param name="reply">The message to be transformed into types and handed back to the client application.</param>
        /// <param name="correlationState">Correlation state data.</param>
        public void AfterReceiveReply(ref System.ServiceModel.Channels.Message reply, object correlationState)
        {
            if (reply == null)
            {
                throw new ArgumentNullException("reply");
            }

            // SetServerType replies only record the server's instance id and skip timing, contract
            // checks and sequence handling.
            if (reply.Headers.Action.Contains("SetServerType"))
            {
                if (OperationContext.Current != null)
                {
                    try
                    {
                        // A missing header or an id that does not parse is ignored, so the last
                        // recorded id stays unchanged.
                        FrontendRemoteClientData clientData =
                       OperationContext.Current.IncomingMessageHeaders.GetHeader<FrontendRemoteClientData>(
                       FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);
                        this.ferLastInstancePrivateId = Guid.Parse(clientData.InstancePrivateId);
                    }
                    catch
                    {
                        // do not process callback's client header (it does not exist) (resources wasted in sent then received)
                    }
                }

                return;
            }

            MessageCorrelator correlator;
            lock (responseLock)
            {
                // Get the original correlator and re-use it.
                correlator = correlationState as MessageCorrelator;
                // With no correlation state a fresh correlator is built so the end time can still
                // be set.
                if (correlator == null)
                {
                    correlator = new MessageCorrelator();
                    correlator.Action = reply.Headers.Action;
                    correlator.OperationStartTime = DateTime.UtcNow;
                    correlator.MessageId = reply.Headers.MessageId;
                    correlator.Stopwatch = Stopwatch.StartNew();
                }

                // Set the end time for this message correlation.
                correlator.OperationEndTime = DateTime.UtcNow;

                // The server contract is checked only for replies seen inside an operation context
                // of the IRemoteRecognizer contract; a mismatch surfaces as a fault thrown from
                // this method.
                if (OperationContext.Current != null && OperationContext.Current.InstanceContext != null
                    && OperationContext.Current.EndpointDispatcher.ContractName == "IRemoteRecognizer")
                {
                    // Validate the service version and client proxy version
                    EndpointContractValidation.CheckServerContract();
                }

                try
                {
                    // Reading the callback index throws MessageHeaderException when the header is
                    // missing, which the catch below handles.
                    var multisequenceIndex =
                        reply.Headers.GetHeader<MultiSequenceIndex>(MultiSequenceIndex.HeaderName, MultiSequenceIndex.HeaderNamespace);

                    // This correlator is built but not stored or returned.
                    var callbackCorrelator = new MessageCorrelator();
                    callbackCorrelator.Action = reply.Headers.Action;
                    callbackCorrelator.OperationStartTime = DateTime.UtcNow;
                    callbackCorrelator.CurrentCallbackRequestId = multisequenceIndex.Callback;
                    callbackCorrelator.SessionId = correlator.SessionId;
                    callbackCorrelator.MessageId = reply.Headers.MessageId;
                    callbackCorrelator.Stopwatch = Stopwatch.StartNew();
                }
                catch (MessageHeaderException ex)
                {
                    // The action is compared case-insensitively against the reliable messaging
                    // SequenceTerminated action.
                    if (reply.Headers.Action.Equals("http://schemas.microsoft.com/ws/2005/02/rm/SequenceTerminated", StringComparison.InvariantCultureIgnoreCase))
                    {
                        throw new PELVOVANRemoteConnectionException(
                            PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                            string.Format("Error - [{0}] possibly a new Frontend Server is running - Advise you to exit this product and restart. [-] ", ex.HeaderNamespace),
                            ex);
                    }
                    // A reply without the callback header is only fatal when the reliable session was terminated.
                }
            }
        }
    }
}
