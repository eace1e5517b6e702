namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using NAudio.Wave;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Interfaces;

    /// <summary>
    /// A dictation, recognition or correction session on one speech document: the session state,
    /// recording into the document's audio, playback of it, and the requests to the UI (ISession).
    /// The kinds of session derive from it and fill in the Handle… steps.
    /// </summary>
    internal abstract partial class Session : ISession, IDisposable
    {
        private readonly object uiElementsLock = new object();

        private readonly NavigableItemCollection navigableItems = new NavigableItemCollection();

        private readonly SessionStateHandler sessionStateObject = new SessionStateHandler();

        private SessionStates state = SessionStates.NotInitialized;

        private AudioRecorder audioRecorder;

        private AudioPlayerForSpeechDocument audioPlayer;

        private TimeSpan audioPosition;

        private float playbackSpeed = 1.0f;

        private TimeSpan audioBackspaceInterval;

        private bool synchronizeWithTextCursor;

        private bool disposed;

        protected Session(SpeechDocumentEditReason editReason, SoundControl soundControl)
        {
            this.EditReason = editReason;
            this.SoundControl = soundControl;
            this.RecognitionContextMetadata = new RecognitionContextMetadata();
            this.PELVOVANRecordingFormat = WaveFormatFactory.CreatePcmFormat();
            this.RegisteredAudioRecorderEvents = new List<AudioRecorderEventDisplay>();
        }

        public event EventHandler<SessionStateEventArgs> SessionStateChanged;

        public event EventHandler<AudioPositionEventArgs> AudioPositionChanged;

        public event EventHandler<AudioLengthEventArgs> AudioLengthChanged;

        public event EventHandler<AudioLevelEventArgs> RecordingAudioLevelChanged;

        public event EventHandler<AudioLevelEventArgs> PlaybackAudioLevelChanged;

        public event EventHandler<ProblemEventArgs> ProblemOccurred;

        public event EventHandler<CommandEventArgs> Command;

        public event EventHandler<NavigateToAnchorEventArgs> NavigateToAnchor;

        public event EventHandler<TryNavigateToAnchorEventArgs> TryNavigateToAnchor;

        public event EventHandler<FormatTextEventArgs> FormatText;

        public event EventHandler<HighlightWordOccurrencesEventArgs> HighlightWordOccurrences;

        public event EventHandler<SelectEventArgs> Select;

        public event EventHandler<SelectWordEventArgs> SelectWord;

        public event EventHandler<RecognizedTextEventArgs> RecognizedText;

        public event EventHandler<UpdateCaretSurroundingsEventArgs> UpdateCaretSurroundingsEvent;

        public event EventHandler<UpdateSelectionEventArgs> UpdateSelectionEvent;

        public event EventHandler<HypothesisEventArgs> CurrentHypothesis;

        public event EventHandler<HighlightEventArgs> Highlight;

        public event EventHandler<LockTextControlEventArgs> LockTextControl;

        public event EventHandler<DocumentOpeningEventArgs> DocumentOpening;

        public event EventHandler<DocumentDataRequestEventArgs> DocumentSaving;

        public event EventHandler<RecordingStartingEventArgs> RecordingStarting;

        public event EventHandler<MoveCaretEventArgs> MoveCaret;

        public event EventHandler<UpdateTextEventArgs> UpdateTextEvent;

        public event EventHandler<UiElementPingEventArgs> PingUiElementEvent;

        public event EventHandler CopyToClipboard;

        public event EventHandler PasteFromClipboard;

        public SessionStates State
        {
            get { return this.state; }
        }

        public SpeechDocumentEditReason EditReason { get; private set; }

        public SoundControl SoundControl { get; private set; }

        public RecognitionContextMetadata RecognitionContextMetadata { get; protected set; }

        public SpeechDocumentCore SpeechDocument { get; protected set; }

        public WaveFormat PELVOVANRecordingFormat { get; protected set; }

        /// <summary>
        /// The recorder events of the recordings made since the document was opened; saved with
        /// the edit.
        /// </summary>
        public List<AudioRecorderEventDisplay> RegisteredAudioRecorderEvents { get; private set; }

        public SyncAudioPlayer RecordStartSoundPlayer { get; set; }

        public SyncAudioPlayer RecordStopSoundPlayer { get; set; }

        public GrammarRepository GrammarRepository { get; set; }

        public ITextBlockRepository TextBlockRepository { get; set; }

        public string AuthorName
        {
            get { return this.RecognitionContextMetadata.AuthorName; }
        }

        public object UiElementsLock
        {
            get { return this.uiElementsLock; }
        }

        public NavigableItemCollection NavigableItems
        {
            get { return this.navigableItems; }
        }

        /// <summary>
        /// True while the UI has locked the text control (LockTextControl), so the session must
        /// not be driven.
        /// </summary>
        public bool IsSessionLocked { get; protected set; }

        public abstract bool IsFullyInitialized { get; }

        public abstract bool IsDictationActive { get; }

        public TimeSpan AudioPosition
        {
            get { return this.audioPosition; }
        }

        public TimeSpan AudioLength
        {
            get
            {
                return this.SpeechDocument != null && this.SpeechDocument.Audio != null
                    ? this.SpeechDocument.Audio.SoundLength
                    : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// The state object: every request goes through it, so the current state decides whether
        /// it goes ahead.
        /// </summary>
        protected SessionStateHandler SessionStateObject
        {
            get { return this.sessionStateObject; }
        }

        public virtual void Initialize(RecognitionContextMetadata recognitionContextMetadata)
        {
            this.RecognitionContextMetadata = recognitionContextMetadata;
            this.sessionStateObject.Initialize(this, recognitionContextMetadata.AuthorName, recognitionContextMetadata.ReportingGroupName);
        }

        public virtual void AdjustToNewAudioPosition(TimeSpan newPosition)
        {
            if (this.SpeechDocument != null)
            {
                this.SpeechDocument.AudioCaretPosition = newPosition;
            }
        }

        /// <summary>
        /// Moves the audio caret to the start of the word at the text caret.
        /// </summary>
        public virtual void SyncSoundToText()
        {
            TextPositionWithSection caret = this.SpeechDocument.TextCaretPosition.TextPosition;
            long offset = this.SpeechDocument.GetSubDocument(caret.SectionName).GetAudioOffsetAtTextPosition(caret.Position, PositionMatchingModes.Backward);
            this.audioPosition = this.SpeechDocument.AudioCaretPosition = this.SpeechDocument.Audio.BytesToTime(offset);
            this.AudioPositionChanged?.Invoke(this, new AudioPositionEventArgs { AudioPosition = this.audioPosition, CorrespondingTextPosition = caret });
        }

        /// <summary>
        /// Moves the text caret to the start of the recognized word under the audio caret.
        /// </summary>
        public virtual void SyncTextToSound()
        {
            List<SpeechResultWord> words = this.SpeechDocument.WordListWithTimeStamps;
            if (words.Count > 0)
            {
                SpeechResultWord word = words.GetWordAtAudioPosition((long)this.SpeechDocument.AudioCaretPosition.TotalMilliseconds);
                SpeechRange range = this.SpeechDocument.GetSubDocument(word.DocumentSectionName).GetSpeechRangeWithId(word.Parent.Id);
                TextPositionWithSection position = range.Position2Document(range.RcgTxtPosToCorrTxtPos(new RecognizedTextPosition(word.CharacterPositionOffset)));
                this.SpeechDocument.TextCaretPosition.TextPosition = position;
                this.MoveCaret?.Invoke(this, new MoveCaretEventArgs { Section = position.SectionName, Position = position.Position });
            }
        }

        public virtual void CutFromTo(long audioStart, long audioEnd)
        {
            this.sessionStateObject.CutFromTo(this, audioStart, audioEnd);
        }

        public void OpenDocument(IEnumerable<string> textLines)
        {
            this.sessionStateObject.NewDocument(this, textLines);
        }

        public void OpenDocument(SpeechDocumentCore speechDocument, string reason)
        {
            PELVOVANContainer.CurrentLog.Info(string.Format("Session: open document ({0})", reason));
            this.sessionStateObject.OpenDocument(this, speechDocument);
        }

        public SpeechDocumentCore SaveDocument(bool append)
        {
            return this.sessionStateObject.SaveDocument(this, append);
        }

        /// <summary>
        /// Closes the document and ends the session; it must be initialized again to be used.
        /// </summary>
        public void Unload()
        {
            this.StopAudio();
            if (this.SpeechDocument != null)
            {
                this.HandleCloseDocument();
            }

            this.ChangeState(SessionStates.NotInitialized);
        }

        /// <summary>
        /// Drops the open document without saving it.
        /// </summary>
        public void Abort()
        {
            this.StopAudio();
            if (this.SpeechDocument != null)
            {
                this.HandleCloseDocument();
            }

            if (this.state != SessionStates.NotInitialized)
            {
                this.ChangeState(SessionStates.Ready);
            }
        }

        public void Record()
        {
            this.sessionStateObject.Record(this);
        }

        public void Stop()
        {
            this.sessionStateObject.Stop(this);
        }

        public void Play()
        {
            this.sessionStateObject.Play(this);
        }

        public void Rewind()
        {
            this.sessionStateObject.Wind(this, false);
        }

        public void FastForward()
        {
            this.sessionStateObject.Wind(this, true);
        }

        /// <summary>
        /// audioBackspaceInterval: milliseconds the playback steps back when it is started again.
        /// </summary>
        public void SetPlaybackOptions(float playbackSpeed, ulong audioBackspaceInterval, bool synchronizeWithTextCursor)
        {
            this.playbackSpeed = playbackSpeed;
            this.audioBackspaceInterval = TimeSpan.FromMilliseconds(audioBackspaceInterval);
            this.synchronizeWithTextCursor = synchronizeWithTextCursor;
            if (this.audioPlayer != null)
            {
                this.audioPlayer.PlaybackSpeed = playbackSpeed;
                this.audioPlayer.AudioBackspaceInterval = this.audioBackspaceInterval;
            }
        }

        public void SetDictationState(bool active)
        {
            if (this.GrammarRepository == null)
            {
                throw new PELVOVANInternalErrorException("The session has no grammars to switch dictation on or off.");
            }

            this.GrammarRepository.IsDictationActive = active;
        }

        /// <summary>
        /// Inserts a text block (its formatted content) at the caret of the focused text control.
        /// </summary>
        public virtual void InsertTextBlock(byte[] content)
        {
            if (this.SpeechDocument == null)
            {
                throw new PELVOVANInternalErrorException("A text block needs an open document.");
            }

            this.RecognizedText?.Invoke(this, new RecognizedTextEventArgs(content));
        }

        public void GoToNextField(SessionStates oldState)
        {
            this.GoToField(oldState, NavigationDirection.Next);
        }

        public void GoToPreviousField(SessionStates oldState)
        {
            this.GoToField(oldState, NavigationDirection.Previous);
        }

        public void UpdateCaretSurroundings()
        {
            this.UpdateCaretSurroundingsEvent?.Invoke(this, new UpdateCaretSurroundingsEventArgs());
        }

        /// <summary>
        /// Another text control has the focus: the text caret moves to its selection, so text is
        /// added there.
        /// </summary>
        public virtual void ActiveTextControlChanged(AudioFocusType? focusType)
        {
            var e = new UpdateSelectionEventArgs();
            this.UpdateSelectionEvent?.Invoke(this, e);
            if (this.SpeechDocument != null && e.Selection != null)
            {
                this.SpeechDocument.TextCaretPosition.TextPosition = new TextPositionWithSection(e.Selection.ControlName, e.Selection.Range.Start);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal virtual bool HandleCutFromTo(long audioStart, long audioEnd)
        {
            return false;
        }

        internal virtual void HandleNewDocument(IEnumerable<string> textLines)
        {
            // The audio is kept in Speex or, when the configuration turns Speex off, as PCM.
            var document = new SpeechDocumentCore();
            WaveFormat storageFormat = Common.Configuration.Core.UseSpeex
                ? WaveFormatFactory.CreatePelvovanSpeexFormat(false)
                : WaveFormatFactory.CreatePcmFormat();
            document.Audio = new SpeechDocumentAudio(storageFormat, new byte[0]);
            foreach (string name in textLines)
            {
                document.AddSubDocument(name);
            }

            this.AttachDocument(document);
        }

        internal virtual void HandleOpenDocument(SpeechDocumentCore speechDocument)
        {
            this.AttachDocument(speechDocument);
        }

        internal virtual void HandleCloseDocument()
        {
            if (this.audioPlayer != null)
            {
                this.audioPlayer.AudioPositionChanged -= this.PlayerAudioPositionChanged;
                this.audioPlayer.AudioLevelChanged -= this.PlayerAudioLevelChanged;
                this.audioPlayer.Stopped -= this.PlayerStopped;
                this.audioPlayer.Dispose();
                this.audioPlayer = null;
            }

            this.SpeechDocument = null;
            this.RegisteredAudioRecorderEvents.Clear();
            this.audioPosition = TimeSpan.Zero;
        }

        protected abstract void HandleInitialize(string authorName, string reportingGroup);

        /// <summary>
        /// Ends the document's current edit with the recorder events of the session.
        /// </summary>
        protected virtual SpeechDocumentCore HandleSaveDocument(bool append = true)
        {
            this.SpeechDocument.EndEditing(append, this.RegisteredAudioRecorderEvents);
            return this.SpeechDocument;
        }

        protected abstract bool HandleRecord();

        /// <summary>
        /// Records from the sound control's source (device or file) into the writer.
        /// </summary>
        protected void StartRecording(AudioStreamWriter writer)
        {
            if (this.audioRecorder != null)
            {
                throw new PELVOVANInternalErrorException("A recording is already running.");
            }

            this.RecordingStarting?.Invoke(this, new RecordingStartingEventArgs());
            if (this.RecordStartSoundPlayer != null)
            {
                this.RecordStartSoundPlayer.PlaySync();
            }

            this.audioRecorder = this.SoundControl.IsFileAudioSource
                ? new AudioRecorder(this.SoundControl.AudioSourceFile.Path, writer)
                : new AudioRecorder(this.SoundControl.GetWaveInIndex(this.SoundControl.RecordingDevice), writer);
            this.audioRecorder.AudioLevelChanged += this.RecorderAudioLevelChanged;
            this.audioRecorder.RecordingStopped += this.RecorderRecordingStopped;
            this.audioRecorder.StartRecording();
        }

        protected virtual void HandleRecordingStopped()
        {
            if (this.audioRecorder != null)
            {
                // One entry per kind of event, with the times it occurred.
                foreach (var group in this.audioRecorder.RegisteredRecordingEvents.GroupBy(e => e.Description))
                {
                    this.RegisteredAudioRecorderEvents.Add(new AudioRecorderEventDisplay(
                        group.Key,
                        group.Select(e => e.TimeStamp.ToString("o")).ToList(),
                        group.Any(e => e.WarningOrError)));
                }

                this.audioRecorder.AudioLevelChanged -= this.RecorderAudioLevelChanged;
                this.audioRecorder.RecordingStopped -= this.RecorderRecordingStopped;
                this.audioRecorder.Dispose();
                this.audioRecorder = null;
            }
        }

        protected void PlayRecordStopSound()
        {
            if (this.RecordStopSoundPlayer != null)
            {
                this.RecordStopSoundPlayer.PlaySync();
            }
        }

        protected void ChangeState(SessionStates newState)
        {
            SessionStates oldState = this.state;
            if (oldState == newState)
            {
                return;
            }

            this.state = newState;
            this.SessionStateChanged?.Invoke(this, new SessionStateEventArgs { OldState = oldState, NewState = newState });
        }

        protected void OnProblemOccurred(ProblemEventArgs e)
        {
            this.ProblemOccurred?.Invoke(this, e);
        }

        protected void OnCommand(CommandEventArgs e)
        {
            this.Command?.Invoke(this, e);
        }

        protected void OnCurrentHypothesis(HypothesisEventArgs e)
        {
            this.CurrentHypothesis?.Invoke(this, e);
        }

        protected void OnRecognizedText(RecognizedTextEventArgs e)
        {
            this.RecognizedText?.Invoke(this, e);
        }

        protected void OnAudioLengthChanged()
        {
            this.AudioLengthChanged?.Invoke(this, new AudioLengthEventArgs { AudioLength = this.AudioLength });
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            if (disposing)
            {
                this.StopAudio();
                if (this.audioPlayer != null)
                {
                    this.audioPlayer.Dispose();
                    this.audioPlayer = null;
                }
            }
        }

        private void AttachDocument(SpeechDocumentCore document)
        {
            this.SpeechDocument = document;
            this.audioPosition = document.AudioCaretPosition;
            this.OnAudioLengthChanged();
        }

        /// <summary>
        /// The document's player on the sound control's playback device, made when it is first
        /// needed.
        /// </summary>
        private AudioPlayerForSpeechDocument GetAudioPlayer()
        {
            if (this.audioPlayer == null)
            {
                Guid device = this.SoundControl.GetDirectSoundOutGuid(this.SoundControl.PlaybackDevice);
                this.audioPlayer = new AudioPlayerForSpeechDocument(device, this.SpeechDocument);
                this.audioPlayer.PlaybackSpeed = this.playbackSpeed;
                this.audioPlayer.AudioBackspaceInterval = this.audioBackspaceInterval;
                this.audioPlayer.AudioPositionChanged += this.PlayerAudioPositionChanged;
                this.audioPlayer.AudioLevelChanged += this.PlayerAudioLevelChanged;
                this.audioPlayer.Stopped += this.PlayerStopped;
            }

            return this.audioPlayer;
        }

        /// <summary>
        /// The UI element controller moves to the next or previous field; it throws
        /// PELVOVANInternalErrorException when there is none in that direction.
        /// </summary>
        private void GoToField(SessionStates oldState, NavigationDirection direction)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format("Session: go to {0} field (state {1})", direction, oldState));
            this.NavigateToAnchor?.Invoke(this, new NavigateToAnchorEventArgs { Direction = direction });
        }

        private void StopAudio()
        {
            if (this.audioRecorder != null)
            {
                this.audioRecorder.StopRecording();
            }

            if (this.audioPlayer != null && this.audioPlayer.State != AudioPlayer.AudioPlayerState.Stopped)
            {
                this.audioPlayer.Stop();
            }
        }

        private void StartPlayback()
        {
            this.GetAudioPlayer().Play(this.audioPosition, this.AudioLength - this.audioPosition);
        }

        private void RecorderAudioLevelChanged(object sender, AudioLevelEventArgs e)
        {
            this.RecordingAudioLevelChanged?.Invoke(this, e);
        }

        private void RecorderRecordingStopped(object sender, RecordingStoppedEventArgs e)
        {
            this.HandleRecordingStopped();
            if (e.Exception != null)
            {
                PELVOVANContainer.CurrentLog.Error("Session: recording stopped with an error", e.Exception);
            }

            this.audioPosition = this.SpeechDocument != null ? this.AudioLength : TimeSpan.Zero;
            this.OnAudioLengthChanged();
            if (this.state == SessionStates.SessionRecord || this.state == SessionStates.Stopping)
            {
                this.ChangeState(SessionStates.Idle);
            }
        }

        private void PlayerAudioPositionChanged(object sender, AudioPositionEventArgs e)
        {
            this.audioPosition = e.AudioPosition;
            if (this.SpeechDocument != null)
            {
                this.SpeechDocument.AudioCaretPosition = e.AudioPosition;
            }

            this.AudioPositionChanged?.Invoke(this, e);
        }

        private void PlayerAudioLevelChanged(object sender, AudioLevelEventArgs e)
        {
            this.PlaybackAudioLevelChanged?.Invoke(this, e);
        }

        private void PlayerStopped(object sender, StoppedEventArgs e)
        {
            if (this.state == SessionStates.SessionPlayback || this.state == SessionStates.Winding
                || this.state == SessionStates.Rewinding || this.state == SessionStates.Stopping)
            {
                this.ChangeState(SessionStates.Idle);
            }
        }

        /// <summary>
        /// The session's state machine: checks that a request suits the current state, runs the
        /// session's Handle… step and moves to the next state.
        /// </summary>
        protected internal sealed class SessionStateHandler
        {
            public void Initialize(Session session, string authorName, string reportingGroup)
            {
                if (session.state != SessionStates.NotInitialized)
                {
                    throw new PELVOVANInternalErrorException(string.Format("The session is already initialized (state {0}).", session.state));
                }

                session.HandleInitialize(authorName, reportingGroup);
                session.ChangeState(SessionStates.Ready);
            }

            public void NewDocument(Session session, IEnumerable<string> textLines)
            {
                CheckDocumentCanBeOpened(session);
                session.HandleNewDocument(textLines);
                session.ChangeState(SessionStates.Idle);
            }

            public void OpenDocument(Session session, SpeechDocumentCore speechDocument)
            {
                CheckDocumentCanBeOpened(session);
                session.HandleOpenDocument(speechDocument);
                session.ChangeState(SessionStates.Idle);
            }

            public SpeechDocumentCore SaveDocument(Session session, bool append)
            {
                CheckState(session, "save the document", SessionStates.Idle);
                return session.HandleSaveDocument(append);
            }

            public void Record(Session session)
            {
                CheckState(session, "record", SessionStates.Idle);
                if (session.HandleRecord())
                {
                    session.ChangeState(SessionStates.SessionRecord);
                }
            }

            public void Play(Session session)
            {
                CheckState(session, "play", SessionStates.Idle);
                if (session.audioPosition >= session.AudioLength)
                {
                    return;
                }

                session.ChangeState(SessionStates.SessionPlayback);
                session.StartPlayback();
            }

            public void Wind(Session session, bool forward)
            {
                CheckState(session, forward ? "fast forward" : "rewind", SessionStates.Idle);
                session.ChangeState(forward ? SessionStates.Winding : SessionStates.Rewinding);
                TimeSpan start = session.audioPosition;
                if (forward)
                {
                    session.GetAudioPlayer().FastForward(start, session.AudioLength, 0);
                }
                else
                {
                    session.GetAudioPlayer().Rewind(start, TimeSpan.Zero, 0);
                }
            }

            public void Stop(Session session)
            {
                switch (session.state)
                {
                    case SessionStates.SessionRecord:
                    case SessionStates.Listening:
                    case SessionStates.CommandsOnly:
                    case SessionStates.SessionPlayback:
                    case SessionStates.Winding:
                    case SessionStates.Rewinding:
                        session.ChangeState(SessionStates.Stopping);
                        session.StopAudio();
                        break;
                }
            }

            public void CutFromTo(Session session, long audioStart, long audioEnd)
            {
                CheckState(session, "cut audio", SessionStates.Idle);
                if (session.HandleCutFromTo(audioStart, audioEnd))
                {
                    session.OnAudioLengthChanged();
                }
            }

            /// <summary>
            /// The audio of a recording or a recognition has been processed: the session is idle
            /// again.
            /// </summary>
            public void PhraseProcessingFinished(Session session)
            {
                if (session.state == SessionStates.Stopping || session.state == SessionStates.Processing
                    || session.state == SessionStates.SessionRecord || session.state == SessionStates.RecognizingFile)
                {
                    session.ChangeState(SessionStates.Idle);
                }
            }

            private static void CheckDocumentCanBeOpened(Session session)
            {
                if (session.state == SessionStates.NotInitialized)
                {
                    throw new PELVOVANInternalErrorException("The session is not initialized.");
                }

                if (session.state != SessionStates.Ready && session.state != SessionStates.Idle)
                {
                    throw new PELVOVANInternalErrorException(string.Format("A document cannot be opened in state {0}.", session.state));
                }

                if (session.SpeechDocument != null)
                {
                    session.HandleCloseDocument();
                }
            }

            private static void CheckState(Session session, string action, SessionStates expected)
            {
                if (session.state != expected)
                {
                    throw new PELVOVANInternalErrorException(string.Format("Cannot {0} in state {1}.", action, session.state));
                }
            }
        }
    }
}
