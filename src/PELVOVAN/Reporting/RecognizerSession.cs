using System;
using System.Collections.Generic;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.AudioStreams;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// A session with speech recognition (front-end recognition, local or remote): the recorded
    /// audio goes into the document and to the recognizer, and each recognition result is put
    /// into the document at the text caret.
    /// </summary>
    internal class RecognizerSession : Session
    {
        private IRecognizer recognizer;

        private bool isInitialized;

        private AudioStreamWriter recordingWriter;

        /// <summary>
        /// How much of the recording stream has been handed to the recognizer.
        /// </summary>
        private long fedBytes;

        public RecognizerSession(SpeechDocumentEditReason editReason, SoundControl soundControl)
            : base(editReason, soundControl)
        {
        }

        /// <summary>
        /// Raised when the recognizer has reached the end of an audio file (RecognizeFromFile).
        /// </summary>
        public event EventHandler RecognitionFromFileFinished;

        public override bool IsFullyInitialized
        {
            get { return this.isInitialized; }
        }

        public override bool IsDictationActive
        {
            get { return this.GrammarRepository != null && this.GrammarRepository.IsDictationActive; }
        }

        /// <summary>
        /// The recognizer the session drives; a new one (after a reconnect) replaces the old one's
        /// event subscriptions.
        /// </summary>
        public void SetRecognizer(IRecognizer newRecognizer)
        {
            if (this.recognizer != null)
            {
                this.recognizer.Recognition -= this.RecognizerRecognition;
                this.recognizer.Hypothesis -= this.RecognizerHypothesis;
                this.recognizer.Command -= this.RecognizerCommand;
                this.recognizer.StreamEnd -= this.RecognizerStreamEnd;
            }

            this.recognizer = newRecognizer;
            if (this.recognizer != null)
            {
                this.recognizer.Recognition += this.RecognizerRecognition;
                this.recognizer.Hypothesis += this.RecognizerHypothesis;
                this.recognizer.Command += this.RecognizerCommand;
                this.recognizer.StreamEnd += this.RecognizerStreamEnd;
            }
        }

        /// <summary>
        /// Hands the text to the recognizer, which gives it back as a recognition result.
        /// </summary>
        public void EmulateSpeechRecognition(string text)
        {
            if (this.SpeechDocument == null)
            {
                throw new PELVOVANInternalErrorException("Emulated recognition needs an open document.");
            }

            this.recognizer.Emulate(text);
        }

        /// <summary>
        /// Recognizes the audio file that the sound control has as its source (instead of the
        /// microphone); RecognitionFromFileFinished follows at its end.
        /// </summary>
        public void RecognizeFromFile(string fileName)
        {
            if (this.State != SessionStates.Idle)
            {
                throw new PELVOVANInternalErrorException(string.Format("Cannot recognize a file in state {0}.", this.State));
            }

            PELVOVANContainer.CurrentLog.Info(string.Format("Recognizing from file {0}", fileName));
            this.HandleRecord();
            this.ChangeState(SessionStates.RecognizingFile);
        }

        /// <summary>
        /// File recognition has ended: the recognizer stops and the session is idle again.
        /// </summary>
        public void HandleRecognitionFinished()
        {
            this.recognizer.StopRecognition();
            SessionStateObject.PhraseProcessingFinished(this);
        }

        public void UpdateTextBlockGrammarRule()
        {
            var textBlocks = this.TextBlockRepository as TextBlockRepository;
            if (this.GrammarRepository != null && textBlocks != null)
            {
                this.GrammarRepository.FillTextBlockRule(textBlocks.Keys);
            }
        }

        internal void _FailSafeTest(Guid id, int value)
        {
            this.recognizer._FailSafeTest(id, value);
        }

        internal override void HandleNewDocument(IEnumerable<string> textLines)
        {
            base.HandleNewDocument(textLines);
            this.SpeechDocument.BeginEditing(this.RecognitionContextMetadata.AuthorName, this.RecognitionContextMetadata, this.EditReason, -1, -1);
        }

        internal override void HandleOpenDocument(SpeechDocumentCore speechDocument)
        {
            base.HandleOpenDocument(speechDocument);
            this.SpeechDocument.BeginEditing(this.RecognitionContextMetadata.AuthorName, this.RecognitionContextMetadata, this.EditReason, -1, -1);
        }

        internal override void HandleCloseDocument()
        {
            this.CloseRecordingWriter();
            base.HandleCloseDocument();
        }

        protected override void HandleInitialize(string authorName, string reportingGroup)
        {
            this.RecognitionContextMetadata.AuthorName = authorName;
            this.RecognitionContextMetadata.ReportingGroupName = reportingGroup;
            // IRecognizer.InitProfile, which runs before this, has opened the recognizer on the
            // profile; it gets the audio in the format the session records.
            this.recognizer.SetWaveFormat(this.PELVOVANRecordingFormat);
            this.isInitialized = true;
        }

        protected override bool HandleRecord()
        {
            this.StartRecognizing();
            this.recordingWriter = new AudioStreamWriter(this.SpeechDocument.Audio.RecordingStream, this.PELVOVANRecordingFormat);
            this.fedBytes = this.recordingWriter.BaseStream.Length;
            this.recordingWriter.BaseStream.AudioLengthChanged += this.RecordingLengthChanged;
            this.StartRecording(this.recordingWriter);
            return true;
        }

        protected override void HandleRecordingStopped()
        {
            base.HandleRecordingStopped();
            this.CloseRecordingWriter();
            this.recognizer.StopRecognition();
            PlayRecordStopSound();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseRecordingWriter();
                this.SetRecognizer(null);
            }

            base.Dispose(disposing);
        }

        private void StartRecognizing()
        {
            this.recognizer.PrepareRecognition(string.Empty);
            this.recognizer.StartRecognition();
        }

        private void CloseRecordingWriter()
        {
            if (this.recordingWriter != null)
            {
                this.recordingWriter.BaseStream.AudioLengthChanged -= this.RecordingLengthChanged;
                this.recordingWriter.Dispose();
                this.recordingWriter = null;
            }
        }

        /// <summary>
        /// Hands what the recorder has added to the document's audio on to the recognizer.
        /// </summary>
        private void RecordingLengthChanged(object sender, AudioLengthEventArgs e)
        {
            AudioStream stream = this.recordingWriter.BaseStream;
            long length = stream.Length;
            if (length <= this.fedBytes)
            {
                return;
            }

            byte[] all = stream.ToArray();
            var added = new byte[length - this.fedBytes];
            Array.Copy(all, this.fedBytes, added, 0, added.Length);
            this.fedBytes = length;
            this.recognizer.AppendAudio(added);
        }

        private void RecognizerRecognition(object sender, RecognitionEventArgs e)
        {
            PELVOVANRecognitionResult result = e.Result;
            string text = result.RecognizedText;
            if (this.SpeechDocument != null)
            {
                TextPositionWithSection caret = this.SpeechDocument.TextCaretPosition.TextPosition;
                SubDocument subDocument = this.SpeechDocument.GetSubDocument(caret.SectionName);
                int positionIncrement;
                int textLength = subDocument.Text.Length;
                subDocument.AddRecognitionResult(caret.Position, result, string.Empty, out positionIncrement);
                SpeechRange range = subDocument.GetSpeechRangeWithId(result.Id);
                // The range (and the control) get the trailing blanks the result's display
                // attributes give, as the document's continuous text rebuilds them.
                text = range.Text = subDocument.GetRecognizedContinuousText(new[] { range }).Item1;
                // The result's words are placed on the document audio from the start of its range.
                result.AudioOffset = range.AudioOffset;
                // The caret goes behind the inserted text (less a blank the result took from before it).
                caret.Move(subDocument.Text.Length - textLength);
            }

            this.OnRecognizedText(new RecognizedTextEventArgs(text) { ResultId = result.Id });
        }

        private void RecognizerHypothesis(object sender, HypothesisEventArgs e)
        {
            this.OnCurrentHypothesis(e);
        }

        private void RecognizerCommand(object sender, Internal.Core.CommandEventArgs e)
        {
            this.OnCommand(e);
        }

        private void RecognizerStreamEnd(object sender, StreamEndEventArgs e)
        {
            if (this.State == SessionStates.RecognizingFile)
            {
                this.RecognitionFromFileFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
