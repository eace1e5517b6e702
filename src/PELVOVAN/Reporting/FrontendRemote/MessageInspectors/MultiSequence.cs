/*
 * Tracks three counters per key (audio, callback and operation) in a shared dictionary, to number
 * outgoing messages and to check the numbering of incoming ones. Increment is keyed by session id:
 * it bumps the counter that matches the action and stamps the result into a header and into the
 * correlator. Validate is keyed by remote endpoint: it reads that header, checks that the matching
 * counter is one above the stored value, then stores the received value. Both replace entries with
 * fresh MultiSequenceIndex objects, which resets their age, and both run under one static lock.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PELVOVAN.FrontendRemote.Extensibility.MessageInspectors;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core.DataTransferObjects;

namespace PELVOVAN.Reporting.FrontendRemote.MessageInspectors
{
    // Keeps separate sequence indexes for audio, callback and operation messages per session
    internal class MultiSequence : MessageSequenceStrategy
    {
        /// <summary>
        /// Increment keys entries by session id; Validate and RemoveEntry key them by remote
        /// endpoint. A stored value is replaced, not changed, so its creation time marks the last
        /// message for that key.
        /// </summary>
        private readonly ConcurrentDictionary<string, MultiSequenceIndex> _allMultiSequenceIndexes = new ConcurrentDictionary<string, MultiSequenceIndex>();

        /// <summary>
        /// The lock is static, so every instance waits on the same lock even though each instance
        /// has its own dictionary.
        /// </summary>
        private static object _sequenceLock = new object();
        
        public override void Increment(ref Message request, ref MessageCorrelator messageInfo)
        {
            // removes entries from the concurrent dictionary that are deemed 'expired',
            // that is, are older that a certain time ago (day)
            foreach (var element in _allMultiSequenceIndexes) {
                if (element.Value.IsExpired)
                    _allMultiSequenceIndexes.TryRemove(element.Key, out _);
            }

            lock (_sequenceLock)
            {
                // Any sequence header already on the message is dropped first, so the message
                // carries exactly one index.
                request.Headers.RemoveAll(MultiSequenceIndex.HeaderName, MultiSequenceIndex.HeaderNamespace);
                MultiSequenceIndex multiSequenceIndex;
                if (_allMultiSequenceIndexes.ContainsKey(messageInfo.SessionId)) {

                    // The intended overriding of indexes only serves to remove unused
                    // indexes from the instance data (entry) of the concurrent dictionary.
                    multiSequenceIndex = new MultiSequenceIndex {
                        Audio = _allMultiSequenceIndexes[messageInfo.SessionId].Audio,
                        Callback = _allMultiSequenceIndexes[messageInfo.SessionId].Callback,
                        Operation = _allMultiSequenceIndexes[messageInfo.SessionId].Operation
                    };
                    
                       
                    // The checks run in order: AudioArrived first, then callbacks. Only when
                    // neither matches does a non-KeepAlive action count as an operation.
                    if (request.Headers.Action.Contains(Actions.AudioArrived))
                        multiSequenceIndex.Audio = _allMultiSequenceIndexes[messageInfo.SessionId].Audio + 1;
                    else if (IsCallback(request.Headers.Action))
                        multiSequenceIndex.Callback = _allMultiSequenceIndexes[messageInfo.SessionId].Callback + 1;
                    else if (!request.Headers.Action.Contains(Actions.KeepAlive))
                        multiSequenceIndex.Operation = _allMultiSequenceIndexes[messageInfo.SessionId].Operation + 1;
                }
                else {
                    // On the first message for a session, one counter starts at 1 and the others
                    // at 0. Because this branch has no KeepAlive check, a KeepAlive action also
                    // sets Operation to 1.
                    multiSequenceIndex = new MultiSequenceIndex();
                    multiSequenceIndex.Audio = 0;
                    multiSequenceIndex.Callback = 0;
                    multiSequenceIndex.Operation = 0;


                    if (request.Headers.Action.Contains(Actions.AudioArrived))
                        multiSequenceIndex.Audio = 1;
                    else if (IsCallback(request.Headers.Action))
                        multiSequenceIndex.Callback = 1;
                    else
                        multiSequenceIndex.Operation = 1;
                }

                _allMultiSequenceIndexes[messageInfo.SessionId] = multiSequenceIndex;
                // The header is built from the stored entry, so the values sent equal the values
                // kept. Its IsExpired and IsQuiteOld members are serialized as well.
                var sequenceIndex = new MessageHeader<MultiSequenceIndex>(_allMultiSequenceIndexes[messageInfo.SessionId]);
                request.Headers.Add(sequenceIndex.GetUntypedHeader(MultiSequenceIndex.HeaderName, MultiSequenceIndex.HeaderNamespace));

                // Overrides multi sequence indexes in message correlator to increase traceability
                messageInfo.CurrentAudioRequestId     = _allMultiSequenceIndexes[messageInfo.SessionId].Audio;
                messageInfo.CurrentOperationRequestId = _allMultiSequenceIndexes[messageInfo.SessionId].Operation;
                messageInfo.CurrentCallbackRequestId  = _allMultiSequenceIndexes[messageInfo.SessionId].Callback;
            }
        }

        public override MessageCorrelator Validate(ref Message request, string remoteEndpointKey,
            string endpointTypeServiceOrClient)
        {
            lock (_sequenceLock) {

                // The client id comes from the FrontendRemoteClientData header of the current
                // operation context. Guid.Parse throws if InstancePrivateId is not a valid GUID.
                var clientId = Guid.Parse(OperationContext.Current.IncomingMessageHeaders
                    .GetHeader<FrontendRemoteClientData>(FrontendRemoteClientData.HeaderName,
                        FrontendRemoteClientData.HeaderNamespace).InstancePrivateId);

                // Takes request index by reading message header
                var SequenceReceivedIndex = request.Headers.GetHeader<MultiSequenceIndex>(MultiSequenceIndex.HeaderName,
                    MultiSequenceIndex.HeaderNamespace);
                // The correlator reports the three received values, not the stored ones, and
                // starts its stopwatch here.
                var messageCorrelator = new MessageCorrelator {
                    Action = request.Headers.Action,
                    OperationStartTime = DateTime.UtcNow.ToUniversalTime(),
                    CurrentOperationRequestId = SequenceReceivedIndex.Operation,
                    CurrentAudioRequestId = SequenceReceivedIndex.Audio,
                    CurrentCallbackRequestId = SequenceReceivedIndex.Callback,
                    ClientId = clientId,
                    ContextType = endpointTypeServiceOrClient,
                    MessageId = request.Headers.MessageId,
                    Stopwatch = Stopwatch.StartNew()
                };
                
                // Local copy of the global index
                MultiSequenceIndex receivedMsgIndexCopy = null; 
                
                // validates received index if theres any index for request destination endpoint
                if (_allMultiSequenceIndexes.ContainsKey(remoteEndpointKey)) {
                    // For a known key, only the counter that matches the action is checked and
                    // then replaced by the received value; the other two keep their stored values.
                    // A KeepAlive action checks nothing and only refreshes the entry's age.
                    receivedMsgIndexCopy = new MultiSequenceIndex
                    {
                        Audio = _allMultiSequenceIndexes[remoteEndpointKey].Audio,
                        Operation = _allMultiSequenceIndexes[remoteEndpointKey].Operation,
                        Callback = _allMultiSequenceIndexes[remoteEndpointKey].Callback
                    };

                    if (request.Headers.Action.Contains(Actions.AudioArrived)) {
                        ValidateSequence(remoteEndpointKey, SequenceReceivedIndex.Audio,
                            _allMultiSequenceIndexes[remoteEndpointKey].Audio, clientId, request.Headers.Action, " received");

                        receivedMsgIndexCopy.Audio = SequenceReceivedIndex.Audio;

                    }
                    else if (IsCallback(request.Headers.Action))
                    {
                        ValidateSequence(remoteEndpointKey, SequenceReceivedIndex.Callback,
                            _allMultiSequenceIndexes[remoteEndpointKey].Callback, clientId, request.Headers.Action, " sent to");
                        receivedMsgIndexCopy.Callback = SequenceReceivedIndex.Callback;
                    }
                    else if (!request.Headers.Action.Contains(Actions.KeepAlive))
                    {
                        ValidateSequence(remoteEndpointKey, SequenceReceivedIndex.Operation,
                            _allMultiSequenceIndexes[remoteEndpointKey].Operation, clientId, request.Headers.Action, " sent to");
                        receivedMsgIndexCopy.Operation = SequenceReceivedIndex.Operation;
                    }
                }

                // An unknown key accepts whatever index arrives and stores it as the baseline for
                // the next message. The same applies after RemoveEntry.
                _allMultiSequenceIndexes[remoteEndpointKey] = receivedMsgIndexCopy ?? new MultiSequenceIndex {
                                                                  Audio = SequenceReceivedIndex.Audio,
                                                                  Operation = SequenceReceivedIndex.Operation,
                                                                  Callback = SequenceReceivedIndex.Callback
                                                              };

                return messageCorrelator;
            }
        }
        
        /// <summary>
        /// Dropping the key makes the next Validate for that key start a new baseline.
        /// </summary>
        public void RemoveEntry(string ipAddressAndSessionHash) {
            _allMultiSequenceIndexes.TryRemove(ipAddressAndSessionHash, out _);
        }

        /// <summary>
        /// Example: stored 7 and received 8 passes. Received 1 after stored 7 passes only if the
        /// entry is more than four hours old. Received 9 throws unless the entry has expired.
        /// </summary>
        private void ValidateSequence(string remoteEndpointKey, ulong nextSequenceIndex,
            ulong currentSequenceIndex, Guid clientId, string reqAction, string exceptionMessageComplement) {

            if (nextSequenceIndex != currentSequenceIndex + 1) {

                // A restart needs all three conditions: a received index of 1, a stored index
                // above 1, and an entry older than four hours. Stored 1 with received 1 does not
                // qualify.
                if (nextSequenceIndex == 1 && _allMultiSequenceIndexes[remoteEndpointKey].IsQuiteOld && currentSequenceIndex > 1) {
                    // if the message's sequence index is 1 and the last entry of the sequence is quite old,
                    // this is to allow the FERs to restart without killing an entire windows service
                    return;
                }

                // An expired entry, more than a day since it was stored, lets any index through.
                // The caller then stores the received value, and the next message is checked
                // against it.
                if (!_allMultiSequenceIndexes[remoteEndpointKey].IsExpired)
                {
                    PELVOVANContainer.CurrentLog.Error(String.Format("Invalid application/sessionId sequence index. Expected {0}, but {1} received." +
                                       " FER instance {2} tried to handle a message with action: [{3}]{4}." +
                                       " Check your configuration, particularly the ReliableSessions.Enabled and ReliableSessions.FlowControl.",
                        currentSequenceIndex + 1, nextSequenceIndex, clientId, reqAction, exceptionMessageComplement));

                    // When this throws, the dictionary has not changed yet, so the stored index
                    // still expects current + 1.
                    throw new PELVOVANInternalErrorException("KeepTryingPleaseException");
                } // otherwise we just let the program sail forward
            }
        }
    }
}
