/*
 * Records dictated audio into the open speech document's recording stream through an
 * AudioStreamWriter, and never reports text dictation as active. Public calls such as Initialize
 * and CutFromTo go to SessionStateObject, while the Handle* overrides do the actual work. Creating
 * or opening a document builds the writer and subscribes to its stream's length and position
 * events. Closing or disposing releases the writer. The stream events are raised again from this
 * session as AudioLengthChanged and AudioPositionChanged, and each position change also moves the
 * document's audio caret.
 */
namespace PELVOVAN.Internal.Core
{
    using System;

    using PELVOVAN.Internal.Core.DataTransferObjects;
    using PELVOVAN.Internal.Common;
    using Configuration = PELVOVAN.Internal.Common.Configuration;
    using System.Collections.Generic;

    internal class DigitalDictationSession : Session
    {
        /// <summary>
        /// Null until a document is created or opened, and null again after close or dispose;
        /// HandleSaveDocument throws while it is null, and cutting or recording needs it set.
        /// </summary>
        private AudioStreamWriter _DDStreamWriter;

        /// <summary>
        /// Set only by HandleInitialize and never cleared; IsFullyInitialized reads it back.
        /// </summary>
        private bool _IsInitialized;

        /// <summary>
        /// Raised with this session as sender whenever the writer's stream reports a new length.
        /// </summary>
        public event EventHandler<AudioLengthEventArgs> AudioLengthChanged;

        public event EventHandler<AudioPositionEventArgs> AudioPositionChanged;

        public DigitalDictationSession(SoundControl m_soundControl)
            : base(SpeechDocumentEditReason.DigitalDictation, m_soundControl)
        {
            PELVOVANContainer.CurrentLog.Info("DigitalDictationSession Constructor");
        }

        /// <summary>
        /// Holds no state of its own: reads and writes go straight to RecognitionContextMetadata.
        /// </summary>
        public string ReportingGroupName
        {
            get
            {
                return this.RecognitionContextMetadata.ReportingGroupName;
            }

            set
            {
                this.RecognitionContextMetadata.ReportingGroupName = value;
            }
        }

        public override bool IsFullyInitialized
        {
            get
            {
                return _IsInitialized;
            }
        }

        public override bool IsDictationActive
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the metadata before calling SessionStateObject.Initialize, so
        /// RecognitionContextMetadata is already set when the author and reporting group are passed
        /// on.
        /// </summary>
        public override void Initialize(RecognitionContextMetadata recognitionContextMetadata)
        {
            this.RecognitionContextMetadata = recognitionContextMetadata;
            SessionStateObject.Initialize(this, recognitionContextMetadata.AuthorName, recognitionContextMetadata.ReportingGroupName);
        }

        /// <summary>
        /// Moves the writer's stream to the given time so that the next recording starts there;
        /// without a writer (no open document) the call does nothing.
        /// </summary>
        public override void AdjustToNewAudioPosition(TimeSpan newPosition)
        {
            if (_DDStreamWriter != null)
            {
                this._DDStreamWriter.BaseStream.SetCurrentTime(newPosition);
            }
        }

        public override void SyncSoundToText()
        {
        }

        public override void SyncTextToSound()
        {
        }

        public override void CutFromTo(long audioStart, long audioEnd)
        {
            SessionStateObject.CutFromTo(this, audioStart, audioEnd);
        }

        /// <summary>
        /// Bounds are in milliseconds: both must lie in [0, AudioLength] and the end may not come
        /// before the start. For example, start 1000 and end 3500 remove 2.5 s of audio beginning
        /// at the 1 s mark.
        /// </summary>
        internal override bool HandleCutFromTo(long audioStart, long audioEnd)
        {
            if (audioStart < 0 || audioStart > AudioLength.TotalMilliseconds)
            {
                throw new ArgumentOutOfRangeException(string.Format("[0 , {0}]", audioStart, AudioLength));
            }

            if (audioEnd < 0 || audioEnd > AudioLength.TotalMilliseconds)
            {
                throw new ArgumentOutOfRangeException(string.Format("[0 , {0}]", audioEnd, AudioLength));
            }

            if (audioEnd < audioStart)
            {
                throw new ArgumentOutOfRangeException(string.Format("audioEnd({0}) cannot be smaller than audioStart({1})", audioStart, audioEnd));
            }

            // Remove takes a start and a duration, so the end is turned into a length: 3500 - 1000
            // = 2500 ms.
            this._DDStreamWriter.BaseStream.Remove(TimeSpan.FromMilliseconds(audioStart), TimeSpan.FromMilliseconds(audioEnd - audioStart));

            return true;
        }

