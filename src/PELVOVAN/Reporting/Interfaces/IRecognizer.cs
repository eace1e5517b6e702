using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using NAudio.Wave;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// A speech recognizer as the reporting session drives it: the local engine (LocalRecognizer)
    /// or a frontend-remote server (RemoteRecognizerClient). The grammar side is ISapiGrammars.
    /// </summary>
    internal interface IRecognizer : IDisposable
    {
        event EventHandler<Internal.Core.CommandEventArgs> Command;

        event EventHandler<HypothesisEventArgs> Hypothesis;

        event EventHandler<RecognitionEventArgs> Recognition;

        event EventHandler<FalseRecognitionEventArgs> FalseRecognition;

        event EventHandler<RecognizerStateChangeEventArgs> RecognizerStateChanged;

        event EventHandler<InterferenceEventArgs> Interference;

        event EventHandler<StreamEventArgs> StreamStart;

        event EventHandler<StreamEndEventArgs> StreamEnd;

        event EventHandler<RecognizerConnectionStateChangedEventArgs> RecognizerConnectionStateChanged;

        RecognizerConnectionState RecognizerConnectionState { get; }

        void Initialize();

        AuthenticationResult AuthenticateUser(string userName, string password, out User user);

        ReportingGroupCollection GetAssignedReportingGroups(string loginId);

        ReportingGroupCollection GetAssignedReportingGroupsByObject(User user);

        List<TextBlockWithContent> GetTextBlocks(SRLanguage language, string topicName);

        ActiveSessionInfo SetUpActiveSessionData(string loginName, InputDeviceType inputDeviceType, string reportingGroupName, ProfileType profileType);

        void TearDownActiveSessionData();

        void InitProfile(RecognitionContextMetadata recognitionContext, ProfileType profileType);

        void OpenRecognizer(Guid profileId, Guid sessionId, bool dictationState);

        void SetWaveFormat(WaveFormat waveFormat);

        void PrepareRecognition(string textBeforeCursor);

        void SetCursorSurroundings(int cursorPosition, SapiString textBeforeCursor);

        void StartRecognition();

        int AppendAudio(byte[] samples);

        void StopRecognition();

        void Emulate(string text);

        void _FailSafeTest(Guid id, int value);
    }
}
