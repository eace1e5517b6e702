/*
 * Builds a WCF custom binding that sends binary-encoded messages over TCP, optionally preceded by
 * a reliable-session element chosen by a configured mode. The binding property reads that mode
 * from configuration and sets up all three elements. It then assembles the two or three elements
 * in protocol, encoding, transport order, applies the timeouts from the parameters class, and logs
 * the binding followed by each element before returning it. The parameters class supplies fixed
 * second counts, except the receive timeout, which it reads from configuration.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using Configuration = PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// The two buffer-sizing fields are static initializers that run once in textual order, so
    /// tcpSocketTimeoutSec must stay declared first. If the order were swapped, the buffer size
    /// would be computed from 0 and come out as 2288. Because the size is computed once, a later
    /// change to the first field does not change it.
    /// </summary>
    internal static class PelvovanCustomBinding
    {
        /// <summary>
        /// Worked value: 1500 * 348 + 2288 = 524288 bytes of connection buffer.
        /// </summary>
        private static int tcpSocketTimeoutSec = 1500;
        // adjusted as seen on wireShark Upload Analysis on April 5th, 2022, for the samples size of 675000 (we consider an upper bound for the sample size)
        private static int tcpConnectionBufferSize =  (tcpSocketTimeoutSec*348) + 2288;

        /// <summary>
        /// A new binding is built and logged every time this property is read.
        /// </summary>
        public static CustomBinding CustomBinding
        {
            get
            {
                // The mode is read once so that the session settings and the choice of element
                // list below both use the same value, even if configuration changes during the
                // call.
                var reliableSessionMode = Configuration.FrontendRemoteClient.WcfReliableSessionMode;

                // The false argument turns ordered delivery off by default; only mode 2 turns both
                // ordering and flow control on.
                var reliableSessionBinding = new ReliableSessionBindingElement(false)
                {
                    InactivityTimeout = TimeSpan.FromMinutes(2.0),
                    MaxPendingChannels = 32,
                    MaxRetryCount = 16,
                    MaxTransferWindowSize = 64
                };

                // Modes other than 0 and 2 still add a reliable session, but with ordering off.
                if (reliableSessionMode == 2) {
                    // Flow control lets the receiver throttle the sender through the transfer
                    // window of 64 messages set above.
                    reliableSessionBinding.FlowControlEnabled = true;
                    // Ordered delivery hands messages to the application in the order they were
                    // sent, buffering any that arrive early within that window.
                    reliableSessionBinding.Ordered = true;
                }

                // 268435456 is 2^28 bytes, 256 MiB. Using the same limit as the transport's
                // maximum received size keeps the encoder from rejecting a message the transport
                // accepted. MaxDepth caps XML nesting at 1024 levels.
                var messageEncoding = new BinaryMessageEncodingBindingElement
                {
                    ReaderQuotas = new XmlDictionaryReaderQuotas
                    {
                        MaxArrayLength = 268435456,
                        MaxStringContentLength = 268435456,
                        MaxBytesPerRead = 268435456,
                        MaxNameTableCharCount = 268435456,
                        MaxDepth = 1024
                    },
                    MessageVersion = MessageVersion.Default
                };

                // Buffered transfer needs MaxBufferSize equal to MaxReceivedMessageSize, and both
                // are kept at 256 MiB.
                var tcpTransportBinding = new TcpTransportBindingElement
                {
                    MaxBufferPoolSize = 268435456,
                    ConnectionBufferSize = tcpConnectionBufferSize,
                    MaxOutputDelay = TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.TcpTransportBindingMaxOutputDelayTimeout),
                    TransferMode = TransferMode.Buffered,
                    MaxReceivedMessageSize = 268435456,
                    MaxBufferSize = 268435456,
                    ListenBacklog = 100,
                    MaxPendingAccepts = 100,
                    MaxPendingConnections = 100
                };

                // Pool settings govern outbound connections kept for reuse. An unused pooled
                // connection is closed after 200 seconds idle.
                tcpTransportBinding.ConnectionPoolSettings.IdleTimeout =  
                    TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.TcpTransportBindingConnectionPoolSettingsIdleTimeout);
                // A pooled connection is not reused once it has existed for 200 seconds, even if
                // it is still active.
                tcpTransportBinding.ConnectionPoolSettings.LeaseTimeout =
                    TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.TcpTransportBindingConnectionPoolSettingsLeaseTimeout);

                // Declared without a value; both branches of the following if assign it before
                // use.
                CustomBinding customBinding;
                // Mode 0 leaves out reliable sessions; in WCF the binding elements must run from
                // protocol, to encoding, to transport.
                if (reliableSessionMode == 0)
                    customBinding = new CustomBinding(new BindingElement[]
                    {
                        messageEncoding,
                        tcpTransportBinding
                    });
                else
                    customBinding = new CustomBinding(new BindingElement[]
                    {
                        reliableSessionBinding,
                        messageEncoding,
                        tcpTransportBinding
                    });

                // Open, close and send each get 5 seconds from the parameters class. For example,
                // a send that has not completed within 5 seconds fails with a timeout rather than
                // waiting for the receive setting.
                customBinding.CloseTimeout = TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.CustomBindingCloseTimeout);
                // The open timeout bounds connection setup, including the reliable-session
                // handshake when that element is present.
                customBinding.OpenTimeout = TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.CustomBindingOpenTimeout);
                // The receive timeout is read from configuration each time the property is read,
                // unlike the other timeouts, which are fixed.
                customBinding.ReceiveTimeout = TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.CustomBindingReceiveTimeoutSec);
                // Send stays at a fixed 5 seconds even when the configured receive timeout is much
                // longer.
                customBinding.SendTimeout = TimeSpan.FromSeconds(PelvovanCustomBindingTimeoutParameters.CustomBindingSendTimeout);

                // Logging happens after all timeouts are assigned, so the entry shows the
                // effective values. MessageVersion here comes from the encoding element configured
                // above.
                PELVOVANContainer.CurrentLog.Info(string.Format("Custom WCF Binding:\r\n" +
                    "\t\t\tCloseTimeout = [{0}]\r\n" +
                    "\t\t\tMessageVersion = [{1}]\r\n" +
                    "\t\t\tName = [{2}]\r\n" +
                    "\t\t\tNamespace = [{3}]\r\n" +
                    "\t\t\tOpenTimeout = [{4}]\r\n" +
                    "\t\t\tReceiveTimeout = [{5}]\r\n" +
                    "\t\t\tScheme = [{6}]\r\n" +
                    "\t\t\tSendTimeout = [{7}]", customBinding.CloseTimeout, customBinding.MessageVersion, customBinding.Name, customBinding.Namespace,
                                                     customBinding.OpenTimeout, customBinding.ReceiveTimeout, customBinding.Scheme, customBinding.SendTimeout));

                // Each element type gets its own logging; the TCP element matches the
                // TransportBindingElement branch and is then logged in more detail.
                foreach (var bidingElt in customBinding.Elements) {
                    // The order of the type checks matters only where types are related. Each of
                    // these simple branches logs just the element's ToString output.
                    if (bidingElt is TransactionFlowBindingElement) {
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element = [{0}]", (bidingElt as TransactionFlowBindingElement)));
                    } else if(bidingElt is ReliableSessionBindingElement) {
                        // AcknowledgementInterval and ReliableMessagingVersion are never set
                        // above, so their logged values are whatever the element starts with.
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element ReliableSessionBindingElement:\r\n" +
                            "\t\t\tAcknowledgementInterval = [{0}]" +
                            "\r\n\t\t\tFlowControlEnabled = [{1}]" +
                            "\r\n\t\t\tInactivityTimeout = [{2}]" +
                            "\r\n\t\t\tMaxPendingChannels = [{3}]" +
                            "\r\n\t\t\tMaxRetryCount = [{4}]" +
                            "\r\n\t\t\tMaxTransferWindowSize = [{5}]" +
                            "\r\n\t\t\tOrdered = [{6}]" +
                            "\r\n\t\t\tReliableMessagingVersio = [{7}]", (bidingElt as ReliableSessionBindingElement).AcknowledgementInterval, (bidingElt as ReliableSessionBindingElement).FlowControlEnabled,
                                                (bidingElt as ReliableSessionBindingElement).InactivityTimeout, (bidingElt as ReliableSessionBindingElement).MaxPendingChannels,
                                                (bidingElt as ReliableSessionBindingElement).MaxRetryCount, (bidingElt as ReliableSessionBindingElement).MaxTransferWindowSize,
                                                (bidingElt as ReliableSessionBindingElement).Ordered, (bidingElt as ReliableSessionBindingElement).ReliableMessagingVersion));
                    } else if (bidingElt is SecurityBindingElement) {
                        // Formats the element with its ToString output only.
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element = [{0}]", (bidingElt as SecurityBindingElement)));
                    } else if (bidingElt is CompositeDuplexBindingElement) {
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element = [{0}]", (bidingElt as CompositeDuplexBindingElement)));
                    } else if (bidingElt is OneWayBindingElement) {
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element = [{0}]", (bidingElt as OneWayBindingElement)));
                    } else if (bidingElt is BinaryMessageEncodingBindingElement) {                        
                        // ReaderQuotas is written with its ToString rather than its individual
                        // limits, so the 256 MiB quotas set above do not appear in this entry.
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element BinaryMessageEncodingBindingElement:\r\n" +
                            "\t\t\tMessageVersion = [{0}]\r\n" +
                            "\t\t\tMaxReadPoolSize = [{1}]\r\n" +
                            "\t\t\tMaxSessionSize = [{2}]\r\n" +
                            "\t\t\tMaxWritePoolSize = [{3}]\r\n" +
                            "\t\t\tReaderQuotas = [{4}]", (bidingElt as BinaryMessageEncodingBindingElement).MessageVersion, (bidingElt as BinaryMessageEncodingBindingElement).MaxReadPoolSize,
                                                (bidingElt as BinaryMessageEncodingBindingElement).MaxSessionSize, (bidingElt as BinaryMessageEncodingBindingElement).MaxWritePoolSize,
                                                (bidingElt as BinaryMessageEncodingBindingElement).ReaderQuotas));
                    } else if (bidingElt is TransportBindingElement) {
                        // Any transport element gets these four shared values. The nested TCP
                        // check then adds the full list, so a TCP element produces two log entries
                        // with some values repeated.
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element TransportBindingElement:" +
                            "\r\n\t\t\tManualAddressing = [{0}]" +
                            "\r\n\t\t\tMaxBufferPoolSize = [{1}]" +
                            "\r\n\t\t\tMaxReceivedMessageSize = [{2}]" +
                            "\r\n\t\t\tScheme = [{3}]", (bidingElt as TransportBindingElement).ManualAddressing, (bidingElt as TransportBindingElement).MaxBufferPoolSize,
                                                (bidingElt as TransportBindingElement).MaxReceivedMessageSize, (bidingElt as TransportBindingElement).Scheme));
                        // Only the TCP element reaches this nested branch; other transport types
                        // stop after the four shared values.
                        if (bidingElt is TcpTransportBindingElement) {
                        // The list includes values that are never set above, such as
                        // ChannelInitializationTimeout, PortSharingEnabled and TeredoEnabled.
                        // Those show the element's starting values, which helps when comparing
                        // runtimes.
                        PELVOVANContainer.CurrentLog.Info(string.Format("Binding element TcpTransportBindingElement:" +
                            "\r\n\t\t\tChannelInitializationTimeout = [{0}]" +
                            "\r\n\t\t\tConnectionBufferSize = [{1}]" +
                            "\r\n\t\t\tConnectionPoolSettings.GroupName = [{2}]" +
                            "\r\n\t\t\tConnectionPoolSettings.IdleTimeout = [{3}]" +
                            "\r\n\t\t\tConnectionPoolSettings.LeaseTimeout = [{4}]" +
                            "\r\n\t\t\tConnectionPoolSettings.MaxOutboundConnectionsPerEndpoint = [{5}]" +
                            "\r\n\t\t\tExtendedProtectionPolicy = [{6}]" +
                            "\r\n\t\t\tHostNameComparisonMode = [{7}]" +
                            "\r\n\t\t\tListenBacklog = [{8}]" +
                            "\r\n\t\t\tManualAddressing = [{9}]" +
                            "\r\n\t\t\tMaxBufferPoolSize = [{10}]" +
                            "\r\n\t\t\tMaxBufferSize = [{11}]" +
                            "\r\n\t\t\tMaxOutputDelay = [{12}]" +
                            "\r\n\t\t\tMaxPendingAccepts = [{13}]" +
                            "\r\n\t\t\tMaxPendingConnections = [{14}]" +
                            "\r\n\t\t\tMaxReceivedMessageSize = [{15}]" +
                            "\r\n\t\t\tPortSharingEnabled = [{16}]" +
                            "\r\n\t\t\tScheme = [{17}]" +
                            "\r\n\t\t\tTeredoEnabled = [{18}]" +
                            "\r\n\t\t\tTransferMode = [{19}]"
				, (bidingElt as TcpTransportBindingElement).ChannelInitializationTimeout
                , (bidingElt as TcpTransportBindingElement).ConnectionBufferSize
                , (bidingElt as TcpTransportBindingElement).ConnectionPoolSettings.GroupName
                , (bidingElt as TcpTransportBindingElement).ConnectionPoolSettings.IdleTimeout
                , (bidingElt as TcpTransportBindingElement).ConnectionPoolSettings.LeaseTimeout
                , (bidingElt as TcpTransportBindingElement).ConnectionPoolSettings.MaxOutboundConnectionsPerEndpoint
                // Read by name: Mono's TcpTransportBindingElement has no ExtendedProtectionPolicy, and a
                // direct read fails this whole property there (logged empty then).
                , typeof(TcpTransportBindingElement).GetProperty("ExtendedProtectionPolicy")?.GetValue(bidingElt)
                , (bidingElt as TcpTransportBindingElement).HostNameComparisonMode
                , (bidingElt as TcpTransportBindingElement).ListenBacklog
                , (bidingElt as TcpTransportBindingElement).ManualAddressing
                , (bidingElt as TcpTransportBindingElement).MaxBufferPoolSize
                , (bidingElt as TcpTransportBindingElement).MaxBufferSize
                , (bidingElt as TcpTransportBindingElement).MaxOutputDelay
                , (bidingElt as TcpTransportBindingElement).MaxPendingAccepts
                , (bidingElt as TcpTransportBindingElement).MaxPendingConnections
                , (bidingElt as TcpTransportBindingElement).MaxReceivedMessageSize
                , (bidingElt as TcpTransportBindingElement).PortSharingEnabled
                , (bidingElt as TcpTransportBindingElement).Scheme
                , (bidingElt as TcpTransportBindingElement).TeredoEnabled
                , (bidingElt as TcpTransportBindingElement).TransferMode));
                        }
                    } else {
                        // An element that matches none of the checked types is still recorded by
                        // its ToString, so every element in the binding leaves at least one log
                        // line.
                        PELVOVANContainer.CurrentLog.Info(string.Format("Could not log details about the binding element [{0}]", bidingElt));
                    }
                }
                // The caller owns the returned instance; changing it does not affect the bindings
                // returned by later reads of the property.
                return customBinding;
            }
        }
    }

    /// <summary>
    /// All values are in seconds and are turned into TimeSpans with TimeSpan.FromSeconds.
    /// </summary>
    internal static class PelvovanCustomBindingTimeoutParameters {
        /// <summary>
        /// Channel-level open timeout of 5 seconds, the same as the binding's open timeout.
        /// </summary>
        public static int ChannelOpenTimeout => 5;
        /// <summary>
        /// Channel close allows 15 seconds, three times the binding's 5-second close timeout.
        /// </summary>
        public static int ChannelCloseTimeout => 15;
        /// <summary>
        /// Operation timeout of 30 seconds for context channels.
        /// </summary>
        public static int ContextChannelOperationTimeout => 30;
        public static int CustomBindingOpenTimeout => 5;
        public static int CustomBindingCloseTimeout => 5;
        public static int CustomBindingSendTimeout => 5;
        /// <summary>
        /// Read on every access, so each newly built binding picks up the current configured value.
        /// For example, a setting of 120 gives a two-minute receive timeout.
        /// </summary>
        public static int CustomBindingReceiveTimeoutSec => Configuration.FrontendRemoteClient.FERTimeoutSettingSec;
        /// <summary>
        /// 200 seconds is 3 minutes 20 seconds, the same as the lease timeout below.
        /// </summary>
        public static int TcpTransportBindingConnectionPoolSettingsIdleTimeout => 200;
        public static int TcpTransportBindingConnectionPoolSettingsLeaseTimeout => 200;
        /// <summary>
        /// MaxOutputDelay is how long a message or chunk may wait buffered before the transport
        /// sends it. It is set to 30 seconds here.
        /// </summary>
        public static int TcpTransportBindingMaxOutputDelayTimeout => 30;
        /// <summary>
        /// One second, the shortest nonzero value in this class.
        /// </summary>
        public static int TcpTransportBindingChannelInitializationTimeout => 1;
    }
}
