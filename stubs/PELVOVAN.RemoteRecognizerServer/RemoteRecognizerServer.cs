// Stand-in for the frontend-remote recognition server (the service behind IRemoteRecognizer, which is
// not in the tree). Each client session gets its own instance: the operations are handed to the SDK's
// own LocalRecognizer (the engine is the SapiWrapperClr stand-in), and the recognizer's events go back
// to the client through its IRemoteRecognizerEvents callback, one after another through the SDK's
// TaskBasedSerializedCallbackEventsProcessor. Logon runs LocalRecognizer.AuthenticateUser with its
// licence check; until a logon of the session has passed, its every operation but the round-trip,
// fail-safe and log calls is refused. Adaptation data passes the adaptation-submit licence check before
// it goes to the adaptation managers. The SDK's data sites keep their connection per thread and the
// application data access is opened once per process, so, as in the SDK's own programs (one UI
// thread), the host's data access and every recognizer call of every session run on one thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading;
using NAudio.Wave;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Remote;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.FrontendRemote;
using PELVOVAN.Reporting.FrontendRemote.Interfaces;
using PELVOVAN.Reporting.Interfaces;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.RemoteRecognizerServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, Namespace = "http://brivarel.net/2020-08-06/FrontendRemote")]
    internal class RemoteRecognizerServer : IRemoteRecognizer, IDisposable
    {
        private static readonly BlockingCollection<Action> RecognizerThreadWork = StartRecognizerThread();
        private readonly LocalRecognizer recognizer = Run(() => new LocalRecognizer());
        private readonly TaskBasedSerializedCallbackEventsProcessor callbackProcessor = new TaskBasedSerializedCallbackEventsProcessor();
        private readonly IRemoteRecognizerEvents client;
        private readonly MemoryStream adaptationData = new MemoryStream();
        private volatile bool loggedOn;

        public RemoteRecognizerServer()
        {
            client = OperationContext.Current.GetCallbackChannel<IRemoteRecognizerEvents>();
            callbackProcessor.Start(client);

            recognizer.Recognition += (s, e) => Callback(a => client.RecognizedText((RecognitionEventArgs)a), e);
            recognizer.Command += (s, e) => Callback(a => client.RaiseCommand((Internal.Core.CommandEventArgs)a), e);
            recognizer.FalseRecognition += (s, e) => Callback(a => client.RaiseFalseRecognition((FalseRecognitionEventArgs)a), e);
            recognizer.Hypothesis += (s, e) => Callback(a => client.RaiseHypothesis((HypothesisEventArgs)a), e);
            recognizer.Interference += (s, e) => Callback(a => client.RaiseInterference((InterferenceEventArgs)a), e);
            recognizer.RecognizerStateChanged += (s, e) => Callback(a => client.RaiseRecognizerStateChanged((RecognizerStateChangeEventArgs)a), e);
            recognizer.StreamStart += (s, e) => Callback(a => client.RaiseStreamStart((StreamEventArgs)a), e);
            recognizer.StreamEnd += (s, e) => Callback(a => client.RaiseStreamEnd((StreamEndEventArgs)a), e);
            Run(recognizer.Initialize);
        }

        private static BlockingCollection<Action> StartRecognizerThread()
        {
            var work = new BlockingCollection<Action>();
            new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true, Name = "Recognizer" }.Start();
            return work;
        }

        /// <summary>
        /// Runs the call on the recognizer thread and hands back its result or exception.
        /// </summary>
        internal static T Run<T>(Func<T> call)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                RecognizerThreadWork.Add(() => { try { result = call(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }

            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }

            return result;
        }

        internal static void Run(Action call)
        {
            Run<object>(() => { call(); return null; });
        }

        /// <summary>
        /// Runs an operation of a logged-on session; refused while the session's logon has not passed.
        /// </summary>
        private T RunLoggedOn<T>(Func<T> call)
        {
            if (!loggedOn)
            {
                throw new UnauthorizedAccessException("This session has not logged on.");
            }

            return Run(call);
        }

        private void RunLoggedOn(Action call)
        {
            RunLoggedOn<object>(() => { call(); return null; });
        }

        private void Callback(Action<EventArgs> action, EventArgs args)
        {
            callbackProcessor.Enqueue(new TaskWithParameter { TaskAction = action, TaskArgs = args });
        }

        public ReportingGroupCollection GetAssignedReportingGroupsByObject(User user)
        {
            return RunLoggedOn(() => recognizer.GetAssignedReportingGroupsByObject(user));
        }

        public ReportingGroupCollection GetAssignedReportingGroups(string userLogonName)
        {
            return RunLoggedOn(() => recognizer.GetAssignedReportingGroups(userLogonName));
        }

        public AuthenticationResult AuthenticateUser(string logonName, string password, out UserWcf user)
        {
            User authenticated = null;
            loggedOn = false;
            var result = Run(() => recognizer.AuthenticateUser(logonName, password, out authenticated));
            loggedOn = result == AuthenticationResult.Authenticated;
            user = authenticated != null ? new UserWcf(authenticated) : null;
            return result;
        }

        public ActiveSessionInfo SetUpActiveSessionData(string userName, InputDeviceType inputDeviceType, string reportingGroupName, string clientContextProxyIdParam, string clientInforrmation)
        {
            PELVOVANContainer.CurrentLog.Info($"Session of {clientContextProxyIdParam}: {clientInforrmation}");
            return RunLoggedOn(() => recognizer.SetUpActiveSessionData(userName, inputDeviceType, reportingGroupName, ProfileType.FrontendRemoteRecognition));
        }

        public void TearDownActiveSessionData()
        {
            RunLoggedOn(() => recognizer.TearDownActiveSessionData());
        }

        public void OpenRecognizer(Guid sapiId, Guid topicPackageId)
        {
            RunLoggedOn(() => recognizer.OpenRecognizer(sapiId, topicPackageId, true));
        }

        public void Emulate(string text)
        {
            RunLoggedOn(() => recognizer.Emulate(text));
        }

        public void SetCursorSurroundings(int position, string text)
        {
            RunLoggedOn(() => recognizer.SetCursorSurroundings(position, new SapiString(text)));
        }

        public void SetSelectAndSayContext(string visibleText)
        {
            RunLoggedOn(() => recognizer.SetSelectAndSayContext(new SapiString(visibleText)));
        }

        public ushort LoadGrammarFromMemory(byte[] grammar)
        {
            return RunLoggedOn(() => recognizer.LoadGrammarFromMemory(grammar));
        }

        public ushort LoadSapiFormatGrammarFromMemory(byte[] grammar)
        {
            return RunLoggedOn(() => recognizer.LoadSapiFormatGrammarFromMemory(grammar));
        }

        public ushort LoadWC3FormatGrammarFromMemory(byte[] grammar)
        {
            return RunLoggedOn(() => recognizer.LoadWC3FormatGrammarFromMemory(grammar));
        }

        public void RemoveCustomGrammar(ushort grammarId)
        {
            RunLoggedOn(() => recognizer.RemoveCustomGrammar(grammarId));
        }

        public void SwitchGrammarRule(ushort grammarId, string ruleName, bool activate)
        {
            RunLoggedOn(() => recognizer.SwitchGrammarRule(grammarId, ruleName, activate));
        }

        public void SetGrammarState(ushort grammarId, bool activate)
        {
            RunLoggedOn(() => recognizer.SetGrammarState(grammarId, activate));
        }

        public void SetDictationState(bool activate)
        {
            RunLoggedOn(() => recognizer.SetDictationState(activate));
        }

        public void AddWord(ushort grammarId, string ruleName, string word, string propertyName, string propertyValue)
        {
            RunLoggedOn(() => recognizer.AddWord(grammarId, ruleName, word, propertyName, propertyValue));
        }

        public void ClearRule(ushort grammarId, string ruleName)
        {
            RunLoggedOn(() => recognizer.ClearRule(grammarId, ruleName));
        }

        public void Record()
        {
            RunLoggedOn(() => recognizer.StartRecognition());
        }

        public int AppendAudio(byte[] buffer)
        {
            return RunLoggedOn(() => recognizer.AppendAudio(buffer));
        }

        public void Stop()
        {
            RunLoggedOn(() => recognizer.StopRecognition());
        }

        public List<TextBlockWithContent> GetTextBlocks(SRLanguage language, string filter)
        {
            return RunLoggedOn(() => recognizer.GetTextBlocks(language, filter));
        }

        public Tuple<bool, CommunicationTimeStamps, string, string> RoundtripSynchronous(CommunicationTimeStamps communicationTimeStamps, string callerMethodName)
        {
            communicationTimeStamps.N2_ArrivalReceiverSide = DateTime.UtcNow;
            communicationTimeStamps.N3_SendBackReceiverSide = DateTime.UtcNow;
            return Tuple.Create(true, communicationTimeStamps, callerMethodName, Environment.MachineName);
        }

        public void RoundtripAsynchronous(CommunicationTimeStamps communicationTimeStamps, string callerMethodName, string clientMachineName, string clientIpAddress)
        {
            communicationTimeStamps.N2_ArrivalReceiverSide = DateTime.UtcNow;
            communicationTimeStamps.N3_SendBackReceiverSide = DateTime.UtcNow;
            client.RoundtripAsynchronousCx(communicationTimeStamps, callerMethodName);
        }

        public void LogStringServerSide(string message)
        {
            PELVOVANContainer.CurrentLog.Info(message);
        }

        public void _FailSafeTest(Guid canary, int action)
        {
            Run(() => recognizer._FailSafeTest(canary, action));
        }

        /// <summary>
        /// Takes a speech document in blocks (RemoteAdaptation.Submit). As the SDK's Adaptation does, each
        /// block passes the adaptation-submit licence check first; the whole document goes to both
        /// adaptation managers.
        /// </summary>
        public void SubmitForAdaptation(byte[] data, int dataLength, Guid speechDocId, int transmissionIndex, bool endOfTransmission)
        {
            Run(() =>
            {
                string activationNote;
                PELVOVANContainer.Activation.ActivationInternalIsAllowedAdaptationDataSubmit(out activationNote);
                if (!string.IsNullOrEmpty(activationNote))
                    PELVOVANContainer.CurrentLog.Warn(activationNote);
            });
            adaptationData.Write(data, 0, dataLength);
            if (endOfTransmission)
            {
                var document = new SpeechDocument(adaptationData.ToArray()).GetInternalSpeechDocument();
                adaptationData.SetLength(0);
                Run(() =>
                {
                    if (!AppDataAccess.IsConnectedToServer)
                        AppDataAccess.ConnectToServer();
                    AppDataAccess.AcousticAdaptationManager.SubmitDocument(document, false, false);
                    AppDataAccess.ReportingGroupAdaptationManager.SubmitDocument(document, true, false);
                });
            }
        }

        public void SetWaveFormat(byte[] waveFormatData)
        {
            using (var reader = new BinaryReader(new MemoryStream(waveFormatData)))
            {
                RunLoggedOn(() => recognizer.SetWaveFormat(new WaveFormat(reader)));
            }
        }

        /// <summary>
        /// Runs when the client's session ends.
        /// </summary>
        public void Dispose()
        {
            callbackProcessor.Dispose();
            Run(() => recognizer.Dispose());
        }
    }
}
