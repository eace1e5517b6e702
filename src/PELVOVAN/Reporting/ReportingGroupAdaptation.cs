using System;
using System.Collections.Generic;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.ReportingInternal.Exceptions;
using System.Text;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// This class adapts a report grouping category, that has been adapted by documents
    /// </summary>
    internal class ReportingGroupAdaptation : IDisposable
    {
        #region Private Fields

        private Guid _moduleId;
        private string _topicName;
        private string _reportingGroup;
        private AdaptationContext _adaptationContext;
        private bool _isDisposed;
        private int _lmUpdateTextLength;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new ReportingGroupAdaptation which can be used to adapt a grouping category using speech documents
        /// </summary>
        public ReportingGroupAdaptation() { }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the context for adapting scenarios.
        /// Used for internal purpose only.
        /// </summary>
        public AdaptationContext AdaptationContext
        {
            get { return _adaptationContext; }
        }

        /// <summary>
        /// get the ammount of text which has already been send to the LMU
        /// </summary>
        public int LmUpdateTextLength
        {
            get { return _lmUpdateTextLength; }
            private set { _lmUpdateTextLength = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Call this method to (re)initialize the instance of this class.
        /// After initialization the instance is ready to adapt.
        /// DO NOT FORGET to call Dispose after you are done with using the instance of this class.
        /// </summary>
        /// <param name="backend">Backend to use for recognition</param>
        /// <param name="engineName">SAPI engine name to use, if backend is SAPI</param>
        /// <param name="moduleId">The module to use for adaptation</param>
        /// <param name="topicName">The topic to use for adaptation</param>
        /// <param name="reportingGroup">The reporting group</param>
        public void Initialize(string backend, string engineName, Guid moduleId, string topicName, string reportingGroup)
        {
            // Checked before the context is created. An empty module id throws ArgumentException
            // and leaves any previous state untouched.
            if (moduleId == Guid.Empty)
            {
                PELVOVANContainer.CurrentLog.Error("Module id may not be empty!");
                throw new ArgumentException("Module id may not be empty!", "moduleId");
            }
            AdaptationContext newContext;
            try
            {
                newContext = new AdaptationContext(backend, engineName, moduleId, topicName);
            }
            catch (Exception ex)
            {
                throw new PELVOVANAdaptationContextInitializationException(String.Format("Exception while accessing module with id {0} and topic {1}: {2}",
                    moduleId, topicName, ex.Message), ex);
            }
            if (_adaptationContext != null)
            {
                _adaptationContext.Dispose();
            }
            _adaptationContext = newContext;
            // These fields are set only after the context was created successfully. A failed
            // re-initialize keeps the old topic and reporting group but has already replaced
            // nothing.
            _moduleId = moduleId;
            _topicName = topicName;
            _reportingGroup = reportingGroup;
        }

        /// <summary>
        /// Adds the given list of words to the lexicon of the module that is associated with this ReportingGroupAdaptation.
        /// </summary>
        /// <param name="wordList">A List with words, which should be added to the lexicon</param>
        /// <returns>The list returned by the adaptation context.</returns>
        public List<string> AddUnknownWordListToLexicon(List<string> wordList)
        {
            // Uses the reporting group given to Initialize. Before Initialize, the context is
            // null.
            List<string> result = _adaptationContext.AddUnknownWordListToLexicon(wordList, _reportingGroup);
            return result;
        }

        /// <summary>
        /// Adds the given word to the lexicon of the module that is associated with this ReportingGroupAdaptation.
        /// </summary>
        /// <param name="word">a new word which should be added to the lexicon</param>
        /// <returns><c>true</c> if the word is known to the lexicon; otherwise <c>false</c>.</returns>
        public bool AddUnknownWordToLexicon(string word)
        {
            List<string> callList = new List<string>();
            callList.Add(word);
            List<string> result = AddUnknownWordListToLexicon(callList);
            // The word counts as known only when the context returns exactly that one word back.
            bool isWordInLexicon = (result.Count == 1 && result[0] == word);
            return isWordInLexicon;
        }

        /// <summary>
        /// Causes a language model update mixing the language model of this ReportingGroupAdaptation with the given text.
        /// </summary>
        /// <param name="text">Text to update the language model with.</param>
        public void AdaptLanguageModel(string text)
        {
            _adaptationContext.AdaptLanguageModel(new SapiString(text));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Process given SpeechDocument for reporting adaptation
        /// </summary>
        /// <param name="sd">SpeechDocument to be processed</param>
        /// <param name="useContinuousText">If true, the continuous texts of the adaptation items are used for the language model update.</param>
        /// <returns>A list of all misrecognized words which occured in the SpeechDocument</returns>
        internal IList<UnknownWordOccurrence> ProcessDocument(SpeechDocumentCore sd, bool useContinuousText)
        {
            PELVOVANContainer.CurrentLog.Debug(String.Format("ProcessDocument for document {0} (use CT: {1})", sd.Header.DocumentID, useContinuousText));
            List<UnknownWordOccurrence> unknownWords = new List<UnknownWordOccurrence>();
            // Reset on every call, so the value only reflects text sent by the most recent
            // ProcessDocument. A message whose update throws is not counted.
            LmUpdateTextLength = 0;
            try
            {
                List<ReportingGroupAdaptationItem> adaptList = GetReportingGroupAdaptationList(sd);
                List<SapiString> adaptMsgs = new List<SapiString>();
                StringBuilder adaptMsgBuilder = new StringBuilder();
                foreach (ReportingGroupAdaptationItem adaptItem in adaptList)
                {
                    // A failing item is logged and skipped. Its ngrams and unknown words are lost,
                    // but the other items are still processed.
                    try
                    {
                        PELVOVANContainer.CurrentLog.Debug(String.Format("ReportingGroupAdaptationItem.FormattedText = {0}, UnknownWords.Count = {1}", adaptItem.FormattedText, adaptItem.UnknownWords.Count));
                        if (useContinuousText)
                        {
                            PELVOVANContainer.CurrentLog.Debug("Adding CT strings for LM update...");
                            // 7000 is the same limit used for batching messages below and for
                            // splitting modified text in GetReportingGroupAdaptationList. Change
                            // all three together.
                            IEnumerable<string> ctTexts = adaptItem.GetLmuTexts(7000);
                            foreach (string text in ctTexts)
                            {
                                List<string> ngrams = AdaptationHelper.GetExtendedLmuTextToTrigram(text, _adaptationContext);
                                foreach (string ngram in ngrams)
                                {
                                    // Appending the ngram and its newline must keep the buffer
                                    // under 7000 characters. Otherwise the current buffer is
                                    // flushed as one message and the ngram starts a new one. A
                                    // single ngram longer than the limit still goes out alone,
                                    // because it is never split.
                                    if (adaptMsgBuilder.Length + ngram.Length < 7000)
                                    {
                                        adaptMsgBuilder.Append(ngram);
                                        adaptMsgBuilder.Append('\n');
                                    }
                                    else
                                    {
                                        adaptMsgs.Add(new SapiString(adaptMsgBuilder.ToString()));
                                        adaptMsgBuilder.Clear();
                                        adaptMsgBuilder.Append(ngram);
                                        adaptMsgBuilder.Append('\n');
                                    }
                                }
                            }
                        }
                        // Unknown words are collected whether or not continuous text is used. Only
                        // the language model update depends on useContinuousText.
                        unknownWords.AddRange(adaptItem.GetAllOccurrences());
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Warn("Error processing ReportingGroupAdaptationItem", ex);
                    }
                }
                // Fewer than 3 leftover characters are dropped rather than sent. An empty buffer
                // therefore never produces an empty language model update.
                if (adaptMsgBuilder.Length >= 3)
                {
                    adaptMsgs.Add(new SapiString(adaptMsgBuilder.ToString()));
                    adaptMsgBuilder.Clear();
                }
                else
                {
                    adaptMsgBuilder.Clear();
                }
                // Each message is sent separately, so one failing update does not stop the rest.
                foreach (SapiString sapiString in adaptMsgs)
                {
                    try
                    {
                        _adaptationContext.AdaptLanguageModel(sapiString);
                        LmUpdateTextLength += sapiString.Length;
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Warn("Error adapting language model with text from ReportingGroupAdaptationItem", ex);
                        PELVOVANContainer.CurrentLog.Warn(String.Format("Message length {0} - message: {1}", sapiString.Length, sapiString.ToString()));
                    }
                }
            }
            catch (PELVOVANExceptionBase ex)
            {
                throw new PELVOVANSpeechDocumentNotValidForReportingAdaptation(ex.Message);
            }
            return unknownWords;
        }

        /// <summary>
        /// Get all unknown words from given text
        /// </summary>
        /// <param name="text">Text to analyse</param>
        /// <returns>All word occurrences of the text</returns>
        internal List<UnknownWordOccurrence> GetUnknownWords(string text)
        {
            // A null item means the text produced nothing to adapt, which gives an empty list
            // rather than null.
            ReportingGroupAdaptationItem item = AdaptationHelper.GetReportingGroupAdaptationItem(text, _adaptationContext);
            if (item != null)
            {
                return item.GetAllOccurrences();
            }
            return new List<UnknownWordOccurrence>();
        }

        /// <summary>
        /// Builds one adaptation item list per document from either corrected recognitions or,
        /// after normalization, the plain sub document text. Unadaptable documents throw
        /// PELVOVANSpeechDocumentCanNotBeAdaptedException.
        /// </summary>
        internal List<ReportingGroupAdaptationItem> GetReportingGroupAdaptationList(SpeechDocumentCore sd)
        {
            PELVOVANContainer.CurrentLog.Debug("GetReportingGroupAdaptationList");

            bool IsModified = false;
            bool useInstantInRecVocab = true;
            // Null document, header or modification history is rejected up front, because the
            // last-recognition lookup below needs all three.
            if (sd == null || sd.Header == null || sd.Header.ModificationHistory == null)
            {
                PELVOVANContainer.CurrentLog.Error("sd == null");
                throw new PELVOVANSpeechDocumentCanNotBeAdaptedException("sd == null");
            }
            SpeechDocumentEditInfo lastRecognition = sd.Header.ModificationHistory.GetLastRecognitionOrTrainingSession();
            if (lastRecognition == null)
            {
                string message = "Last edit info is not Recognition or Trainingsession, SD is not adaptable for recognition!";
                PELVOVANContainer.CurrentLog.Error(message);
                throw new PELVOVANSpeechDocumentCanNotBeAdaptedException(message);
            }
            // Adaptation only applies to documents last recognized with the same topic this
            // instance was initialized with.
            if (lastRecognition.TopicName != _topicName)
            {
                string message = String.Format("Topicname mismatch ({0} != {1})", lastRecognition.TopicName, _topicName);
                PELVOVANContainer.CurrentLog.Error(message);
                throw new PELVOVANSpeechDocumentCanNotBeAdaptedException(message);
            }
            // A normalization as the last recognition or training step means the
            // recognized-versus-corrected pairs are not used. Only the current sub document text
            // is analysed.
            IsModified = (lastRecognition.EditReason == SpeechDocumentEditReason.Normalization);
            List<ReportingGroupAdaptationItem> result = new List<ReportingGroupAdaptationItem>();
            foreach (SubDocument sub in sd.SubDocuments)
            {
                if (!IsModified)
                {
                    // Sub documents with no recognized continuous text contribute nothing in the
                    // unmodified branch.
                    if (sub.GetRecognizedContinuousText().Length != 0)
                    {
                        try
                        {
                            IEnumerable<CorrectedRecognition> correctedRecognitions = sub.GetCorrections();
                            foreach (CorrectedRecognition correctedRecognition in correctedRecognitions)
                            {
                                string correction = correctedRecognition.Correction;
                                // Leading spaces are removed from the correction before it is
                                // diffed against the recognition.
                                correction = correction.TrimStart(' ');
                                string recog = correctedRecognition.Recognition;
                                List<EditListItem> editList = Diff.TextDiffWordBased2(correction, recog, useInstantInRecVocab);
                                // Whitespace-only edits are removed so they do not produce
                                // adaptation ranges.
                                editList.RemoveAll(delegate(EditListItem item) { return item.EditedElement is string && (item.EditedElement as string).Trim().Length == 0; });
                                List<ReportingGroupAdaptationItem> items = AdaptationHelper.GetCorrectedRanges(correction, editList, _adaptationContext);
                                result.AddRange(items);
                            }
                        }
                        catch (PELVOVANSpeechDocumentInternalException e)
                        {
                            string message = String.Format("Error creating adaption data from speech document: {0}", e.Message);
                            PELVOVANContainer.CurrentLog.Error(message);
                            throw new PELVOVANSpeechDocumentCanNotBeAdaptedException(message);
                        }
                    }
                }
                else
                {
                    // sd has been modified - we do not know the correction text, we only have the modified document.
                    // so we can only process the modified text
                    try
                    {
                        // NO CT available here!
                        if (!String.IsNullOrEmpty(sub.Text))
                        {
                            // Text longer than 7000 characters is split at word borders so each
                            // piece stays within the limit used for language model messages.
                            if (sub.Text.Length > 7000)
                            {
                                List<Text> textList = Text.SplitAtWordBorder(sub.Text, 7000);
                                foreach (Text tx in textList)
                                {
                                    ReportingGroupAdaptationItem item = AdaptationHelper.GetReportingGroupAdaptationItem(tx.ToString(), _adaptationContext);
                                    if (item != null)
                                        result.Add(item);
                                }
                            }
                            else
                            {
                                ReportingGroupAdaptationItem item = AdaptationHelper.GetReportingGroupAdaptationItem(sub.Text, _adaptationContext);
                                if (item != null)
                                    result.Add(item);
                            }
                        }
                        PELVOVANContainer.CurrentLog.Debug("Finished processing sub doc!");
                    }
                    catch (Exception ex)
                    {
                        PELVOVANContainer.CurrentLog.Warn("Error adding sub document text to list", ex);
                    }
                }
                PELVOVANContainer.CurrentLog.Debug("Finished processing doc!");
            }
            PELVOVANContainer.CurrentLog.Debug("Exiting GetReportingGroupAdaptationList");

            return result;
        }

        internal string GetPhoneticTranscriptionsString(string word, string phoneticHint)
        {
            string[] spelledList = PhoneticsHelper.SplitSpokenForms(phoneticHint);
            List<string> perSpokenTranscriptions = new List<string>();
            // Each spoken form gets an equal share of the 2000-character budget, minus one for its
            // ";" separator. For example, 3 forms give 2000 / 3 - 1 = 665 each. An empty split
            // result would divide by zero.
            int maxSingle = 2000 / spelledList.Length - 1;
            foreach (string hint in spelledList)
            {
                List<string> transcriptions = GetPhoneticTranscriptions(hint, -1, maxSingle);
                string perSpokenString = String.Join(";", transcriptions);
                perSpokenTranscriptions.Add(perSpokenString);
            }
            string result = String.Join(";", perSpokenTranscriptions);
            // The combined string can still exceed 2000, so the total is checked after joining.
            if (result.Length > 2000)
            {
                throw new PELVOVANTranscriptionTooLongException("Transcriptions too long", result.Length, 2000);
            }
            return result;
        }

        internal List<string> GetPhoneticTranscriptions(string word, int maxNbest, int maxSingle)
        {
            List<string> result = PhoneticsHelper.GetPhoneticTranscriptions(_adaptationContext, word, maxNbest, maxSingle);
            return result;
        }

        internal List<string> GetEngineTranscriptions(string word)
        {
            // Only the pronunciation strings are returned. The lexicon source is logged but not
            // passed on.
            List<PhoneticTranscription> engineTranscriptions = _adaptationContext.GetTokenTranscriptions(word);

            List<string> result = new List<string>();

            foreach (PhoneticTranscription transcription in engineTranscriptions)
            {
                PELVOVANContainer.CurrentLog.Debug(String.Format("word: {0} - transcription: {1} - from {2} lexicon", word, transcription.Pronunciation, transcription.LexiconSource));
                result.Add(transcription.Pronunciation);
            }

            return result;
        }

        internal string CreateApplicationLexicon(List<LexiconEntry> appLexWords, ushort langId, string lmuLRName, List<LexiconEntry> basLexWords)
        {
            CustomMutex globalLock = null;
            try
            {
                // Both named mutexes are keyed by language id with a 60 000 ms timeout.
                // Application lexicon creation for one language is therefore serialized across
                // processes on the machine.
                globalLock = new CustomMutex("Global\\Contoso.RSCore.Lock.LMU.Langid." + langId, "Global\\Contoso.App.Lex.Lock." + langId, 60 * 1000);
                globalLock.OpenAndLock();
                string applexName = _adaptationContext.CreatePhoneticAppLex(appLexWords, langId, lmuLRName, basLexWords);
                // The patch runs while the lock is still held, so no other process sees the
                // lexicon before its language is set.
                PhoneticsHelper.PatchApplicationLexiconLanguage(applexName, langId);
                return applexName;
            }
            finally
            {
                // Dispose runs even if OpenAndLock or lexicon creation throws.
                if (globalLock != null)
                {
                    globalLock.Dispose();
                    globalLock = null;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Dispose all (managend/unmanaged) ressources
        /// </summary>
        private void Dispose(bool managedObjectsAlso)
        {
            // There is no finalizer in this class, so this only runs through the public Dispose.
            if (!_isDisposed)
            {
                if (managedObjectsAlso)
                {
                    // The context is disposed only once and then cleared, so a second Dispose call
                    // does nothing.
                    if (_adaptationContext != null)
                    {
                        _adaptationContext.Dispose();
                        _adaptationContext = null;
                    }
                }
                _isDisposed = true;
            }
        }

        #endregion
    }
}
