/*
 * Runs speech recognition for a reporting session. It builds a recognizer for the reporting mode,
 * either a remote client for the remote mode or a local recognizer otherwise, and wires it into a
 * RecognizerSession together with grammar and text block repositories. The constructor also
 * records in Metadata whether audio comes from a file (simulation) or a live microphone.
 * InitSession loads the profile and subscribes to session events, and CloseSession detaches them
 * again. Documents can be created or opened only once a reporting group is set. Switching the
 * reporting group swaps in a new recognizer and grammar repository, and restores the old metadata
 * and subscription if the new recognizer cannot be set up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Internal.DataManagement;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.ReportingInternal;
using PELVOVAN.ReportingInternal.Exceptions;
using PELVOVAN.ReportingInternal.Interfaces;
using AuthenticationResult = PELVOVAN.CentralRepository.AuthenticationResult;

namespace PELVOVAN.Reporting {
  /// <summary>
  ///   The reporting object is the follow-up object of the <code>Authoring</code> object.
  /// </summary>
  internal class ReportingRecognizer : ReportingAuthoring {

    /// <summary>
    /// The active recognizer, used for authentication, text block lookup, reporting group queries
    /// and the grammar repository. SwitchCurrentReportingGroup replaces it and Dispose sets it to
    /// null.
    /// </summary>
    private IRecognizer recognizer;
    private ReportingModes reportingMode;
    /// <summary>
    /// Wraps the same GrammarRepository instance that is assigned to the session, so both see the
    /// same grammars. CloseSession sets it to null.
    /// </summary>
    private IReportingGrammarCollection grammarCollection;
    /// <summary>
    /// Read only by GetNewRecognizer, and only when it builds the remote client.
    /// </summary>
    private string serverAddress;
    /// <summary>
    /// Makes Dispose(bool) run its cleanup at most once.
    /// </summary>
    private bool disposed;

    /// <summary>
    /// The order of steps matters. serverAddress is stored before the try so GetNewRecognizer can
    /// read it, and the recognizer must exist before the session receives it and before the grammar
    /// repository is built from it as ISapiGrammars. A missing sound control or UI controller, or
    /// unset audio input, fails before anything is created.
    /// </summary>
    internal ReportingRecognizer(SoundControl soundControl, UIElementController uiElementController, ReportingModes reportingMode, string serverAddress) : base(soundControl) {
      this.serverAddress = serverAddress;
      try {
        if (soundControl == null || uiElementController == null) {
          throw new PELVOVANInternalErrorException(@"Sound control or UI element controller missing!");
        }
        if (!soundControl.IsAudioInputSet) {
          throw new PELVOVANAudioSourceException();
        }
        UiElementController = uiElementController;
        this.reportingMode = reportingMode;
        recognizer = GetNewRecognizer(this.reportingMode);
        SessionObject = new RecognizerSession(GetNewSpeechDocumentEditReason(this.reportingMode), soundControl);
        (SessionObject as RecognizerSession).SetRecognizer(recognizer);
        var grammarRepository = new GrammarRepository((ISapiGrammars)recognizer);
        grammarCollection = new ReportingGrammarCollection(grammarRepository);
        SessionObject.GrammarRepository = grammarRepository;
        var textBlockRepository = new TextBlockRepository();
        SetTextBlockRepository(new ReportingTextBlockCollection(textBlockRepository));
        SessionObject.TextBlockRepository = textBlockRepository;
        // A file source switches Metadata to simulation and keeps the file's quality as the device
        // type. SwitchAudioInputFile later requires any replacement file to match this quality.
        if (soundControl.IsFileAudioSource) {
          Metadata.AudioInputType = AudioInputType.Simulation;
          Metadata.AudioInputDeviceType = soundControl.AudioSourceFile.Quality;
          Metadata.AudioInputFileName = soundControl.AudioSourceFile.Path;
        } else {
          Metadata.AudioInputType = AudioInputType.LiveMicrophone;
          Metadata.AudioInputDeviceType = default(InputDeviceType);
        }
      } catch (Exception e) {
        // On any failure the partly built session and recognizer are released. Remote connection
        // and URI format errors are rethrown unchanged; every other exception is passed to
        // NotifyConstructorFailed instead.
        if (SessionObject != null) {
          SessionObject.Dispose();
          SessionObject = null;
        }
        Dispose();
        if (!(e is PELVOVANRemoteConnectionException) && !(e is UriFormatException)) {
          PELVOVANConstructorFailedException.NotifyConstructorFailed(this, e);
        } else {
          throw;
        }
      }
    }

    #region Public Events, EventHandlers and Delegates

    /// <summary>
    ///   recognition event. raised whenever a new hypothesis is available.
    /// </summary>
    public new event EventHandler<HypothesisEventArgs> HypothesisEvent;

    #endregion

    #region Public Methods

    /// <summary>
    ///   Returns the grammar collection
    /// </summary>
    internal override IReportingGrammarCollection GrammarRepository { get => grammarCollection; }
    /// <summary>
    ///   True, if recognition topic is already active
    /// </summary>
    internal override bool IsRecognitionTopicActive {
      get {
        // Null-safe at each step, so it returns false when there is no session or no grammar
        // repository, rather than throwing.
        return SessionObject != null && SessionObject.GrammarRepository != null && SessionObject.GrammarRepository.IsDictationActive;
      }
    }
    /// <summary>
    ///   Returns the reporting mode
    /// </summary>
    internal override ReportingModes ReportingMode { get { return reportingMode; } }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Loads the recognizer profile as Standard before the base initializes the session, then
    /// subscribes to recording level, command and hypothesis events. If the session still reports
    /// that it is not fully initialized after all this, it throws.
    /// </summary>
    internal override void InitSession() {
      recognizer.InitProfile(Metadata, ProfileType.Standard);
      base.InitSession();

      SessionObject.RecordingAudioLevelChanged += SessionAudioLevelChanged;
      
      SessionObject.Command += SessionCommand;

      // file recognition specific
      var specificSessionObject = (RecognizerSession) SessionObject;
      // Subscribed only for a file audio source. CloseSession uses the same test, so the subscribe
      // and unsubscribe stay paired.
      if (SoundControl.IsFileAudioSource) {
        specificSessionObject.RecognitionFromFileFinished += SessionRecognitionFromFileFinished;
      }
      specificSessionObject.CurrentHypothesis += RaiseHypothesisEvent;

      if (!SessionObject.IsFullyInitialized) {
        throw new Exception(@"Session not initialized! This must never happen!");
      }
    }

    /// <summary>
    /// With no session it only calls the base. Otherwise it detaches the session handlers, drops
    /// the grammar and text block collections, and releases the UI controller's session before the
    /// base closes it.
    /// </summary>
    internal override void CloseSession() {
      if (SessionObject != null) {
        SessionObject.SessionStateChanged -= SessionStateChanged;
        SessionObject.AudioLengthChanged -= SessionAudioLengthChanged;
        SessionObject.AudioPositionChanged -= SessionAudioPositionChanged;
        SessionObject.RecordingAudioLevelChanged -= SessionAudioLevelChanged;
        SessionObject.PlaybackAudioLevelChanged -= SessionAudioLevelChanged;
        SessionObject.Command -= SessionCommand;
        // The as cast means the recognizer-specific handlers are skipped when the session is not a
        // RecognizerSession, instead of throwing.
        var specificSessionObject = SessionObject as RecognizerSession;
        if (specificSessionObject != null) {
          if (SoundControl.IsFileAudioSource) {
            specificSessionObject.RecognitionFromFileFinished -= SessionRecognitionFromFileFinished;
          }
          specificSessionObject.CurrentHypothesis -= RaiseHypothesisEvent;
        }
        grammarCollection = null;
        SetTextBlockRepository(null);
        UiElementController.ReleaseSession();
      }
      base.CloseSession();
    }

    internal override void DumpContent() {
    }

    /// <summary>
    /// Fails with the session's current state unless a user is logged on; otherwise it hands the
    /// text to the recognizer session as if it had been spoken.
    /// </summary>
    internal override void EmulateSpeechRecognition(string text) {
      if (!IsUserLoggedOn()) {
        throw new SessionStateException(@"Operation not allowed while user is not logged on!", SessionObject.State);
      }
      ((RecognizerSession)SessionObject).EmulateSpeechRecognition(text);
    }

    /// <summary>
    /// Builds a sorted set with no duplicates from the graphemes of the unknown words found in the
    /// current document. For example, occurrences foo, bar, foo give {bar, foo}. With no session or
    /// no document the set is empty.
    /// </summary>
    internal override ISet<string> ListUnknownWords() {
      var retVal = new SortedSet<string>();

      if (SessionObject != null && SessionObject.SpeechDocument != null) {
        using (var recogAdaptation = new ReportingGroupAdaptation()) {
          recogAdaptation.Initialize(Metadata.ProfileId, Metadata.EngineId, Metadata.EngineAndProfileId, string.Empty, null);
          var unknownWordOccurrences = recogAdaptation.ProcessDocument(SessionObject.SpeechDocument, false);
          foreach (var occurrence in unknownWordOccurrences) {
            retVal.Add(occurrence.Grapheme);
          }
        }
      }
      return retVal;
    }

    internal override void NewDocument(byte[] content = null, string type = null) {
      if (Metadata.ReportingGroupId == UniqueObject<long>.NotInitializedId) {
        throw new PELVOVANReportingGroupNotSetException();
      }
      if (Metadata.ReportingGroupGuid == InstalledObjectWithIntAndExtraGuid.NotInitializedGuidValue) {
        throw new PELVOVANReportingGroupNotSetException();
      }

      // Checked after the reporting group id and guid, both of which must be initialized first.
      // The document is opened with the names of the text controls.
      if (UiElementController.ActiveUIElementCount == 0) {
        throw new PELVOVANMissingUIElementException();
      }
      var textBoxNames = UiElementController.GetTextControlNames();
      SessionObject.OpenDocument(textBoxNames);

      // init document content
      if (content != null && type != null && type == "application/rtf") {
        SessionObject.InsertTextBlock(content);
      }

      PELVOVANContainer.CurrentLog.Info(string.Format(@"new document: user={0} reporting={1} mode={2} profile={3}", SessionObject.AuthorName, Metadata.ReportingGroupName, ReportingMode, Metadata.EngineAndProfileId));

      if (!SoundControl.IsAudioInputSet) {
        PELVOVANContainer.CurrentLog.Info(@"audio input not set !");
      } else if (SoundControl.IsFileAudioSource) {
        PELVOVANContainer.CurrentLog.Info(string.Format(@"audio input file: {0}", SoundControl.AudioSourceFile.Path));
      } else {
        // log audio info
        var dev = SoundControl.RecordingDevice;
        PELVOVANContainer.CurrentLog.Info(string.Format(@"audio input device: {0} / {1} / {2} / {3} Hz / {4} Bit / {5} %", dev.Name, dev.Description, dev.ID, dev.BitsPerSample, dev.SamplesPerSecond, dev.Volume));
      }
    }

    /// <summary>
    /// Requires the same reporting group checks as NewDocument. Once the base has opened the
    /// document and bound the UI, every speech-enabled element must be bound. Otherwise the unbound
    /// names are logged and an exception is thrown, even though the base has already opened the
    /// document.
    /// </summary>
    internal override void OpenDocument(SpeechDocumentCore document, InternalBindUIDelegate<object> bindUI) {
      if (Metadata.ReportingGroupId == UniqueObject<long>.NotInitializedId) {
        throw new PELVOVANReportingGroupNotSetException();
      }
      if (Metadata.ReportingGroupGuid == InstalledObjectWithIntAndExtraGuid.NotInitializedGuidValue) {
        throw new PELVOVANReportingGroupNotSetException();
      }

      base.OpenDocument(document, bindUI);

      var notBoundControls = UiElementController.SpeechEnabledUiElements.FindAll(x => !x.IsBoundToDocument);
      if (notBoundControls.Count > 0) {
        PELVOVANContainer.CurrentLog.Error(string.Format("not bound controls: {0}", String.Join(" | ", notBoundControls.Select(x => x.Name))));
        throw new PELVOVANOpenDocumentException(@"Cannot open document for recognition because not all UI elements are bound.", PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.ControlsNotBound);
      }

      PELVOVANContainer.CurrentLog.Info(string.Format(@"open document: user={0} reporting={1} profile={2}", SessionObject.AuthorName, Metadata.ReportingGroupName, Metadata.EngineAndProfileId));
      if (SoundControl.IsAudioInputSet) {
        if (SoundControl.IsFileAudioSource) {
          PELVOVANContainer.CurrentLog.Info(string.Format(@"audio input file: {0}", SoundControl.AudioSourceFile.Path));
        } else {
          // log audio info
          var dev = SoundControl.RecordingDevice;
          PELVOVANContainer.CurrentLog.Info(string.Format(@"audio input device: {0} / {1} / {2} / {3} Hz / {4} Bit / {5} %", dev.Name, dev.Description, dev.ID, dev.BitsPerSample, dev.SamplesPerSecond, dev.Volume));
        }
      }
    }

    /// <summary>
    /// Allowed only when the constructor chose simulation, and only with the same quality as the
    /// original file. It just replaces the stored file name, which Record uses on its next file
    /// start.
    /// </summary>
    internal override void SwitchAudioInputFile(string filename, InputDeviceType quality) {
      if (Metadata.AudioInputType != AudioInputType.Simulation) {
        throw new PELVOVANNotAllowedException(
          @"Changing the input file (simulator-mode) is only allowed if recording is started with recording from file!", NotAllowedReasons.WrongUsage);
      }
      if (quality != Metadata.AudioInputDeviceType) {
        throw new PELVOVANNotAllowedException(
          @"The desired device type is not compatible with the device type that was initially used!", NotAllowedReasons.WrongUsage);
      }
      Metadata.AudioInputFileName = filename;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Connects the recognizer first if it is not connected. Library exceptions pass through; any
    /// other exception is wrapped as an internal error. Any result other than Authenticated becomes
    /// a logon exception that carries the result.
    /// </summary>
    internal override User AuthenticateUser(string name, string password) {
      var retVal = default(User);
      var authResult = AuthenticationResult.InvalidPassword;
      try {
        if (recognizer.RecognizerConnectionState != RecognizerConnectionState.Connected) {
          recognizer.Initialize();
        }
        authResult = recognizer.AuthenticateUser(name, password, out retVal);
      } catch (PELVOVANExceptionBase) {
        throw;
      } catch (Exception e) {
        throw new PELVOVANInternalErrorException("An internal exception occurred while authenticating user", e, true);
      }

      if (authResult != AuthenticationResult.Authenticated) {
        throw new PELVOVANInternalUserLogonException(name, authResult);
      }

      return retVal;
    }

    /// <summary>
    /// A name equal to the current group returns at once. Metadata is copied first because the base
    /// call changes it, and the copy is needed to roll back.
    /// </summary>
    internal override void SwitchCurrentReportingGroup(string reportingGroupName) {
      // no need to do anything
      if (reportingGroupName == Metadata.ReportingGroupName) {
        return;
      }
      // backup old content
      var backupMetadata = new RecognitionContextMetadata(Metadata);

      // set the repro group name
      base.SwitchCurrentReportingGroup(reportingGroupName);

      // now try to create the new recognizer
      var oldRecognizerObject = recognizer;
      // The old recognizer is unhooked so it reports no connection changes while the new one is
      // built. The catch block hooks it up again.
      oldRecognizerObject.RecognizerConnectionStateChanged -= RecognizerConnectionStateChanged;
      IRecognizer newRecognizerObject = null;
      try {
        newRecognizerObject = GetNewRecognizer(reportingMode);
        // The profile type follows the mode. FrontendRecognition uses Standard,
        // FrontendRecognitionRemote uses Remote, and every other mode uses Raw.
        switch (reportingMode) {
        case ReportingModes.FrontendRecognition:
          newRecognizerObject.InitProfile(Metadata, ProfileType.Standard);
          break;
        case ReportingModes.FrontendRecognitionRemote:
          newRecognizerObject.InitProfile(Metadata, ProfileType.Remote);
          break;
        default:
          newRecognizerObject.InitProfile(Metadata, ProfileType.Raw);
          break;
        }
      } catch (Exception) {
        if (newRecognizerObject != null) {
          newRecognizerObject.Dispose();
          newRecognizerObject = null;
        }
        oldRecognizerObject.RecognizerConnectionStateChanged += RecognizerConnectionStateChanged;
        // restore metadata
        Metadata = backupMetadata;
        base.SwitchCurrentReportingGroup(backupMetadata.ReportingGroupName);

        // inform app about failure
        throw;
      }
      // Success path: the session and a new grammar repository take the new recognizer. The text
      // block repository is replaced only when the language changed. The old recognizer is
      // disposed last, after nothing points to it.
      recognizer = newRecognizerObject;
      // update session
      // ReSharper disable once PossibleNullReferenceException
      (SessionObject as RecognizerSession).SetRecognizer(recognizer);
      var newGrammarRepository = new GrammarRepository((ISapiGrammars)recognizer);
      grammarCollection = new ReportingGrammarCollection(newGrammarRepository);
      SessionObject.GrammarRepository = newGrammarRepository;
      if (backupMetadata.Language != Metadata.Language) {
        var newTextBlockRepository = new TextBlockRepository();
        SetTextBlockRepository(new ReportingTextBlockCollection(newTextBlockRepository));
        SessionObject.TextBlockRepository = newTextBlockRepository;
      }
      oldRecognizerObject.Dispose();
      oldRecognizerObject = null;
}

#endregion

#region SI_FailSafeTest

/// <summary>
/// Forwards only when the session is a RecognizerSession; otherwise the call does nothing.
/// </summary>
internal void _FailSafeTest(Guid dgnModuleGuid, int moduleReturnValue) {
  var session = SessionObject as RecognizerSession;
  if (session != null) {
    session._FailSafeTest(dgnModuleGuid, moduleReturnValue);
  }
}

#endregion

#region Protected (documented inherited) members

protected override List<TextBlockWithContent> GetTextBlocks(SRLanguage language, string apiVersion) {
  return recognizer.GetTextBlocks(language, apiVersion);
}

/// <summary>
/// Accepts a document only if its modification history holds a last recognition session entry;
/// otherwise it throws with the document ID.
/// </summary>
protected override void CheckDocumentForSessionTypeConsistency(SpeechDocumentCore doc) {
  var lastEditInfo = doc.Header.ModificationHistory.GetLastRecognitionSession();
  if (lastEditInfo == null) {
    throw new PELVOVANDocumentIsNotAppropriateException(doc.Header.DocumentID, @"Modification history empty or inconsistent! Cannot find entry that describes last session.");
  }
}

protected override ReportingGroupCollection GetAssignedReportingGroups(User user) {
  var retVal = null as ReportingGroupCollection;
  retVal = recognizer.GetAssignedReportingGroupsByObject(user);
  return retVal;
}

// starts recording
protected override void Record() {
  // A live microphone records through the session. A file source recognizes from the stored file
  // name, and a null or empty name throws an audio source exception.
  if (Metadata.AudioInputType == AudioInputType.LiveMicrophone) {
    SessionObject.Record();
  } else {
    if (!string.IsNullOrEmpty(Metadata.AudioInputFileName)) {
      ((RecognizerSession)SessionObject).RecognizeFromFile(Metadata.AudioInputFileName);
    } else {
      throw new PELVOVANAudioSourceException();
    }
  }
}

/// <summary>
/// Relays connection state changes from whichever recognizer is subscribed, so the app sees them
/// through the base class.
/// </summary>
protected void RecognizerConnectionStateChanged(object sender, RecognizerConnectionStateChangedEventArgs e) {
  RaiseRemoteConnectionStateChanged(e);
}

#endregion

#region IDisposable implementation

/// <summary>
/// Called by the base class and the destructor.
/// </summary>
/// <param name="disposing">True if caller is Dispose(), indicating to release all managed resources in addition to the resources that are always released by this method.
/// False if caller is the finalizer, indicating to release the minimum of resources that are needed before the destructing process of the whole object can complete.</param>
protected override void Dispose(bool disposing) {
  // prohibit multiple invokation
  if (disposed) {
    return;
  }

  // The handler is removed before the recognizer is disposed, so disposal raises nothing back into
  // this object.
  if (recognizer != null) {
    recognizer.RecognizerConnectionStateChanged -= RecognizerConnectionStateChanged;
    recognizer.Dispose();
    recognizer = null;
  }

  // set disposed flag
  disposed = true;

  // always call the base
  base.Dispose(true);
}

#endregion

#region Private Methods

/// <summary>
/// The handler is attached before Initialize, so any connection change raised during initialization
/// is relayed. If Initialize throws, the new instance is disposed and the exception rethrown, so
/// callers never receive a recognizer that failed to initialize.
/// </summary>
private IRecognizer GetNewRecognizer(ReportingModes reportingMode) {
  IRecognizer retVal;
  switch (reportingMode) {
  // Only the remote mode connects to serverAddress. The local modes run a local recognizer.
  case ReportingModes.FrontendRecognitionRemote:
    retVal = new RemoteRecognizerClient(serverAddress);
    break;
  default:
    retVal = new LocalRecognizer();
    break;
  }

  try {
    retVal.RecognizerConnectionStateChanged += RecognizerConnectionStateChanged;
    retVal.Initialize();
  } catch(Exception) {
    retVal.Dispose();
    retVal = null;
    throw;
  }

  return retVal;
}

private SpeechDocumentEditReason GetNewSpeechDocumentEditReason(ReportingModes reportingMode) {
  switch (reportingMode) {
  // Recorded as recognition sessions in the document history, so that the document can be opened
  // again by this session type (CheckDocumentForSessionTypeConsistency).
  case ReportingModes.FrontendRecognitionRemote:
    return SpeechDocumentEditReason.FrontendRemote;
  default:
    return SpeechDocumentEditReason.FrontEndRecognition;
  }
}

/// <summary>
/// Copying the event to a local before the null check keeps a handler removed between the check and
/// the call from causing a null reference.
/// </summary>
private void RaiseHypothesisEvent(object sender, HypothesisEventArgs e) {
  var propertyCopy = HypothesisEvent;
  if (propertyCopy != null) {
    propertyCopy(sender, e);
  }
}

#endregion
}
}
