using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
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
    /// Dispatch side message inspector.
    /// </summary>
    internal class PelvovanDispatchMessageInspector : IDispatchMessageInspector
    {
        /// <summary>
        /// Message Sequence Strategy
        /// </summary>
        private readonly MessageSequenceStrategy strategy;
        /// <summary>
        /// The request lock
        /// </summary>
        private readonly object requestLock = new object();
        /// <summary>
        /// The response lock
        /// </summary>
        private readonly object responseLock = new object();
        /// <summary>
        /// The callback numbering contains the last valid Callback number per session.
        /// </summary>
        private readonly ConcurrentDictionary<String, ulong> callbackNumbering = new ConcurrentDictionary<string, ulong>();
        /// <summary>
        /// The instance private id
        /// </summary>
        private Guid instancePrivateId;
        /// <summary>
        /// The fer instance private id
        /// </summary>
        private Guid ferInstancePrivateId;
        /// <summary>
        /// The contract type
        /// </summary>
        private String contractType;

        /// <summary>
        /// Initializes a new instance of the <see cref="PelvovanDispatchMessageInspector"/> class.
        /// </summary>
        /// <param name="instancePrivateId">Server Instance Id.</param>
        /// <param name="contractType">Contract Type.</param>
        public PelvovanDispatchMessageInspector(Guid instancePrivateId, String contractType)
        {
            // The id is stamped on replies that lack the client data header.
            this.instancePrivateId = instancePrivateId;
            this.contractType = contractType;

            // Multiple sequencing is used only when the configured strategy text contains the
            // Multiple name.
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
        public object AfterReceiveRequest(ref Message request, System.ServiceModel.IClientChannel channel, System.ServiceModel.InstanceContext instanceContext)
        {
            // The client contract is checked only when hosted; a mismatch throws a fault before
            // the request is validated.
            if (OperationContext.Current.Host != null)
            {
                EndpointContractValidation.CheckClientContract();
            }

            lock (requestLock)
            {
                var headers = request.Headers;
                var firstOrDefault = headers.FirstOrDefault(item => item.Name == MultiSequenceIndex.HeaderName);

                MessageCorrelator correlator = null;
                try
                {
                    // Any failure in validation is caught below and marks the correlator so
                    // BeforeSendReply swaps the reply for a fault.
                    correlator = this.strategy.Validate(ref request, channel.SessionId, this.contractType);
                    correlator.InstancePrivateId = this.instancePrivateId;
                }
                catch (Exception)
                {
                    // Just create a new correlator 
                    if (correlator == null)
                    {
                        // When Validate throws, correlator is always still null here, so the fault
                        // path gets a bare correlator with no session or action.
                        correlator = new MessageCorrelator();
                    }
                    // it should be replaced by a PELVOVANSequenceValidationException soap fault
                    correlator.ReplaceResponseWithFault = true;
                }

                return correlator;
            }
        }

        /// <summary>
        /// Inspects the message after a reply is received from the service and before it is passed back to the client application.
        /// </summary>
        /// <param name="reply">The message to be transformed into types and handed back to the client application.</param>
        /// <param name="correlationState">Correlation state data.</param>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
            var correlator = correlationState as MessageCorrelator;

            // The fault path runs only for a non-null reply, since it reads reply.Version.
            if (reply != null && correlator != null && correlator.ReplaceResponseWithFault)
            {
                var e = new PELVOVANSequenceValidationException("Message Sequencing Callback Validation failed.", correlator);
                var faultException = new FaultException<ExceptionDetail>(
                    new ExceptionDetail(e),
                    new FaultReason(e.Message),
                    new FaultCode("Proxy", "http://faultcodes.example/PELVOVAN/FaultCodes/V1"));

                // Replace response with newly-constructed fault message.
                reply = Message.CreateMessage(reply.Version, faultException.CreateMessageFault(), reply.Headers.Action);
                var returnCorrelator = correlationState as MessageCorrelator;
                returnCorrelator.OperationEndTime = DateTime.UtcNow;
                return;
            }

            if (reply == null)
            {
                return;
            }

            // SetServerType replies only record the caller's instance id; no client header or
            // callback number is added.
            if (reply.Headers.Action.Contains("SetServerType"))
            {
                try
                {
                    FrontendRemoteClientData clientData =
                        OperationContext.Current.IncomingMessageHeaders.GetHeader<FrontendRemoteClientData>(
                        FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);
                    this.ferInstancePrivateId = Guid.Parse(clientData.InstancePrivateId);
                }
                catch
                {
                    // do not process callback's client headers (it does not exist) (resources wasted in sent then received)
                }

                if (correlator == null)
                {
                    correlator = new MessageCorrelator();
                    correlator.Action = reply.Headers.Action;
                    correlator.OperationStartTime = DateTime.UtcNow;
                    correlator.MessageId = reply.Headers.MessageId;
                    correlator.Stopwatch = Stopwatch.StartNew();
                }

                correlator.OperationEndTime = DateTime.UtcNow;

                return;
            }
            // This takes the request lock, shared with AfterReceiveRequest, so numbering does not
            // run alongside validation.
            lock (requestLock)
            {
                if (correlator == null)
                {
                    correlator = new MessageCorrelator();
                    correlator.Action = reply.Headers.Action;
                    correlator.OperationStartTime = DateTime.UtcNow;
                    correlator.MessageId = reply.Headers.MessageId;
                    correlator.Stopwatch = Stopwatch.StartNew();
                }

                // The client data header is added only when absent, so an existing one is kept.
                if (reply.Headers.FindHeader(FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace) == -1)
                {
                    MessageHeader<FrontendRemoteClientData> content = new MessageHeader<FrontendRemoteClientData>(
                        new FrontendRemoteClientData(this.instancePrivateId));

                    MessageHeader untypedHeader = content.GetUntypedHeader(
                        FrontendRemoteClientData.HeaderName, FrontendRemoteClientData.HeaderNamespace);

                    reply.Headers.Add(untypedHeader);
                }

                lock (this.responseLock)
                {
                    // Prime the callback request number to identify the instance of the callback request by calling host context.
                    ulong callbackRequestId = (ulong)1;
                    if (this.callbackNumbering.ContainsKey(OperationContext.Current.Channel.SessionId))
                    {
                        callbackRequestId = this.callbackNumbering[OperationContext.Current.Channel.SessionId] + 1;
                    }

                    // Entries are never removed, so the map grows by one entry per session seen.
                    this.callbackNumbering[OperationContext.Current.Channel.SessionId] = callbackRequestId;

                    // Clean Up Message Sequence Header
                    reply.Headers.RemoveAll(MultiSequenceIndex.HeaderName, MultiSequenceIndex.HeaderNamespace);

                    MultiSequenceIndex multiSequenceIndex = new MultiSequenceIndex();
                    multiSequenceIndex.Callback = callbackRequestId;

                    MessageHeader<MultiSequenceIndex> multiSequenceIndexHeader = new MessageHeader<MultiSequenceIndex>(multiSequenceIndex);
                    reply.Headers.Add(multiSequenceIndexHeader.GetUntypedHeader(MultiSequenceIndex.HeaderName, MultiSequenceIndex.HeaderNamespace));

                    // This new correlator replaces the local one and is not returned or stored.
                    correlator = new MessageCorrelator();
                    correlator.Action = reply.Headers.Action;
                    correlator.OperationStartTime = DateTime.UtcNow;
                    correlator.CurrentCallbackRequestId = callbackRequestId;
                    correlator.InstancePrivateId = this.instancePrivateId;
                    correlator.SessionId = OperationContext.Current.Channel.SessionId;
                    correlator.MessageId = reply.Headers.MessageId;
                    correlator.Stopwatch = Stopwatch.StartNew();
                }
            }
        }
    }
}
