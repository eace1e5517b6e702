using System;
using System.Text;
using System.IO;
using PELVOVAN.Workflow.Interfaces;
using PELVOVAN.Internal;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using InternalSpeechDocument = PELVOVAN.Internal.Core.SpeechDocumentCore;
using PublicSpeechDocument = PELVOVAN.Reporting.SpeechDocument;
using InternalApiScope = PELVOVAN.Internal.DataManagement.ApplicationAPI.AppDataAccessScope;
using PELVOVAN.Internal.Common;
using ManagementApiCheck = PELVOVAN.CentralRepository.ManagementApiCheck;
using PELVOVAN.Internal.Core.Exceptions;

namespace PELVOVAN.Workflow{
    internal class Adaptation:IAdaptation{

        private InternalApiScope appDataAccessScope = null;
        internal Adaptation()
        {
            // The data access scope opened here stays open for the life of this object and is
            // released only in Close.
            appDataAccessScope = AppDataAccess.Initialize();
        }
        #region IAdaptation implementation

        /// <summary>
        /// Submits reporting group and acoustic data of doc
        /// </summary>
        /// <param name="doc">Document to be submitted</param>
        public void Submit(PublicSpeechDocument doc)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(String.Format("[IAdaptation] Submiting data for document id {0}", doc.Info.DocumentID.ToString()));
            // Both acoustic and reporting-group adaptation are requested for a complete document.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => { _Submit(doc, true, true); }, "[IAdaptation] Submit");
        }

