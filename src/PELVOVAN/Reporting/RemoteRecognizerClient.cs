/*
 * Presents a remote recognition service, reached over WCF, as a local recognizer. Calls go out
 * through a duplex client proxy, and callbacks that arrive on a per-connection events object are
 * raised again as this class's own events. Initialize must run first: it builds the proxy,
 * attaches the handlers and marks the state Connected. Most forwarding methods throw a connection
 * exception when the proxy is missing or faulted. Authentication instead reconnects first, and the
 * cursor, select-and-say, prepare and profile-setup calls reconnect and retry once; a reconnect
 * also sends the last opened profile again. State changes are logged and published synchronously
 * on the reporting synchronization context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.ServiceModel;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using NAudio.Wave;
using PELVOVAN.Reporting.FrontendRemote;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Holds at most one live proxy at a time; the proxy, its events object and the connection
    /// state are replaced together by InitFrontendRemoteConnection, DisposeFrontendRemoteConnection
    /// and Reconnect.
    /// </summary>
    internal class RemoteRecognizerClient : IRecognizer, ISapiGrammars, IDisposable
    {
        /// <summary>
        /// Address of the remote service, used each time a new proxy is built, so a reconnect
        /// always targets the same endpoint.
        /// </summary>
        private readonly string endpointAddress;
        /// <summary>
        /// Duplex client proxy. It is null before Initialize and after a dispose or a lost
        /// connection, which is what the guard checks in the forwarding methods test for.
        /// </summary>
        private FrontendRemoteClientProxy frontendRemote;
        /// <summary>
        /// Callback target handed to WCF through an InstanceContext; a new one is created for every
        /// connection, so handlers must be attached again after each reconnect.
        /// </summary>
        private RemoteRecognizerEvents frontendRemoteEvents;
        private RecognizerConnectionState recognizerConnectionState = RecognizerConnectionState.NotConnected;
        /// <summary>
        /// Last recognition context passed to InitProfile; Reconnect uses it to rebuild the remote
        /// session, and a null value means there is nothing to replay.
        /// </summary>
        private RecognitionContextMetadata openRecognizerMetadata;
        /// <summary>
        /// Local IP address sent with every roundtrip call so the remote side can address this
        /// machine.
        /// </summary>
        private string callbackIpAddress;

        public RemoteRecognizerClient(string endpointAddress)
        {
            // Only the LocalIpAddress computed by this data object is kept; the object itself is
            // discarded.
            var emptyData = new FrontendRemoteServerData(Guid.Empty);
            callbackIpAddress = emptyData.LocalIpAddress;

            this.endpointAddress = endpointAddress;
        }

        /// <summary>
        /// Raised from the WCF callback path through the handlers below, with this client as sender
        /// in place of the events object.
        /// </summary>
        public event EventHandler<Internal.Core.CommandEventArgs> Command;
        public event EventHandler<HypothesisEventArgs> Hypothesis;
        public event EventHandler<RecognitionEventArgs> Recognition;
        public event EventHandler<FalseRecognitionEventArgs> FalseRecognition;
        public event EventHandler<RecognizerStateChangeEventArgs> RecognizerStateChanged;
        public event EventHandler<InterferenceEventArgs> Interference;
        public event EventHandler<StreamEventArgs> StreamStart;
        public event EventHandler<StreamEndEventArgs> StreamEnd;
        public event EventHandler<RecognizerConnectionStateChangedEventArgs> RecognizerConnectionStateChanged;
        public RecognizerConnectionState RecognizerConnectionState => recognizerConnectionState;

        /// <summary>
        /// Ignores a change to the current state, so repeated disposes or reconnects do not log
        /// twice or fire duplicate events.
        /// </summary>
        private void UpdateRecognizerConnectionState(RecognizerConnectionState newState)
        {
            if (recognizerConnectionState != newState)
            {
                PELVOVANContainer.CurrentLog.Info(
                    $"RecognizerConnectionState {recognizerConnectionState} -> {newState}");

                // The field is updated even when no synchronization context exists; in that case
                // the state changes without any event being raised.
                recognizerConnectionState = newState;

                if (RecognizerConnectionStateChanged != null &&
                    PELVOVANContainer.ReportingSynchronizationContext != null)
                {
                    // Send runs the handler synchronously on the reporting context, so the caller
                    // blocks until subscribers have seen the new state.
                    PELVOVANContainer.ReportingSynchronizationContext.Send(state =>
                    {
                        // Checked again inside the delegate because subscribers may have detached
                        // between the outer check and the marshalled call.
                        RecognizerConnectionStateChanged?.Invoke(
                            this,
                            new RecognizerConnectionStateChangedEventArgs { RecognizerConnectionState = newState });
                    },
                        null);
                }
            }
        }

        public void _FailSafeTest(Guid profileId, int interval)
        {
            frontendRemote._FailSafeTest(profileId, interval);
        }

        /// <summary>
        /// Returns the service's integer result unchanged; a missing or faulted proxy throws
        /// ChannelFaulted here rather than reconnecting.
        /// </summary>
        public int AppendAudio(byte[] samples)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            var result = frontendRemote.AppendAudio(samples);
            return result;
        }

        public AuthenticationResult AuthenticateUser(string userName, string password, out User user)
        {
            // Unlike most calls here, authentication reconnects a missing or faulted proxy instead
            // of throwing, so it can be the first call after a lost connection.
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                Reconnect();
            }

            AuthenticationResult authenticationResult = AuthenticationResult.InvalidPassword;
            UserWcf userWcf = null;

            authenticationResult = frontendRemote.AuthenticateUser(userName, password, out userWcf);
            // The service's user object is converted to the local User type; when the service
            // returns none, the out parameter is null.
            user = userWcf != null ? userWcf.ToUser() : null;

            return authenticationResult;
        }

        public void Emulate(string text)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.Emulate(text);
        }

        public ReportingGroupCollection GetAssignedReportingGroups(string password)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            var reportingGroups = frontendRemote.GetAssignedReportingGroups(password);
            return reportingGroups;
        }

        public ReportingGroupCollection GetAssignedReportingGroupsByObject(User user)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            var reportingGroups = frontendRemote.GetAssignedReportingGroupsByObject(user);
            return reportingGroups;
        }

        public List<TextBlockWithContent> GetTextBlocks(SRLanguage language, string reportingGroup)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            var result = frontendRemote.GetTextBlocks(language, reportingGroup);
            return result;
        }

        public void Initialize()
        {
            // Makes Initialize idempotent while connected; Reconnect relies on the state being
            // Reconnecting or NotConnected so that this check does not skip the rebuild.
            if (RecognizerConnectionState == RecognizerConnectionState.Connected)
            {
                return;
            }

            try
            {
                InitFrontendRemoteConnection();
            }
            catch (EndpointNotFoundException e)
            {
                // Dispose detaches and releases any half-built proxy and sets the state to
                // NotConnected before the wrapped exception reaches the caller.
                Dispose();
                throw new PELVOVANRemoteConnectionException(
                    PELVOVANRemoteConnectionException.ConnectionFailures.EndpointNotFound,
                    "No transport available.", e);
            }
            catch (Exception e)
            {
                // Any other failure is logged, cleaned up the same way and rethrown with its
                // original stack.
                PELVOVANContainer.CurrentLog.Error("This is the inner Exception, since it has to be caught", e);
                Dispose();
                throw;
            }

            // Reached only when the proxy opened and handlers were attached.
            UpdateRecognizerConnectionState(RecognizerConnectionState.Connected);
        }

        public ushort LoadSapiFormatGrammarFromMemory(byte[] rgbGrammar)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            return frontendRemote.LoadSapiFormatGrammarFromMemory(rgbGrammar);
        }

        public ushort LoadWC3FormatGrammarFromMemory(byte[] rgbGrammar)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            return frontendRemote.LoadWC3FormatGrammarFromMemory(rgbGrammar);
        }

        public ushort LoadGrammarFromMemory(byte[] grammar)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            var result = frontendRemote.LoadGrammarFromMemory(grammar);
            return result;
        }

        public void RemoveCustomGrammar(ushort grammarId)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.RemoveCustomGrammar(grammarId);
        }

        public void OpenRecognizer(Guid profileId, Guid packageId, bool readonlyMode)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            // Only the profile and package ids are forwarded to the service.
            frontendRemote.OpenRecognizer(profileId, packageId);
        }

        public void StartRecognition()
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            // Starting recognition maps to the service's Record call.
            frontendRemote.Record();
        }

        public void SetCursorSurroundings(int cursorPosition, SapiString textBeforeCursor)
        {
            // Copies the arguments into locals so the closure passed to InvokeOnConnectionLost
            // uses the same values on its retry.
            var tCursorPosition = cursorPosition;
            var tSapiString = textBeforeCursor;
            InvokeOnConnectionLost(() =>
            {
                // The SapiString is flattened to plain text before crossing the service boundary.
                frontendRemote.SetCursorSurroundings(tCursorPosition, tSapiString.ToString());
            });
        }

        public void SetDictationState(bool active)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.SetDictationState(active);
        }

        public ActiveSessionInfo SetUpActiveSessionData(string authorName, InputDeviceType audioInputDeviceType,
            string groupName, ProfileType profileType)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            // Stays "Invalid" when SidHelper finds no SID for the current Windows identity.
            var userSid = "Invalid";
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var user = SidHelper.UserSid(identity);
                if (user != null)
                {
                    userSid = user.ToString();
                }
            }

            // Semicolon-separated description of this machine and process: the machine name comes
            // first without a key, then key:value pairs. A null IP shows as empty, and the last
            // two entries carry the 64-bit flags of the operating system and the process.
            var machineInfo =
                $"{Environment.MachineName};IP:{GetLocalIpAddress()};MachineSID:{SidHelper.MachineSidString};Domain:{Environment.UserDomainName};UserName:{Environment.UserName};UserSID:{userSid};ExecutablePath:{PELVOVANContainer.ProcessInfo.MainModule.FileName};ProcessID:{PELVOVANContainer.ProcessInfo.ProcessId};ProcessInfo:{Environment.Is64BitOperatingSystem};AppInfo:{Environment.Is64BitProcess}";
            // The fourth argument is always passed as null here.
            var setUpActiveSessionData = frontendRemote.SetUpActiveSessionData(authorName, audioInputDeviceType, groupName, null,
                machineInfo);
            return setUpActiveSessionData;
        }

        public void StopRecognition()
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            // Stopping recognition maps to the service's Stop call.
            frontendRemote.Stop();
        }

        public void TearDownActiveSessionData()
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.TearDownActiveSessionData();
        }

        public void SetGrammarState(ushort grammarId, bool active)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.SetGrammarState(grammarId, active);
            PELVOVANContainer.CurrentLog.Info($"DESSS--ssss_methods !!!!DragonEditor= yes RemoteRecognizerClient.cs");
        }

        public void AddWord(ushort grammarId, string word, string pronunciationOOV, string prescriptionOOV,
            string displayText)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.AddWord(grammarId, word, pronunciationOOV, prescriptionOOV, displayText);
        }

        public void ClearRule(ushort grammarId, string rule)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.ClearRule(grammarId, rule);
        }

        public void SetSelectAndSayContext(SapiString selectAndSayContext)
        {
            // Goes through InvokeOnConnectionLost, so a lost connection triggers a reconnect and
            // one retry instead of an exception.
            InvokeOnConnectionLost(() => { frontendRemote.SetSelectAndSayContext(selectAndSayContext.ToString()); });
        }

        public void SwitchGrammarRule(ushort grammarId, string ruleName, bool enabled)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            frontendRemote.SwitchGrammarRule(grammarId, ruleName, enabled);
        }

        public void PrepareRecognition(string textBeforeCursor)
        {
            InvokeOnConnectionLost(() =>
            {
                // Starts a roundtrip timing record: N0 and N1 mark creation and send on this side,
                // and the Recognition handler later fills N2 and N3 when a result comes back.
                var communicationTimeStamps = new CommunicationTimeStamps();
                communicationTimeStamps.N0_CreationTimeInitiatorSide = DateTime.UtcNow;
                communicationTimeStamps.N1_SendInitiatorSide = DateTime.UtcNow;
                communicationTimeStamps.Descriptor += "PrepareRecognition-";
                // The text before the cursor, machine name and callback address travel with the
                // timestamps so the service can answer to this client.
                frontendRemote.RoundtripAsynchronous(communicationTimeStamps, textBeforeCursor,
                    Environment.MachineName, callbackIpAddress);
            });
        }

        public void InitProfile(RecognitionContextMetadata recognitionContext,
            ProfileType profileType)
        {
            // Cleared first so that a reconnect inside the call below does not replay the previous
            // profile; Reconnect replays only when this field is non-null.
            openRecognizerMetadata = null;
            ActiveSessionInfo activeSessionInfo = null;
            // Get the SID for the current identity, if possible
            var userSid = "Invalid";
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var user = SidHelper.UserSid(identity);
                if (user != null)
                {
                    userSid = user.ToString();
                }
            }

            var machineInfo =
                $"{Environment.MachineName};IP:{GetLocalIpAddress()};MachineSID:{SidHelper.MachineSidString};Domain:{Environment.UserDomainName};UserName:{Environment.UserName};UserSID:{userSid};ExecutablePath:{PELVOVANContainer.ProcessInfo.MainModule.FileName};ProcessID:{PELVOVANContainer.ProcessInfo.ProcessId};ProcessInfo:{Environment.Is64BitOperatingSystem};AppInfo:{Environment.Is64BitProcess}";
            // Session setup reconnects and retries once on a connection exception; a second
            // failure propagates and the field stays null.
            InvokeOnConnectionLost(() =>
            {
                activeSessionInfo = frontendRemote.SetUpActiveSessionData(recognitionContext.AuthorName, recognitionContext.AudioInputDeviceType,
                    recognitionContext.ReportingGroupName,
                    null, machineInfo);
            });

            // When the service returns no session info, the context keeps its earlier ids and is
            // still stored and opened below.
            if (activeSessionInfo != null)
            {
                recognitionContext.EngineAndProfileId = activeSessionInfo.EngineAndProfileId;
                recognitionContext.ProfileId = activeSessionInfo.ProfileId;
                recognitionContext.EngineId = activeSessionInfo.EngineId;
                // Topic, package and adaptation figures are copied here only; a later replay
                // refreshes just the three ids.
                recognitionContext.TopicName = activeSessionInfo.Topic.Name;
                recognitionContext.TopicVersion = activeSessionInfo.Topic.Version;
                recognitionContext.SRPackageVersion = activeSessionInfo.SRPackage.Version;
                recognitionContext.AcousticAdaptedAmountSeconds = activeSessionInfo.AcousticAdaptationAmountSeconds;
                recognitionContext.AddedUnknownWordCount = activeSessionInfo.ReportingGroup.AddedUnknownWordCount;
                recognitionContext.ReportingGroupAdaptationChars =
                    activeSessionInfo.ReportingGroup.ReportingGroupAdaptationChars;
                recognitionContext.UnhandledUnknownWordCount =
                    activeSessionInfo.ReportingGroup.UnhandledUnknownWordCount;
            }

            // Stored before opening so a later Reconnect can rebuild this same session.
            openRecognizerMetadata = recognitionContext;

            // Called directly on the proxy, outside the retry wrapper, so a failure here
            // propagates to the caller.
            frontendRemote.OpenRecognizer(openRecognizerMetadata.EngineAndProfileId,
                openRecognizerMetadata.TopicPackageId);
        }

        public void SetWaveFormat(WaveFormat format)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                throw new PELVOVANRemoteConnectionException(PELVOVANRemoteConnectionException.ConnectionFailures.ChannelFaulted,
                    "Connection has been lost.", null);
            }

            // The NAudio WaveFormat is serialized into a byte array, and that array is what the
            // service receives, while both the writer and the stream are still open.
            using (var waveFormatStream = new MemoryStream())
            using (var waveFormatWriter = new BinaryWriter(waveFormatStream))
            {
                format.Serialize(waveFormatWriter);
                frontendRemote.SetWaveFormat(waveFormatStream.ToArray());
            }
        }

        /// <summary>
        /// Sets the state to NotConnected even when no proxy exists.
        /// </summary>
        public void Dispose()
        {
            DisposeFrontendRemoteConnection();
        }

        /// <summary>
        /// Runs a remote call with one recovery attempt. A missing or faulted proxy is reconnected
        /// first; if the call then throws PELVOVANRemoteConnectionException, it reconnects and runs
        /// the action once more, and a second failure propagates. Other exception types are not
        /// caught.
        /// </summary>
        private void InvokeOnConnectionLost(Action action)
        {
            if (frontendRemote == null || frontendRemote.IsFaulted)
            {
                Reconnect();
            }

            try
            {
                action();
            }
            catch (PELVOVANRemoteConnectionException)
            {
                Reconnect();
                action();
            }
        }

        /// <summary>
        /// Rebuilds the remote session after a reconnect from the stored context; it assumes
        /// Initialize has just produced a live proxy.
        /// </summary>
        private void ResendLastOpenRecognizerMetadata()
        {
            if (openRecognizerMetadata == null)
            {
                throw new PELVOVANInternalErrorException("Context is null");
            }

            var userSid = "Invalid";
            using (var identity = WindowsIdentity.GetCurrent())
            {
                var user = SidHelper.UserSid(identity);
                if (user != null)
                {
                    userSid = user.ToString();
                }
            }

            var machineInfo =
                $"{Environment.MachineName};IP:{GetLocalIpAddress()};MachineSID:{SidHelper.MachineSidString};Domain:{Environment.UserDomainName};UserName:{Environment.UserName};UserSID:{userSid};ExecutablePath:{PELVOVANContainer.ProcessInfo.MainModule.FileName};ProcessID:{PELVOVANContainer.ProcessInfo.ProcessId};ProcessInfo:{Environment.Is64BitOperatingSystem};AppInfo:{Environment.Is64BitProcess}";
            // Session setup and OpenRecognizer run directly on the proxy, without the retry
            // wrapper, so a failure during replay propagates out of Reconnect.
            var activeSessionInfo = frontendRemote.SetUpActiveSessionData(openRecognizerMetadata.AuthorName,
                openRecognizerMetadata.AudioInputDeviceType,
                openRecognizerMetadata.ReportingGroupName, null, machineInfo);

            // Only the engine and profile ids are refreshed; TopicPackageId and the other fields
            // keep their values from InitProfile.
            openRecognizerMetadata.EngineAndProfileId = activeSessionInfo.EngineAndProfileId;
            openRecognizerMetadata.ProfileId = activeSessionInfo.ProfileId;
            openRecognizerMetadata.EngineId = activeSessionInfo.EngineId;

            frontendRemote.OpenRecognizer(openRecognizerMetadata.EngineAndProfileId,
                openRecognizerMetadata.TopicPackageId);
        }

        private void InitFrontendRemoteConnection()
        {
            frontendRemoteEvents = new RemoteRecognizerEvents();
            // The events object becomes the duplex callback target, so server callbacks land on
            // its events.
            var context = new InstanceContext(frontendRemoteEvents);
            var endPoint = new EndpointAddress(endpointAddress);
            frontendRemote = new FrontendRemoteClientProxy(context, endPoint);
            // A false return from OpenConnection is turned into EndpointNotFoundException, which
            // Initialize wraps as EndpointNotFound.
            if (!frontendRemote.OpenConnection(true))
            {
                throw new EndpointNotFoundException();
            }

            // Handlers are attached only after the connection opened, so a failed open leaves
            // nothing to detach except what Dispose handles.
            AttachFrontendRemoteConnectionLostHandler();
            AttachFrontendRemoteHandler();
        }

        private void AttachFrontendRemoteConnectionLostHandler()
        {
            frontendRemote.ConnectionLost += FrontendRemote_OnConnectionLost;
        }

        private void DetachFrontendRemoteConnectionLostHandler()
        {
            frontendRemote.ConnectionLost -= FrontendRemote_OnConnectionLost;
        }

        /// <summary>
        /// Must match AttachFrontendRemoteHandler one for one, otherwise handlers would stay
        /// attached to the discarded events object.
        /// </summary>
        private void DetachFrontendRemoteEventHandler()
        {
            frontendRemoteEvents.Recognition -= FrontendRemoteEvents_Recognition;
            frontendRemoteEvents.Command -= FrontendRemoteEvents_Command;
            frontendRemoteEvents.Hypothesis -= FrontendRemoteEvents_Hypothesis;
            frontendRemoteEvents.RecognizerStateChanged -= FrontendRemoteEvents_RecognizerStateChanged;
            frontendRemoteEvents.StreamStart -= FrontendRemoteEvents_StreamStart;
            frontendRemoteEvents.StreamEnd -= FrontendRemoteEvents_StreamEnd;
            frontendRemoteEvents.FalseRecognition -= FrontendRemoteEvents_FalseRecognition;
            frontendRemoteEvents.Interference -= FrontendRemoteEvents_Interference;
        }

        private void AttachFrontendRemoteHandler()
        {
            frontendRemoteEvents.Recognition += FrontendRemoteEvents_Recognition;
            frontendRemoteEvents.Command += FrontendRemoteEvents_Command;
            frontendRemoteEvents.Hypothesis += FrontendRemoteEvents_Hypothesis;
            frontendRemoteEvents.RecognizerStateChanged += FrontendRemoteEvents_RecognizerStateChanged;
            frontendRemoteEvents.StreamStart += FrontendRemoteEvents_StreamStart;
            frontendRemoteEvents.StreamEnd += FrontendRemoteEvents_StreamEnd;
            frontendRemoteEvents.FalseRecognition += FrontendRemoteEvents_FalseRecognition;
            frontendRemoteEvents.Interference += FrontendRemoteEvents_Interference;
        }

        /// <summary>
        /// A lost connection tears everything down and sets NotConnected; the next guarded call
        /// then throws, or reconnects when it goes through InvokeOnConnectionLost or
        /// AuthenticateUser.
        /// </summary>
        private void FrontendRemote_OnConnectionLost(object sender, ConnectionLostEventArgs e)
        {
            DisposeFrontendRemoteConnection();
        }

        private void FrontendRemoteEvents_RecognizerStateChanged(object sender,
            RecognizerStateChangeEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Info($"Event RecognizerStateChanged: State {e.Active}");
            RecognizerStateChanged?.Invoke(this, e);
        }

        private void FrontendRemoteEvents_Hypothesis(object sender, HypothesisEventArgs e)
        {
            Hypothesis?.Invoke(this, e);
        }

        private void FrontendRemoteEvents_Command(object sender, Internal.Core.CommandEventArgs e)
        {
            Command?.Invoke(this, e);
        }

        private void FrontendRemoteEvents_Recognition(object sender, RecognitionEventArgs e)
        {
            // N2 records arrival of the result on this side before subscribers run, so their
            // processing time falls between N2 and N3.
            e.CommunicationTimeStamps.N2_ArrivalReceiverSide = DateTime.UtcNow;

            Recognition?.Invoke(this, e);
            // Subscribers may have disposed the connection or it may have been lost, so the
            // roundtrip reply is sent only when a proxy still exists.
            if (frontendRemote != null)
            {
                PELVOVANContainer.CurrentLog.Info($"Roundtrip timestamps: {e.CommunicationTimeStamps}");
                // N3 marks the send back, completing the N0 to N3 sequence begun in
                // PrepareRecognition; the record is logged before and after this step.
                e.CommunicationTimeStamps.N3_SendBackReceiverSide = DateTime.UtcNow;
                e.CommunicationTimeStamps.Descriptor += "ReportingFutur3edit820";
                PELVOVANContainer.CurrentLog.Info($"Roundtrip timestamps: {e.CommunicationTimeStamps}");
                frontendRemote.RoundtripAsynchronous(e.CommunicationTimeStamps, "FrontendRemoteEvents_Recognition",
                    Environment.MachineName, callbackIpAddress);
            }
        }

        private void FrontendRemoteEvents_StreamStart(object sender, StreamEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Info("Event StreamStart");
            StreamStart?.Invoke(this, e);
        }

        private void FrontendRemoteEvents_StreamEnd(object sender, StreamEndEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Info("Event StreamEnd");
            StreamEnd?.Invoke(this, e);
        }

        private void FrontendRemoteEvents_FalseRecognition(object sender, FalseRecognitionEventArgs e)
        {
            FalseRecognition?.Invoke(this, e);
        }

        private void FrontendRemoteEvents_Interference(object sender, InterferenceEventArgs e)
        {
            // Only restart and recovery interference types are logged; every type is forwarded
            // below.
            if (e.SpeechInterference == SpeechInterferenceType.RecogRestart)
            {
                PELVOVANContainer.CurrentLog.Info("Received RecoRestart from engine...");
            }

            if (e.SpeechInterference == SpeechInterferenceType.EngineRecoveredFromFailure)
            {
                PELVOVANContainer.CurrentLog.Info("Dragon engine recovered from an error");
            }

            Interference?.Invoke(this, e);
        }

        /// <summary>
        /// Handlers are detached before Dispose so the discarded proxy and events object can no
        /// longer call into this instance. Both references are nulled so the guards treat the
        /// connection as lost.
        /// </summary>
        private void DisposeFrontendRemoteConnection()
        {
            PELVOVANContainer.CurrentLog.Debug("DisposeFrontendRemoteConnection");
            if (frontendRemote != null)
            {
                DetachFrontendRemoteConnectionLostHandler();
                DetachFrontendRemoteEventHandler();
                frontendRemote.Dispose();
                frontendRemote = null;
                frontendRemoteEvents = null;
            }

            // Runs even when no proxy existed, so the state always ends as NotConnected.
            UpdateRecognizerConnectionState(RecognizerConnectionState.NotConnected);
        }

        /// <summary>
        /// With a live proxy, the state goes Connected, then Reconnecting, then Connected through
        /// Initialize. When the proxy was already gone, for example after ConnectionLost, it goes
        /// NotConnected, then Connected with no Reconnecting step.
        /// </summary>
        private void Reconnect()
        {
            PELVOVANContainer.CurrentLog.Debug("Reconnect");
            if (frontendRemote != null)
            {
                DetachFrontendRemoteConnectionLostHandler();
                DetachFrontendRemoteEventHandler();
                frontendRemote.Dispose();
                frontendRemote = null;
                frontendRemoteEvents = null;
                UpdateRecognizerConnectionState(RecognizerConnectionState.Reconnecting);
            }

            // Throws the connection exception if the endpoint cannot be reached, leaving the state
            // NotConnected and skipping the replay below.
            Initialize();

            // Replays the last profile so the new server session matches the one that was lost.
            if (openRecognizerMetadata != null)
            {
                ResendLastOpenRecognizerMetadata();
            }
        }

        /// <summary>
        /// Returns the first IPv4 address the DNS host entry lists for this machine. It returns
        /// null when no network is available, when no IPv4 address exists, or when the lookup
        /// throws.
        /// </summary>
        private IPAddress GetLocalIpAddress()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return null;
            }

            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                if (host.AddressList != null)
                {
                    var localIpAddress = host.AddressList
                        .FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    return localIpAddress;
                }
            }
            catch
            {
                return null;
            }

            return null;
        }
    }
}