        /// <summary>
        /// The base handling runs first; then the writer is built over
        /// SpeechDocument.Audio.RecordingStream and its events are hooked before editing begins.
        /// </summary>
        internal override void HandleNewDocument(IEnumerable<string> textLines)
        {
            base.HandleNewDocument(textLines);

            // To calculate the audio length of the session, hook the audio length event
            this.InitializeSessionAudioStreamWriter();
            if (_DDStreamWriter != null)
            {
                _DDStreamWriter.BaseStream.AudioLengthChanged += this.AudioLengthChnageEventHandler;
                _DDStreamWriter.BaseStream.AudioPositionChanged += this.AudioPositionChangeEventHandler;
            }

            SpeechDocument.BeginEditing(this.RecognitionContextMetadata.AuthorName, this.RecognitionContextMetadata, this.EditReason, -1, -1);
        }

        /// <summary>
        /// An existing document can only be continued with the same audio input device type as its
        /// last author session. Otherwise a PELVOVANAudioSourceException with reason NotSuitable is
        /// thrown before editing begins or any writer is built. Unlike HandleNewDocument, editing
        /// begins here before the writer exists.
        /// </summary>
        internal override void HandleOpenDocument(SpeechDocumentCore speechDocument)
        {
            base.HandleOpenDocument(speechDocument);
            SpeechDocumentEditInfo authorSession = speechDocument.Header.ModificationHistory.GetLastAuthorSession();
            if (authorSession.AudioInputDeviceType != this.RecognitionContextMetadata.AudioInputDeviceType)
            {
                throw new Exceptions.PELVOVANAudioSourceException(string.Format("The document with path is being edited in a different device type : {0}, the current device type is{1}", authorSession.AudioInputDeviceType.ToString(), this.RecognitionContextMetadata.AudioInputDeviceType.ToString()), Exceptions.PELVOVANAudioSourceException.AudioSourceExceptionReasons.NotSuitable);
            }

            SpeechDocument.BeginEditing(this.RecognitionContextMetadata.AuthorName, this.RecognitionContextMetadata, this.EditReason, -1, -1);

            // To calculate the audio length of the session, hook the audio length event
            this.InitializeSessionAudioStreamWriter();
            if (_DDStreamWriter != null)
            {
                _DDStreamWriter.BaseStream.AudioLengthChanged += AudioLengthChnageEventHandler;
                _DDStreamWriter.BaseStream.AudioPositionChanged += AudioPositionChangeEventHandler;
            }
        }

        /// <summary>
        /// The stream events are unhooked while _DDStreamWriter still points at the writer they
        /// were added to. Setting the field to null afterwards lets a later open build a fresh
        /// writer and makes Dispose skip this one.
        /// </summary>
        internal override void HandleCloseDocument()
        {
            base.HandleCloseDocument();
            UnHookDSAudioLengthChangedEvent();

            // Dispose Audio stream
            if (_DDStreamWriter != null)
            {
                _DDStreamWriter.Dispose();
                _DDStreamWriter = null;
            }
        }

        /// <summary>
        /// Copies the author and reporting group into the metadata, forwards the base class's
        /// position event to this class's event with this session as sender, and marks the session
        /// initialized. Every call adds one more forwarding handler.
        /// </summary>
        protected override void HandleInitialize(string authorName, string reportingGroup)
        {
            this.RecognitionContextMetadata.AuthorName = authorName;
            this.RecognitionContextMetadata.ReportingGroupName = reportingGroup;
            // Names the base class's event explicitly, because this class declares its own
            // AudioPositionChanged that hides it.
            base.AudioPositionChanged += (_, T) =>
                {
                    if (this.AudioPositionChanged != null)
                    {
                        this.AudioPositionChanged(this, T);
                    }
                };
            this._IsInitialized = true;
        }

