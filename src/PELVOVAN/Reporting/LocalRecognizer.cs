using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using log4net;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Interfaces;
using NAudio.Wave;
using NAudio.Wave.Compression;
using SapiWrapperClr;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using Configuration = PELVOVAN.Internal.Common.Configuration;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Provides easy access to Rec-Engine
    /// </summary>
    internal class LocalRecognizer : IRecognizer, ISapiGrammars, IDisposable
    {
        private const int RecognizerNotActiveErrorCode = 282709;
        private const int GrammarLanguageMismatchErrorCode = -2147200942;

        /// <summary>
        /// The state starts Idle, and this class only ever moves it to Connected.
        /// </summary>
        private RecognizerConnectionState recognizerConnectionState = RecognizerConnectionState.Idle;
        private SapiWaveFormat _audioFormat;

        private AppDataAccessScope appAccessScope;
        private string topicFullName;
        private IFormatter formatter;
        private bool recordedExternaly;

        public event EventHandler<Internal.Core.CommandEventArgs> Command;
        public event EventHandler<HypothesisEventArgs> Hypothesis;
        public event EventHandler<RecognitionEventArgs> Recognition;
        public event EventHandler<FalseRecognitionEventArgs> FalseRecognition;
        public event EventHandler<RecognizerStateChangeEventArgs> RecognizerStateChanged;
        public event EventHandler<InterferenceEventArgs> Interference;
        public event EventHandler<StreamEventArgs> StreamStart;
        public event EventHandler<StreamEndEventArgs> StreamEnd;
        public event EventHandler<RecognizerConnectionStateChangedEventArgs> RecognizerConnectionStateChanged ;

        public RecognizerConnectionState RecognizerConnectionState
        {
            get { return this.recognizerConnectionState; }
        }

        /// <summary>
        /// Subscribers are notified only when the state actually changes. Setting the current state
        /// again, as Initialize followed by OpenRecognizer does, raises nothing.
        /// </summary>
        private void SetRecognizerConnectionState(RecognizerConnectionState theState)
        {
            if (this.recognizerConnectionState != theState)
            {
                this.recognizerConnectionState = theState;

                if (this.RecognizerConnectionStateChanged != null)
                {
                    this.RecognizerConnectionStateChanged(this, new RecognizerConnectionStateChangedEventArgs 
                    { RecognizerConnectionState = theState });
                }
            }
        }
        public ILocalDataCache LocalDataCache
        {
            get;
            set;
        }
        
        protected ISpeechEngine SpeechEngine
        {
            get;
            set;
        }

        
        protected PelvovanAudioPlug AudioPlug
        {
            get;
            set;
        }

        
        protected PelvovanRecognizer PelvovanRecognizer
        {
            get;
            set;
        }

        private bool HasBeenDisposed
        {
            get;
            set;
        }


        /// <summary>
        /// Creates an instance 
        /// </summary>
        public LocalRecognizer()
        {
            this.appAccessScope = AppDataAccess.Initialize();
            this.LocalDataCache = AppDataAccess.LocalDataCache;
            
            // The audio format is fixed at construction from configuration: Speex when enabled,
            // otherwise PCM. SetWaveFormat can replace it later; each new plug and each
            // deserialized result uses the value current at that moment.
            _audioFormat = new SapiWaveFormat(Configuration.Core.UseSpeex ? WaveFormatFactory.CreatePelvovanSpeexFormat(false) : WaveFormatFactory.CreatePcmFormat());
        }

        /// <summary>
        /// The finalizer runs only if Dispose() was never called, because Dispose() suppresses
        /// finalization. Dispose(false) releases nothing; it only marks the instance disposed
        /// before the missing Dispose is reported.
        /// </summary>
        ~LocalRecognizer()
        {
            Dispose(false);

            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }

        public void _FailSafeTest(Guid id, int value)
        {
        }

        /// <summary>
        /// Appends audio data to the input stream. This requires StartRecognitionFromExternalAudio to be called before.
        /// </summary> 
        /// <param name="data">Pcm samples in sapi audio format as defined in Sapi.h. (Sapi16kHz + PELVOVAN_ENC_8BITS)</param>
        /// <returns>Returns the amount of bytes that could be written to the stream.</returns>
        public int AppendAudio(byte[] data)
        {
            // A null array throws here, outside the try block, so that failure is not logged by
            // the handler below.
            int bytesToWrite = data.Length;
            int writtenBytes = 0;

            try
            {
                //Important: use writtenBytes return value to determine if all data could be written to the stream.
                writtenBytes = AudioPlug.AppendAudio(data, bytesToWrite);
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error("Appending audio data to PELVOVAN Recognizer AudioPlug failed.", e);
                PELVOVANContainer.CurrentLog.Info("Stack trace: ");
                throw;
            }

            return writtenBytes;

        }

        /// <summary>
        /// Authenticates the supplied user credentials against the internal recognizer store.
        /// Often used if printed final reports are required for reports created in the internal recognizer.
        /// </summary>
        /// <param name="userName">The user name to be authenticated</param>
        /// <param name="passwordHash">The password hash to use when authenticating the user</param>
        /// <param name="user">The user object</param>
        /// <returns>True if authentication is successful</returns>
        public AuthenticationResult AuthenticateUser(string userName, string passwordHash, out User user)
        {
            // The activation check runs after authentication, whatever its result. A returned
            // warning is only logged, and the login is blocked only when the check throws.
            var ret = this.LocalDataCache.AuthenticateUser(userName, passwordHash, out user);
            try
            {
                string clientSidelWarning = string.Empty;

                // Check whether the log-in is allowed in case of a counted number of recognizer instances:
                PELVOVANContainer.Activation.ActivationInternalIsAllowedFELogin(out clientSidelWarning);

                if (!string.IsNullOrEmpty(clientSidelWarning))
                {
                    PELVOVANContainer.CurrentLog.Warn(clientSidelWarning);
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Login of user '{0}' blocked because of {1}", userName, ex));
                throw;
            }

            return ret;
        }


        public bool CheckIfAcousticModelFilesAreLocked(bool isDelayedUpload)
        {
            return this.SpeechEngine.CheckIfAcousticModelFilesAreLocked(isDelayedUpload);
        }

        /// <summary>
        /// Emulates the specified utterance.
        /// </summary>
        /// <param name="text">The text to emulate.</param>
        /// <seealso cref="IRecognizer.Emulate"/> 
        public void Emulate(string text)
        {
            try
            {
                this.PelvovanRecognizer.EmulateRecognition(text);
            }
            catch (PELVOVANSapiException ex)
            {
                // Only the not-active error code becomes PELVOVANRecognizerNotActiveException;
                // every other engine error is rethrown unchanged.
                if (ex.ErrorCode == RecognizerNotActiveErrorCode)
                {
                    throw new PELVOVANRecognizerNotActiveException("PELVOVAN recognizer is not active.");
                }

                throw;
            }
        }

        /// <summary>
        /// Gets the report groups which can be selected on this FrontEnd.
        /// </summary>
        /// <param name="loginId">The windows user name for which report groups shall be retrieved.</param>
        /// <returns>A list of report groups.</returns>
        public ReportingGroupCollection GetAssignedReportingGroups(string loginId)
        {
            User user;
            // The user returned through the out parameter is discarded; only the group collection
            // is returned.
            return this.LocalDataCache.GetAssignedReportingGroups(loginId, true, out user);
        }

        /// <summary>
        /// Gets the report groups which can be selected on this FrontEnd.
        /// </summary>
        /// <param name="user">The user object for which assigned report groups shall be retrieved.</param>
        /// <returns>A list of report groups.</returns>
        public ReportingGroupCollection GetAssignedReportingGroupsByObject(User user)
        {
            return this.LocalDataCache.GetAssignedReportingGroupsByObject(user, true);
        }

        /// <summary>
        /// Retrieve the text blocks of the specified ReportGroup and topic.
        /// </summary>
        /// <param name="lang">English or German.</param>
        /// <param name="topicName">The topic name.</param>
        /// <returns>Can be empty if the report group doesn't contain any text block. Never returns null.</returns>
        public List<TextBlockWithContent> GetTextBlocks(SRLanguage lang, string topicName)
        {
            return this.LocalDataCache.GetTextBlocks(lang, topicName);
        }

        /// <summary>
        /// Initializes the PELVOVAN.
        /// </summary>
        public void Initialize()
        {
            // The state becomes Connected before any checks, so subscribers are notified even when
            // the method returns early below.
            SetRecognizerConnectionState(RecognizerConnectionState.Connected);

            string currentPELVOVANFrontendDir =
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // GetDirectoryName yields null or empty when the assembly location is empty or a root
            // path. The formatter then stays null, and results are deserialized without it.
            if (string.IsNullOrEmpty(currentPELVOVANFrontendDir))
            {
                PELVOVANContainer.CurrentLog.Error("Path of current Reporting binary must not be empty");
                return;
            }

            // All three files must exist; if any one is missing the formatter stays null and
            // nothing is logged.
            if (File.Exists(Path.Combine(currentPELVOVANFrontendDir, @"PELVOVAN.TwicoberUtilities.dll")) && // take the latest binary assemblies
                File.Exists(Path.Combine(currentPELVOVANFrontendDir, @"PELVOVAN.TwicoberUtilities.sword.txt")) && // take the latest swords
                File.Exists(Path.Combine(currentPELVOVANFrontendDir, @"PELVOVAN.TwicoberUtilities.serialization.xml"))) // take the latest serialization rules
            {
                PELVOVANContainer.CurrentLog.Debug("Use PELVOVAN.TwicoberUtilities");
                var _domainSetup = new AppDomainSetup
                {
                    ApplicationBase = currentPELVOVANFrontendDir
                };

                // ApplicationBase is the frontend directory, so the separate domain resolves the
                // formatter assembly from there. The object comes back as a cross-domain proxy,
                // which FormatterWrapper adapts to IFormatter.
                var appDomain = AppDomain.CreateDomain("PelvovanAppDomain", null, _domainSetup);

                try
                {
                    var wrapper = appDomain.CreateInstanceAndUnwrap("PELVOVAN.TwicoberUtilities", "PELVOVAN.TwicoberUtilities.Formatter");
                    formatter = new FormatterWrapper(wrapper);

                    using (var serialization = new StreamReader(Path.Combine(currentPELVOVANFrontendDir, @"PELVOVAN.TwicoberUtilities.serialization.xml")))
                    using (var sword = new StreamReader(Path.Combine(currentPELVOVANFrontendDir, @"PELVOVAN.TwicoberUtilities.sword.txt")))
                    {
                        // Both readers are disposed as soon as Initialize returns, so the
                        // formatter must consume them during this call.
                        formatter.Initialize(serialization, sword);
                    }

                    PELVOVANContainer.CurrentLog.Info("PELVOVAN.TwicoberUtilities successfully initialized");
                }
                catch (Exception ex)
                {
                    // do not use winform MessageBox.Show since it would block and pull up a message window. 
                    PELVOVANContainer.CurrentLog.Error("PELVOVAN.TwicoberUtilities could not be initialized", ex);
                }
            }
        }

        /// <summary>
        /// Loads the grammar from memory.
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <returns>Returns the RuleId</returns>
        /// <seealso cref="IRecognizer.LoadGrammar"/> 
        public ushort LoadWC3FormatGrammarFromMemory(byte[] dataBuffer)
        {
            // The three grammar loaders map errors the same way. The language mismatch code
            // becomes PELVOVANGrammarLanguageMismatch, compile errors become
            // PELVOVANGrammarCompileError, and all other engine, load and runtime errors become
            // PELVOVANGrammarLoadException. In every case the original exception is kept as the
            // inner exception.
            try
            {
                return this.PelvovanRecognizer.LoadWC3FormatGrammarFromMemory(dataBuffer);
            }
            catch (PELVOVANSapiException ex)
            {
                if (ex.ErrorCode == GrammarLanguageMismatchErrorCode)
                {
                    throw new PELVOVANGrammarLanguageMismatch(
                        "SapiRecognizer Load Grammar failed. " +
                        "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                        ex, true);
                }

                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
            catch (PELVOVANClrGrammarCompileError ex)
            {
                throw new PELVOVANGrammarCompileError("SapiRecognizer Load Grammar failed. ", ex, true);
            }
            catch (PELVOVANClrGrammarLoadException ex)
            {
                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
            catch (PELVOVANClrRuntimeException ex)
            {
                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
        }


        /// <summary>
        /// Loads the grammar from memory.
        /// </summary>
        /// <param name="dataBuffer">The data buffer.</param>
        /// <returns>Returns the RuleId</returns>
        /// <seealso cref="IRecognizer.LoadGrammar"/> 
        public ushort LoadSapiFormatGrammarFromMemory(byte[] dataBuffer)
        {
            // Errors are mapped exactly as in LoadWC3FormatGrammarFromMemory.
            try
            {
                return this.PelvovanRecognizer.LoadSapiFormatGrammarFromMemory(dataBuffer);
            }
            catch (PELVOVANSapiException ex)
            {
                if (ex.ErrorCode == GrammarLanguageMismatchErrorCode)
                {
                    throw new PELVOVANGrammarLanguageMismatch(
                        "SapiRecognizer Load Grammar failed. " +
                        "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                        ex, true);
                }

                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
            catch (PELVOVANClrGrammarCompileError ex)
            {
                throw new PELVOVANGrammarCompileError("SapiRecognizer Load Grammar failed. ", ex, true);
            }
            catch (PELVOVANClrGrammarLoadException ex)
            {
                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
            catch (PELVOVANClrRuntimeException ex)
            {
                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
        }
        
        public ushort LoadGrammarFromMemory(byte[] dataBuffer)
        {
            // Errors are mapped exactly as in LoadWC3FormatGrammarFromMemory; the returned value
            // is the rule id used by SetGrammarState and RemoveCustomGrammar.
            try
            {
                return this.PelvovanRecognizer.LoadGrammarFromMemory(dataBuffer);
            }
            catch (PELVOVANSapiException ex)
            {
                if (ex.ErrorCode == GrammarLanguageMismatchErrorCode)
                {
                    throw new PELVOVANGrammarLanguageMismatch(
                        "SapiRecognizer Load Grammar failed. " +
                        "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                        ex, true);
                }

                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
            catch (PELVOVANClrGrammarCompileError ex)
            {
                throw new PELVOVANGrammarCompileError("SapiRecognizer Load Grammar failed. ", ex, true);
            }
            catch (PELVOVANClrGrammarLoadException ex)
            {
                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
            catch (PELVOVANClrRuntimeException ex)
            {
                throw new PELVOVANGrammarLoadException(
                    "SapiRecognizer Load Grammar failed. " +
                    "The installed SR-Language for this Recognizer Instance does is not compatible with the presented Grammar Language.",
                    ex, true);
            }
        }

        public void RemoveCustomGrammar(ushort ruleId)
        {
            this.PelvovanRecognizer.RemoveCustomGrammar(ruleId);
        }

        /// <summary>
        /// Opens the recognizer.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="sessionId">The session id.</param>
        /// <param name="dictationState">if set to <c>true</c> RECO_ENGINE_ON state is activated.</param>
        /// <seealso cref="IRecognizer.OpenRecognizer"/>
        public void OpenRecognizer(Guid profileId, Guid sessionId, bool dictationState)
        {
            // open recognizer
            if (this.PelvovanRecognizer != null)
            {
                throw new PELVOVANInternalErrorException(
                    "SapiRecognizer Open failed, recognizer is not closed.");
            }

            string grammarPath = null;
            // SetUpActiveSessionData (or InitProfile) must run first. It assigns SpeechEngine and
            // topicFullName, which this method reads; without it SpeechEngine is null here.
            grammarPath = SpeechEngine.GetGrammarPath();

            PELVOVANContainer.CallGCCollect(new Guid("00000000-0000-0000-0000-000000000001"));
            this.PelvovanRecognizer = new PelvovanRecognizer(LogBridge.GetInstance()); //request memory allocation

            // The handlers are attached before Initialize, so events the recognizer raises during
            // initialization already reach this instance's subscribers.
            this.PelvovanRecognizer.Recognition += (string recognitionResult) =>
            {

                // _audioFormat is read when each result arrives, not when the handler is attached.
                // A later SetWaveFormat changes the BlockAlign used for every following result.
                PELVOVANRecognitionResult resultSentFromRecognizer = (this.formatter != null) ?
                    PELVOVANRecognitionResult.Deserialize(recognitionResult, _audioFormat.BlockAlign, formatter) : 
                    PELVOVANRecognitionResult.Deserialize(recognitionResult,_audioFormat.BlockAlign);

                var ctxId = resultSentFromRecognizer.Id;

                // An empty result Id marks a false recognition, and the raw serialized string is
                // forwarded as its Text. A non-empty result with no Recognition subscriber is
                // dropped.
                if (resultSentFromRecognizer.Id.Equals(Guid.Empty))
                {
                    if (this.FalseRecognition != null)
                    {
                        this.FalseRecognition(this, new FalseRecognitionEventArgs { Text = recognitionResult });
                    }
                }
                else if (this.Recognition != null)
                {
                    // The timestamp is taken in UTC when the result is forwarded, and only when a
                    // Recognition subscriber exists.
                    CommunicationTimeStamps cts = new CommunicationTimeStamps { N0_CreationTimeInitiatorSide = DateTime.UtcNow };
                    cts.Descriptor += "PELVOVANFrontend";

                    this.Recognition(this,
                                     new RecognitionEventArgs
                                         {
                                             Result = resultSentFromRecognizer,
                                             CommunicationTimeStamps = cts
                                         });
                }
            };

            this.PelvovanRecognizer.Command += (string commandInfoXML) =>
            {
                // If the XML does not deserialize to a phrase, it is reported as a false
                // recognition with the raw XML as its Text.
                PELVOVANPhraseInfo phraseInfo = PELVOVANPhraseInfo.DeSerializeFromXml(commandInfoXML);
                if (phraseInfo != null)
                {
                    // recognition (handled voice command)

                    if (this.Command != null)
                    {
                        this.Command(this, new Internal.Core.CustomCommandEventArgs
                                           {
                                               RuleId = phraseInfo.Rule != null ? phraseInfo.Rule.Id : 0,
                                               RuleName = phraseInfo.Rule != null ? phraseInfo.Rule.Name : null,
                                               Text = phraseInfo.Text,
                                               CommandInfoXML = commandInfoXML,
                                               PhraseInfo = phraseInfo,
                                           });
                    }
                }
                else if (this.FalseRecognition != null)
                {
                    // false recognition
                    this.FalseRecognition(this, new FalseRecognitionEventArgs { Text = commandInfoXML });
                }
            };
            this.PelvovanRecognizer.RecognizerStateChange += OnRecognizerStateChange;

            this.PelvovanRecognizer.Hypothesis += (string text) =>
                                                                      {
                                                                          if (this.Hypothesis != null)
                                                                          {
                                                                              // Hypothesis text is logged only when the
                                                                              // configuration flag is set and a Hypothesis
                                                                              // subscriber exists.
                                                                              if (Configuration.Core.LogSpeiHypothesisDetails)
                                                                              {
                                                                                  PELVOVANContainer.CurrentLog.Debug("Hypothesis returned from speech recognition: " + text);
                                                                              }

                                                                              this.Hypothesis(this, new HypothesisEventArgs { Text = text });
                                                                          }
                                                                      };

            this.PelvovanRecognizer.StreamStart += (uint streamNumber, UInt64 streamPosition) =>
            {
                PELVOVANContainer.CurrentLog.Info("Event received: StreamStart");

                if (this.StreamStart != null)
                {
                    this.StreamStart(this, new StreamEventArgs
                    {
                        StreamNumber = streamNumber,
                        StreamPosition = streamPosition,
                    });
                }
            };

            this.PelvovanRecognizer.StreamEnd += OnStreamEnd;

            this.PelvovanRecognizer.Interference += OnFrontendInterference;


            // A null topic or grammar path only produces a warning. Initialize is still called
            // with the null values.
            if ((this.topicFullName == null) || (grammarPath == null))
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format(
                                                                    "SapiRecognizer initialization might fail due to invalid parameters (profileId:{0} topic:{1} grammarPath:{2}) (topic or grammar path are null?)",
                                                                    profileId, 
                                                                    this.topicFullName,
                                                                    grammarPath));
            }

            // The named mutex is shared with Dispose, which takes it around the recognizer's
            // Dispose. This keeps recognizer initialization and teardown from overlapping across
            // processes that use the same name. The finally block releases it even when Initialize
            // throws.
            CustomMutex phoneWrite=null;
            try
            {
                phoneWrite=new CustomMutex(CommonConfiguration.PhoneSegmentWriteMutexName, CommonConfiguration.MutexSecurityIdentifier, 60000); // wait in multi platform solution
                phoneWrite.OpenAndLock();
                
                // If Initialize throws, PelvovanRecognizer stays assigned with its handlers
                // attached. Any later OpenRecognizer call on this instance then fails the closed
                // check, and only Dispose clears it.
                this.PelvovanRecognizer.Initialize(SpeechEngine.ProfileId, SpeechEngine.EngineId, this.topicFullName, grammarPath);
            }
            finally
            {
                if (phoneWrite != null)
                {
                    phoneWrite.Dispose();
                    phoneWrite = null; 
                }
            }

            // Adaptation is activated after Initialize, on the initialized recognizer.
            this.PelvovanRecognizer.ActivateAdaptation(AdaptationStatus.AcousticAdaptationStatus);

            // The ACM driver is registered only when the current format is Speex. A registration
            // failure aborts the open after the recognizer has already been initialized.
            if (_audioFormat.EncodingId == (int)WaveFormatEncoding.Extensible)
            {
                try
                {
                    AcmDriver.AddLocalDriver(CommonConfiguration.SpeexAcmDriverPath);
                }
                catch (Win32Exception ex)
                {
                    //-2147467259 --> unspecific error (which means that dll could not be loaded)
                    //-2147221430 --> the driver is already registered!
                    throw new PELVOVANInternalErrorException(
                     string.Format("SpeexAcmDriver could not be loaded. Assure that the driver is properly installed in path: {0}", CommonConfiguration.SpeexAcmDriverPath)
                     , ex, true);

                }
            }

            
            try
            {
                this.AudioPlug = new PelvovanAudioPlug(LogBridge.GetInstance());
            }
            catch (Exception ex)
            {
                throw new PELVOVANInternalErrorException("SapiRecognizer Open failed - unable to create PELVOVANAudioPlug.", ex, true);
            }

            // The plug gets the audio format before it is attached as the recognizer's input, so
            // the recognizer never sees an uninitialized plug.
            this.AudioPlug.Init(_audioFormat);
            this.PelvovanRecognizer.SetAudioInputPlug(this.AudioPlug);

            // Clearing the flag makes the next StartRecognition replace this plug with a new one.
            this.recordedExternaly = false;

            if (dictationState)
            {
                // activate reco engine
                this.PelvovanRecognizer.SetRuleState(0, true, null);
            }

            // If Initialize already set Connected, this raises no event, because the setter only
            // notifies on a real change.
            this.SetRecognizerConnectionState(RecognizerConnectionState.Connected);
        }

        /// <summary>
        /// Starts the audio input.
        /// </summary>
        public void StartRecognition()
        {
            // Unless SetAudioInputFile has run, every start disposes the current plug and attaches
            // a new one. Audio appended before this call is therefore not carried into the new
            // stream, so AppendAudio must follow StartRecognition. In this class only
            // OpenRecognizer clears the flag again, so once a file is set, later starts keep the
            // file input.
            if (!this.recordedExternaly)
            {
                // if the previous recognition was External, the old instance would non be disposed otherwise
                if (this.AudioPlug != null)
                {
                    this.AudioPlug.Dispose();
                }

                try
                {
                    this.AudioPlug = new PelvovanAudioPlug(LogBridge.GetInstance());
                }
                catch (Exception ex)
                {
                    throw new PELVOVANInternalErrorException(
                        "SapiRecognizer Open failed - unable to create PELVOVANAudioPlug.", ex, true);
                }

                this.AudioPlug.Init(_audioFormat);
                this.PelvovanRecognizer.SetAudioInputPlug(this.AudioPlug); // connect recognizer to audio connector
            }

            this.PelvovanRecognizer.StartRecognition();
        }

        /// <summary>
        /// Sets the cursor surroundings.
        /// </summary>
        /// <param name="cursorPosition">The cursor position.</param>
        /// <param name="allText">All text.</param>
        public void SetCursorSurroundings(int cursorPosition, SapiString allText)
        {
            string text = allText.ToString();

            // A position equal to the text length is accepted and places the cursor after the last
            // character. Example: for "abc", 3 is valid and 4 throws.
            if (cursorPosition > text.Length)
            {
                throw new PELVOVANInternalErrorException(
                    string.Format("SapiRecognizer SetCursorSurroundings: Cursor index out of bounds (text:{0}, cursorPosition:{1})!",
                    text,
                    cursorPosition));
            }

            this.PelvovanRecognizer.SetDictationCursorContext(text, cursorPosition);
            // The formatter receives the same cursor context only when Initialize loaded it.
            if(this.formatter != null)
            {
                this.formatter.SetCursorSurroundings(text, cursorPosition);
            }
        }

        /// <summary>
        /// Activates or deactivates the dictation state.
        /// </summary>
        /// <param name="state">Activation state (true=Active, false=Inactive).</param>
        public void SetDictationState(bool state)
        {
            this.PelvovanRecognizer.SetDictationState(state);
        }

        /// <summary>
        /// Activates or deactivates a grammar.
        /// </summary>
        /// <param name="ruleId">The grammar RuleId.</param>
        /// <param name="state">Activation state (true=Active, false=Inactive).</param>
        public void SetGrammarState(ushort ruleId, bool state)
        {
            this.PelvovanRecognizer.SetGrammarState(ruleId, state);
        }

        /// <summary>
        /// Sets up active session data. This consists of determining all participants.
        /// Also loads all statements and replacements which shall be used.
        /// </summary>
        /// <param name="loginName">The login name.</param>
        /// <param name="inputDeviceType">The input device type.</param>
        /// <param name="stringReportingGroupName">Name of the reporting group.</param>
        /// <param name="profileType">Type of the profile.</param>
        /// <seealso cref="IRecognizer.SetUpActiveSessionData"/> 
        public ActiveSessionInfo SetUpActiveSessionData(string loginName, InputDeviceType inputDeviceType, string stringReportingGroupName, ProfileType profileType)
        {
            PELVOVANContainer.CurrentLog.Debug("SetUpActiveSessionData");

            // This assigns SpeechEngine and topicFullName, which OpenRecognizer reads, so it must
            // run before the recognizer is opened.
            var ret = this.LocalDataCache.SetUpActiveSessionData(loginName, inputDeviceType, stringReportingGroupName, profileType);

            //Init profile in session.
            this.SpeechEngine = this.LocalDataCache.GetSpeechEngine(ret.EngineAndProfileId);

            // store topic name for later user when initializing the recognizer
            this.topicFullName = ret.Topic.Name;
                                                      
            return ret;
        }

        /// <summary>
        /// Stops the audio input and finalizes the audio source.
        /// </summary>
        public void StopRecognition()
        {
            PELVOVANContainer.CurrentLog.Debug("PelvovanRecognizer.StopRecognition()");

            this.PelvovanRecognizer.StopRecognition();
        }

        /// <summary>
        /// Tears down active session data.
        /// </summary>
        /// <seealso cref="IRecognizer.TearDownActiveSessionData"/> 
        public void TearDownActiveSessionData()
        {
            // The engine field is set to null after disposal, so repeated calls, including the one
            // from Dispose, do nothing.
            if (this.SpeechEngine != null)
            {
                this.SpeechEngine.Dispose();

                this.SpeechEngine = null;
            }
        }

        /// <summary>
        /// Adds a word to a custom grammar rule.
        /// </summary>
        /// <seealso cref="IRecognizer.InitCustomGrammar"/> 
        public void AddWord(ushort ruleId, string pronunciation, string word, string category, string timestamp)
        {
            try
            {
                this.PelvovanRecognizer.AddWord(ruleId, pronunciation, word, category, timestamp);
            }
            catch (Exception e)
            {
                var msg = string.Format("Initialization of custom grammar failed (AddWord '{0}', '{1}', '{2}', '{3}' '{4}')",
                    word, pronunciation, ruleId, category, timestamp);

                PELVOVANContainer.CurrentLog.Error(msg, e);
                throw;
            }
        }

        /// <summary>
        /// Clears the specified grammar rule.
        /// </summary>
        /// <seealso cref="IRecognizer.InitCustomGrammar"/> 
        public void ClearRule(ushort ruleId, string ruleName)
        {
            this.PelvovanRecognizer.ClearRule(ruleId, ruleName);
        }


        /// <summary>
        /// Sets the audio input file.
        /// </summary>
        /// <param name="audioPath">The audio path.</param>
        /// <seealso cref="IRecognizer.SetAudioInputFile"/> 
        public void SetAudioInputFile(string audioPath)
        {
            this.PelvovanRecognizer.SetAudioInputFile(audioPath);
            // The flag is set only after the call succeeds; if it throws, the next
            // StartRecognition still creates its own plug.
            this.recordedExternaly = true;
        }

        /// <summary>
        /// Sets textual context for the select and say grammar
        /// </summary>
        /// <param name="text">The textual context consisting of complete words only,
        /// separated by space</param>
        /// <seealso cref="IRecognizer.SetSelectAndSayContext"/> 
        public void SetSelectAndSayContext(SapiString text)
        {
            this.PelvovanRecognizer.SetGrammarWordSequenceData(text.ToString());
        }

        /// <summary>
        /// Switches the state of a grammar with specified name
        /// </summary>
        /// <param name="ruleId">The id of the rule to be switched</param>
        /// <param name="ruleName">The name of the rule to be switched</param>
        /// <param name="isActive">target state for the grammar</param>
        /// <seealso cref="IRecognizer.SwitchGrammarRule"/> 
        public void SwitchGrammarRule(ushort ruleId, string ruleName, bool isActive)
        {
            this.PelvovanRecognizer.SetRuleState(ruleId, isActive, ruleName);
        }

        /// <summary>
        /// Prepares the recognition as a whole (unspecific to FE, may be overriden by derived impls)
        /// </summary>
        /// <param name="initData">collection of information about the task that should be performed</param>
        /// <seealso cref="IRecognizer.PrepareRecognitionFromExternalLoop"/> 
        public void PrepareRecognition(string initData)
        {
        }

        /// <summary>
        /// Sets up the session data for the profile, fills in the context metadata and opens the recognizer.
        /// </summary>
        /// <param name="initData">collection of information about the task that should be performed</param>
        /// <param name="profileType">Type of the profile.</param>
        public void InitProfile(RecognitionContextMetadata initData, ProfileType profileType)
        {
            // The order matters: session data must exist before the ids are copied and before
            // OpenRecognizer reads SpeechEngine and the topic. The caller's initData object is
            // updated in place.
            ActiveSessionInfo resources = this.SetUpActiveSessionData(initData.AuthorName, initData.AudioInputDeviceType, initData.ReportingGroupName, profileType);

            initData.EngineAndProfileId = resources.EngineAndProfileId;
            initData.ProfileId = resources.ProfileId;
            initData.EngineId = resources.EngineId;

            initData.TopicName = resources.Topic.Name;
            initData.TopicVersion = resources.Topic.Version;
            initData.SRPackageVersion = resources.SRPackage.Version;

            initData.AcousticAdaptedAmountSeconds = resources.AcousticAdaptationAmountSeconds;
            initData.AddedUnknownWordCount = resources.ReportingGroup.AddedUnknownWordCount;
            initData.ReportingGroupAdaptationChars = resources.ReportingGroup.ReportingGroupAdaptationChars;
            initData.UnhandledUnknownWordCount = resources.ReportingGroup.UnhandledUnknownWordCount;

            // Dictation state is always true here, so the recognizer opens with the engine rule
            // active.
            this.OpenRecognizer(initData.EngineAndProfileId, initData.TopicPackageId, true);
        }

        /// <summary>
        /// Sets the wave format.
        /// </summary>
        /// <param name="wf">The wf.</param>
        public void SetWaveFormat(WaveFormat wf)
        {
            // The driver is registered only when switching to Speex from a different encoding. If
            // registration throws, the old format stays in place, because the assignment below is
            // skipped.
            if (_audioFormat.EncodingId != (int)wf.Encoding && wf.Encoding == WaveFormatEncoding.Extensible)
            {
                try
                {
                    AcmDriver.AddLocalDriver(CommonConfiguration.SpeexAcmDriverPath);
                }
                catch (Win32Exception ex)
                {
                    //-2147467259 --> unspecific error (which means that dll could not be loaded)
                    //-2147221430 --> the driver is already registered!
                    PELVOVANContainer.CurrentLog.Error(
                        string.Format("SpeexAcmDriver could not be loaded. Assure that the driver is properly installed in path: {0}",
                                      CommonConfiguration.SpeexAcmDriverPath),
                        ex);
                    throw;
                }
            }

            // The new format affects result deserialization immediately, and the audio plug only
            // from the next one created in StartRecognition or OpenRecognizer.
            this._audioFormat = new SapiWaveFormat(wf);
        }


        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> to release managed resources; otherwise only unmanaged resources will be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            // HasBeenDisposed is set in finally, so every later call, including one from the
            // finalizer, does nothing.
            try
            {
                if (!this.HasBeenDisposed)
                {   // stop sapi
                    // Managed teardown runs only from Dispose(). The order is recognizer, then
                    // plug, then engine, then the data access scope. An exception in any step is
                    // logged as a warning and not rethrown, and the steps after it do not run.
                    if (disposing)
                    {
                        // free resources
                        // first stop recognizer
                        try
                        {
                            if (this.PelvovanRecognizer != null)
                            {
                                CustomMutex phoneWrite = null;
                                try
                                {
                                    phoneWrite = new CustomMutex(CommonConfiguration.PhoneSegmentWriteMutexName, CommonConfiguration.MutexSecurityIdentifier,60000); // wait in multi platform solution, if another server instance live in another service
                                    phoneWrite.OpenAndLock();
                                    
                                    // The recognizer is disposed before the plug that was attached
                                    // to it as its audio input.
                                    PelvovanRecognizer.Dispose();
                                    this.PelvovanRecognizer = null;
                                }
                                finally
                                {
                                    if (phoneWrite != null)
                                    {
                                        phoneWrite.Dispose();
                                        phoneWrite = null;
                                    }
                                }
                            }
                            if (this.AudioPlug != null)
                            {
                                this.AudioPlug.Dispose();
                                this.AudioPlug = null;
                            }

                            // "close" engine
                            if (this.SpeechEngine != null)
                            {
                                this.TearDownActiveSessionData();
                            }

                            // The data access scope opened in the constructor is released last,
                            // after the engine it served.
                            if (this.appAccessScope != null)
                            {
                                this.appAccessScope.Dispose();
                                this.appAccessScope = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            PELVOVANContainer.CurrentLog.Warn(
                                "Could not dispose Recognizer. " +
                                "Perhaps dispose has been called before initialize. " +
                                "Otherwise could not activate sapi again for instance termination.",
                                ex);
                        }
                    }
                }
            }
            finally
            {
                this.HasBeenDisposed = true;
            }
        }

        private void OnRecognizerStateChange(ushort active)
        {
            PELVOVANContainer.CurrentLog.Info(string.Format("Event received: RecognizerStateChange: {0}", active));
            if (this.RecognizerStateChanged != null)
            {
                // Only the value 1 means active; any other value, such as 0 or 2, is reported as
                // inactive.
                this.RecognizerStateChanged(this, new RecognizerStateChangeEventArgs { Active = active == 1 ? true : false });
            }
        }

        private void OnStreamEnd(uint streamNumber, UInt64 streamPosition) // parameter list is as defined in PELVOVAN Documentation
        {
            PELVOVANContainer.CurrentLog.Info("Event received: StreamEnd");
            if (this.StreamEnd != null)
            {
                UInt64 bytesReceived;
                UInt64 bytesRead;
                // The statistics are read when the stream ends, so a difference between bytes the
                // plug received and bytes the engine read describes that stream. AudioPlug must be
                // non-null here.
                this.AudioPlug.GetStatistics(out bytesReceived, out bytesRead);
                this.StreamEnd(this, new StreamEndEventArgs { StreamNumber = streamNumber, StreamPosition = streamPosition, AudioPlugReceivedBytes = bytesReceived, SapiReadBytes = bytesRead });
            }
        }

        private void OnFrontendInterference(UInt32 streamNumber, UInt64 streamPosition, UInt16 interference)
        {
            // Any ushort value is cast, so values outside the enum are passed on as plain numbers.
            var siType = (SpeechInterferenceType) interference;
            string logMessage = string.Empty;
            // These three types get an extra hint in the log, because they indicate that no
            // grammar or rule is active for the incoming audio.
            if (siType == SpeechInterferenceType.RECO_E_GRAMMAR_NOT_ACTIVATED
                || siType == SpeechInterferenceType.RECO_E_NO_SPEECH_RULE_ACTIVATED
                || siType == SpeechInterferenceType.RECO_E_NO_VALID_RULE)
            {
                logMessage = string.Format("Event received: Interference - {0} (StreamNumber: {1}, StreamPosition: {2})"
                    + " Check if there is an active grammar! Otherwise Application would block!"
                    + " Further information: http://msdn.microsoft.com/en-us/library/ms720441(v=vs.85).aspx",
                    siType, streamNumber, streamPosition);
            }
            else
            {
                logMessage = string.Format("Event received: Interference - {0} (StreamNumber: {1}, StreamPosition: {2})"
                    + " Further information: http://msdn.microsoft.com/en-us/library/ms720457(v=vs.85).aspx",
                    siType, streamNumber, streamPosition);
            }
            
            PELVOVANContainer.CurrentLog.Info(logMessage);

            if (this.Interference != null)
            {
                this.Interference(this, new InterferenceEventArgs { SpeechInterference = siType });
            }
        }
    }
}