        /// <summary>
        /// Submits training files for acoustic model or reporting group or both
        /// </summary>
        /// <param name="name"> Name of the document. A document with this name will be added to the history. </param>
        /// <param name="reportingGroupName"> Name of the reporting group. </param>
        /// <param name="trainingFlags"> TrainingFlags value which selects if training should be done only for acoustic model or reporting group or both.</param>
        /// <param name="correctedText"> Corrected text.</param>
        /// <param name="audioData"> Audio stream. Used as a source for training the acoustic model. </param>
        /// <param name="synchronous"> If true the call does not return until the adaptation is finished. </param>
        public void SubmitTrainingDataFromMemory(string name, string reportingGroupName, TrainingFlags trainingFlags, 
                                      string correctedText, byte[] audioData, bool synchronous)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(String.Format("[IAdaptation] Start SubmitTrainingData(string name = {0}, string reportingGroupName = {1}, TrainingFlags = {2}, string correctedText = {3}, audioData = {4}, synchronous = {5}.", name, reportingGroupName, trainingFlags, correctedText, audioData == null ? "" : "byte[]", synchronous));
            // sanity checks
            if (trainingFlags == TrainingFlags.None)
            {
                PELVOVANContainer.CurrentLog.Error("Do nothing adaptation requested. Exiting.");
                throw new ArgumentException("trainingFlags parameter has invalid value.", "trainingFlags");
            }
            // Blank or whitespace-only text is rejected because it gives nothing to adapt to.
            if (String.IsNullOrWhiteSpace(correctedText))
            {
                PELVOVANContainer.CurrentLog.Error("Invalid Name supplied. Exiting.");
                throw new ArgumentException("Invalid text supplied.", "correctedText");
            }
            // Flags are a bit set, so acoustic training may be combined with reporting-group
            // training; audio is required whenever the acoustic bit is set. An empty array passes
            // this check.
            if ((trainingFlags & TrainingFlags.DoAcousticTraining) == TrainingFlags.DoAcousticTraining)
            {
                if (audioData == null)
                {
                    PELVOVANContainer.CurrentLog.Error("Invalid audio data supplied. Exiting.");
                    throw new ArgumentException("Invalid audio data supplied.", "filePath");
                }
                
            }
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => {
                _SubmitTrainingData(name, reportingGroupName, trainingFlags, correctedText, null, audioData, synchronous);
            }, "[IAdaptation] SubmitTrainingDataFromMemory");
        }

        /// <summary>
        /// Submits training files for acoustic model or reporting group or both
        /// </summary>
        /// <param name="name"> Name of the document. A document with this name will be added to the history. </param>
        /// <param name="reportingGroupName"> Name of the reporting group. </param>
        /// <param name="trainingFlags"> TrainingFlags value which selects if training should be done only for acoustic model or reporting group or both.</param>
        /// <param name="correctedTextFilePath"> Path to the corrected text file.</param>
        /// <param name="rawAudioFilePath"> Path to the AAC raw audio file (extension should be ".raw"). Used as a source for training the acoustic model. </param>
        /// <param name="synchronous"> If true the call does not return until the adaptation is finished. </param>
        public void SubmitTrainingDataFromFile(string name, string reportingGroupName, TrainingFlags trainingFlags, 
                                      string correctedTextFilePath, string rawAudioFilePath, bool synchronous)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(String.Format("[IAdaptation] Start SubmitTrainingDataFromFile(string name = {0}, string reportingGroupName = {1}, TrainingFlags = {2}, string correctedTextFilePath = {3}, audioFilePath = {4}, synchronous = {5}.", name, reportingGroupName, trainingFlags, correctedTextFilePath, rawAudioFilePath, synchronous));
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => {
                // A null encoding makes the overload detect the encoding from the file.
                this.SubmitTrainingDataFromFile(name, reportingGroupName, trainingFlags, correctedTextFilePath, null, rawAudioFilePath, synchronous);
            }, "[IAdaptation] SubmitTrainingDataFromFile");
        }

        /// <summary>
        /// Submits training files for acoustic model or reporting group or both
        /// </summary>
        /// <param name="name"> Name of the document. A document with this name will be added to the history. </param>
        /// <param name="reportingGroupName"> Name of the reporting group. </param>
        /// <param name="trainingFlags"> TrainingFlags value which selects if training should be done only for acoustic model or reporting group or both.</param>
        /// <param name="correctedTextFilePath"> Path to the corrected text file.</param>
        /// <param name="correctedTextEncoding"> Text encoding. Default encoding is used if null passed.</param>
        /// <param name="rawAudioFilePath"> Path to the AAC raw audio file (extension should be ".raw"). Used as a source for the training of the acoustic model. </param>
        /// <param name="synchronous"> If true the call does not return until the adaptation is finished. </param>
        public void SubmitTrainingDataFromFile(string name, string reportingGroupName, TrainingFlags trainingFlags,
                                       string correctedTextFilePath, Encoding correctedTextEncoding, 
                                       string rawAudioFilePath, bool synchronous)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(String.Format("[IAdaptation] Start SubmitTrainingDataFromFile(string name = {0}, string reportingGroupName = {1}, TrainingFlags = {2}, string correctedTextFilePath = {3}, Encoding correctedTextEncoding = {4}, audioFilePath = {5}, synchronous = {6}.", name, reportingGroupName, trainingFlags, correctedTextFilePath, correctedTextEncoding, rawAudioFilePath, synchronous));
            if (trainingFlags == TrainingFlags.None)
            {
                PELVOVANContainer.CurrentLog.Error("Do nothing adaptation requested. Exiting.");
                throw new ArgumentException("trainingFlags parameter has invalid value.", "trainingFlags");
            }
            if (String.IsNullOrWhiteSpace(correctedTextFilePath))
            {
                PELVOVANContainer.CurrentLog.Error("Invalid Name supplied. Exiting.");
                throw new ArgumentException("Invalid name supplied.", "name");
            }
            FileInfo fi = new FileInfo(correctedTextFilePath);
            // Only a ".txt" extension is accepted, compared without case, so "Report.TXT" passes.
            if (fi.Extension.ToLower() != ".txt")
            {
                PELVOVANContainer.CurrentLog.Error("Invalid correctedTextFilePath supplied. Exiting.");
                throw new ArgumentException("Invalid file path supplied.", "name");
            }
            if ((trainingFlags & TrainingFlags.DoAcousticTraining) == TrainingFlags.DoAcousticTraining)
            {
                if (String.IsNullOrWhiteSpace(rawAudioFilePath))
                {
                    PELVOVANContainer.CurrentLog.Error("Invalid filePath supplied. Exiting.");
                    throw new ArgumentException("Invalid file path supplied.", "filePath");
                }
            }
            // Encoding falls back in order: the argument, then the one detected from the file,
            // then the system default.
            if (correctedTextEncoding == null)
            {
                correctedTextEncoding = PELVOVAN.Internal.Common.Utils.TextFileHelper.GetEncoding(correctedTextFilePath);
                if (correctedTextEncoding == null)
                {
                    correctedTextEncoding = System.Text.Encoding.Default;
                } 
            }

            // The whole file is read into memory; a missing file throws here, before any document
            // is built or the licence is checked.
            string text = File.ReadAllText(correctedTextFilePath, correctedTextEncoding);
            
            // This path runs without the thread-safety wrapper itself; the overload above wraps
            // the call.
            _SubmitTrainingData(name, reportingGroupName, trainingFlags, text, rawAudioFilePath, null, synchronous);
        }

        #endregion IAdaptation implementation

        /// <summary>
        /// Safe to call more than once; the scope is set to null after disposal so a second call
        /// does nothing.
        /// </summary>
        internal void Close()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("[IAdaptation] Closing...");
            if (appDataAccessScope != null)
            {
                appDataAccessScope.Dispose();
                appDataAccessScope = null;
            }
        }
        
        /// <summary>
        /// Builds a speech document from corrected text and optional audio, then submits it;
        /// exactly one of rawAudioFilePath and audioData is expected to be set.
        /// </summary>
        private void _SubmitTrainingData(string name, string reportingGroupName, TrainingFlags trainingFlags, string correctedText, string rawAudioFilePath, byte[] audioData, bool synchronous)
        {
            // create document
            PublicSpeechDocument doc = null;
            // Acoustic training needs audio; the in-memory bytes win over the file path when both
            // are given. Without acoustic training an empty document is used and any audio is
            // ignored.
            if ((trainingFlags & TrainingFlags.DoAcousticTraining) == TrainingFlags.DoAcousticTraining)
            {
                if (audioData != null)
                {
                    doc = new PublicSpeechDocument(audioData, name, reportingGroupName, synchronous);
                }
                else if (!String.IsNullOrWhiteSpace(rawAudioFilePath))
                {
                    doc = new PublicSpeechDocument(rawAudioFilePath, name, reportingGroupName, synchronous);
                }
                else
                {
                    // Reached only if acoustic training was requested with neither bytes nor a
                    // non-blank path.
                    throw new PELVOVAN.Internal.Core.Exceptions.PELVOVANAudioSourceException("Could not find neither audio stream on given via arguments.");
                }
            }
            else
            {
                doc = new PublicSpeechDocument(new InternalSpeechDocument());
            }

            InternalSpeechDocument pDoc = doc.GetInternalSpeechDocument();
            InputDeviceType inputType = InputDeviceType.Unknown;
            // A document built from audio may already carry a history entry with the input device
            // type; a new empty document has none, so one is created with the name as author.
            if (pDoc.Header.ModificationHistory.Current != null)
            {
                inputType = pDoc.Header.ModificationHistory.Current.AudioInputDeviceType;
            }
            else
            {
                pDoc.Header.ModificationHistory.Add(new PELVOVAN.Internal.Core.SpeechDocumentEditInfo());
                pDoc.Header.ModificationHistory.Current.AuthorName = name;
            }
            pDoc.Header.ModificationHistory.Current.ReportingGroupName = reportingGroupName;

            // Corrected text is set before BeginEditing so the edit is recorded against the
            // already corrected content.
            pDoc.SetCorrectedText(correctedText, PELVOVAN.Internal.Core.SpeechDocumentEditReason.DocumentCorrectedNormally);
            pDoc.BeginEditing(name, PELVOVAN.Internal.Core.SpeechDocumentEditReason.DocumentCorrectedNormally, -1, -1);

            //we still need to set the described below required fields:
            pDoc.Header.ModificationHistory.Current.ReportingGroupName = reportingGroupName;
            // The device type read before editing is written back here because BeginEditing may
            // start a new history entry; Unknown is used when there was no entry.
            pDoc.Header.ModificationHistory.Current.AudioInputDeviceType = inputType;

            // Sub-document and corrected text are added only for reporting-group training, so an
            // acoustic-only submission does not show up as a document in the list.
            if ((trainingFlags & TrainingFlags.DoReportingGroupTraining) == TrainingFlags.DoReportingGroupTraining)
            {
                //the AddCorrectedText must be called only when this CorrectedText is to appear in PELVOVAN 
                //MainWindow containing list of documents.
                //Otherwise when adding ReportingGroup with TrainingFlags.DoAcousticTraining only - 
                //adaptation still works fine, but the document appears in PELVOVAN UI.
                pDoc.AddSubDocument(ApplicationStringResources.AcousticAdaptationGroupCategoryName);
                pDoc.AddCorrectedText(correctedText);
            }
            //and submit this edited PublicSpeechDocument
            this._Submit(doc, ((trainingFlags & TrainingFlags.DoAcousticTraining) == TrainingFlags.DoAcousticTraining), ((trainingFlags & TrainingFlags.DoReportingGroupTraining) == TrainingFlags.DoReportingGroupTraining));
        }

        /// <summary>
        /// Shared by Submit, which always asks for both adaptations, and by the training-data
        /// paths, which pass the flags they were given.
        /// </summary>
        private void _Submit(PublicSpeechDocument doc, bool doAcousticAdaptation, bool doReportingGroupAdaptation)
        {
            String activationNote;
            try
            {
                // Licence check runs once before any retry; if it throws, the exception is
                // converted to the public type and nothing is uploaded. A note without an
                // exception is only logged as a warning.
                PELVOVANContainer.Activation.ActivationInternalIsAllowedAdaptationDataSubmit(out activationNote);
                if (!String.IsNullOrEmpty(activationNote))
                    PELVOVANContainer.CurrentLog.Warn(activationNote);
            }
            catch (Exception ex)
            {
                throw ObjectConverter.ConvertInternalExceptionToPublic(ex);
            }

            // The whole body is retried by Util.ReTryWithSync, so a reconnect is attempted on each
            // attempt when the server connection has dropped.
            Util.ReTryWithSync(async =>
            {
                // The retry helper passes an int; zero means asynchronous, any other value
                // synchronous, so the caller's own synchronous flag is not used for this upload.
                bool synchronous = (async == 0) ? false : true;

                // connect to the PELVOVAN Service if required
                if (!AppDataAccess.IsConnectedToServer)
                    AppDataAccess.ConnectToServer();

                // submit data
                if (doAcousticAdaptation)
                    AppDataAccess.AcousticAdaptationManager.SubmitDocument(doc.GetInternalSpeechDocument(), !doReportingGroupAdaptation, synchronous);
                // When both trainings are requested, the acoustic submission above gets false as
                // its second argument and this reporting-group submission gets true; with acoustic
                // only, the acoustic call gets true.
                if (doReportingGroupAdaptation)
                    AppDataAccess.ReportingGroupAdaptationManager.SubmitDocument(doc.GetInternalSpeechDocument(), true, synchronous);
            });
        }
    }
}