        /// <summary>
        /// Saving needs a writer, that is, an open document; without one it logs and throws
        /// InvalidOperationException. The append flag and the registered recorder events go to
        /// EndEditing, and the same document instance is returned.
        /// </summary>
        protected override SpeechDocumentCore HandleSaveDocument(bool append = true)
        {
            if (_DDStreamWriter == null)
            {
                PELVOVANContainer.CurrentLog.Error("In Digital Dictation, the audio writer is set to null!");
                throw new InvalidOperationException("In Session Not initialized yet ... dictation writer is null");
            }

            SpeechDocument.EndEditing(append, this.RegisteredAudioRecorderEvents);
            return this.SpeechDocument;
        }

        #region private Methods

        /// <summary>
        /// Updates SpeechDocument.AudioCaretPosition before raising the event again, so listeners
        /// already see the new caret.
        /// </summary>
        private void AudioPositionChangeEventHandler(object sender, AudioPositionEventArgs eParams)
        {
            this.SpeechDocument.AudioCaretPosition = eParams.AudioPosition;
            if (this.AudioPositionChanged != null)
            {
                this.AudioPositionChanged(this, eParams);
            }
        }

        private void AudioLengthChnageEventHandler(object sender, AudioLengthEventArgs eParams)
        {
            if (this.AudioLengthChanged != null)
            {
                this.AudioLengthChanged(this, eParams);
            }
        }

        /// <summary>
        /// The configured frame size is used only when it is positive and the audio comes from a
        /// file source. A size of 0, or live input, uses the constructor without a frame size.
        /// </summary>
        private void InitializeSessionAudioStreamWriter()
        {
            if (Configuration.Core.RcgFromFileFrameSize > 0 && this.SoundControl.IsFileAudioSource)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format("Session: Using the value loaded from the configuration {0}", Configuration.Core.RcgFromFileFrameSize));
                this._DDStreamWriter = new AudioStreamWriter(this.SpeechDocument.Audio.RecordingStream, PELVOVANRecordingFormat, Configuration.Core.RcgFromFileFrameSize);
            }
            else
            {
                this._DDStreamWriter = new AudioStreamWriter(this.SpeechDocument.Audio.RecordingStream, PELVOVANRecordingFormat);
            }
        }

        /// <summary>
        /// Moves the stream to the session's current AudioPosition first, so that recording writes
        /// from there; always returns true.
        /// </summary>
        protected override bool HandleRecord()
        {
            this.AdjustToNewAudioPosition(this.AudioPosition);
            this.StartRecording(this._DDStreamWriter);
            return true;
        }

        /// <summary>
        /// After the base stop handling, plays the stop sound and tells SessionStateObject that
        /// processing has finished.
        /// </summary>
        protected override void HandleRecordingStopped()
        {
            base.HandleRecordingStopped();
            PlayRecordStopSound();
            SessionStateObject.PhraseProcessingFinished(this);
        }

        /// <summary>
        /// Adds the same two handlers that the document handlers add; with no writer it adds
        /// nothing.
        /// </summary>
        private void HookDSAudioLengthChangedEvent()
        {
            if (this._DDStreamWriter != null)
            {
                this._DDStreamWriter.BaseStream.AudioLengthChanged += AudioLengthChnageEventHandler;
                this._DDStreamWriter.BaseStream.AudioPositionChanged += AudioPositionChangeEventHandler;
            }
        }

        /// <summary>
        /// Removes the handlers added when the document was created or opened; it has to run while
        /// _DDStreamWriter still refers to that writer.
        /// </summary>
        private void UnHookDSAudioLengthChangedEvent()
        {
            if (this._DDStreamWriter != null)
            {
                this._DDStreamWriter.BaseStream.AudioLengthChanged -= AudioLengthChnageEventHandler;
                this._DDStreamWriter.BaseStream.AudioPositionChanged -= AudioPositionChangeEventHandler;
            }
        }

        /// <summary>
        /// Releases the writer if a document is still open, then lets the base class release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Dispose Audio stream
            if (this._DDStreamWriter != null)
            {
                this._DDStreamWriter.Dispose();
                this._DDStreamWriter = null;
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
