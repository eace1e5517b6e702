using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using PELVOVAN.ReportingInternal;
using PELVOVAN.ReportingInternal.Exceptions;
using static PELVOVAN.Localization.StringConstants;
namespace PELVOVAN.Reporting
{
  /// <summary>
  /// This derived implementation of a <see cref="IReporting"/> object will provide for the 
  /// authoring of documents by providing access to a 
  /// <see cref="DigitalDictationSession"/>. The operation of this class is to enable 
  /// automatic transcription of a provided source.
  /// </summary>
  internal class ReportingDictation : ReportingAuthoring
  {
    #region Constructors_n_Destructor
    /// <summary>
    /// <see cref="ReportingDictation"/> constructor
    /// </summary>
    /// <param name="soundControl">The <see cref="SoundControl"/> that this session
    /// instance will return through the <see cref="IReportingSession.SoundControl"/>
    /// property</param>
    internal ReportingDictation(SoundControl soundControl)
      : base(soundControl)
    {
      // Null and unset audio input are rejected before any session object is created, so nothing
      // needs disposing on these paths.
      if (soundControl == null)
        throw new PELVOVANInternalErrorException(InvalidConstructorSoundControlMessage);
      // Ensure that audio source has been set by consumer
      if (!soundControl.IsAudioInputSet)
        throw new PELVOVANAudioSourceException();
      try
      {
        // Create a DigitalDictationSession instance, which will aggregate all wrapper 
        // implementations we need to create the session object:
        DigitalDictationSession session = new DigitalDictationSession(soundControl);
        SessionObject = session;
        // Set the audio-input metadata
        if (soundControl.IsFileAudioSource)
        {
          Metadata.AudioInputType = AudioInputType.File;
          Metadata.AudioInputDeviceType = soundControl.AudioSourceFile.Quality;
          Metadata.AudioInputFileName = soundControl.AudioSourceFile.Path;
        }
        else
        {
          Metadata.AudioInputType = AudioInputType.Mic;
          Metadata.AudioInputDeviceType = InputDeviceType.Unknown;
        }
      }
      catch (Exception ex)
      {
        // SessionObject is non-null here only if the failure came after assignment, e.g. while
        // reading the audio source file.
        if (SessionObject != null)
        {
          SessionObject.Dispose();
          SessionObject = null;
        }
        PELVOVANConstructorFailedException.NotifyConstructorFailed(this, ex);
      }
    }
    #endregion

    internal override ReportingModes ReportingMode
    {
      get
      {
        return ReportingModes.DigitalDictation;
      }
    }

    #region ReportingInternal_Manipulation_Methods

    /// <summary>
    /// Initializes the new session.
    /// </summary>
    /// <exception cref="PELVOVANNotInitializedException">
    /// Thrown when invoked and members have not been provided to initialize
    /// a new document.
    /// </exception>
    /// <exception cref="PELVOVANUserIncompleteException">
    /// The specified user has not completed enrollment, so the PELVOVANSession
    /// cannot open the user's profile. 
    /// The isForClone property is true and the
    /// original user was not enrolled using the configuration required for the
    /// specified new user.
    /// </exception>
    internal override void InitSession()
    {
      base.InitSession();
      // The pattern match skips subscription if the base replaced the session with another type.
      if (SessionObject is DigitalDictationSession session)
      {
        session.AudioLengthChanged += SessionAudioLengthChanged;
        session.RecordingAudioLevelChanged += SessionAudioLevelChanged;
        session.AudioPositionChanged += SessionAudioPositionChanged;
      }
    }

    /// <summary>
    /// Closes the session.
    /// </summary>
    internal override void CloseSession()
    {
      if (SessionObject != null)
      {
        // Unsubscribes the same three handlers added in InitSession so a closed session does not
        // keep this object alive through its events.
        if (SessionObject is DigitalDictationSession session)
        {
          session.AudioLengthChanged -= SessionAudioLengthChanged;
          session.RecordingAudioLevelChanged -= SessionAudioLevelChanged;
          session.AudioPositionChanged -= SessionAudioPositionChanged;
        }
      }
      base.CloseSession();
    }

    /// <summary>
    /// Template arguments are ignored; a dictation document is always opened from the fixed
    /// new-dictation ID.
    /// </summary>
    internal override void NewDocument(byte[] templateBytes = null, string templateFullPath = null)
    {
      SessionObject.OpenDocument(new[] { SpeechDocumentCore.NewDigitalDictationID });

      PELVOVANContainer.CurrentLog.Info(string.Format(AuthorSessionStartedMessage,
        SessionObject.AuthorName, Metadata.ReportingGroupName, ReportingMode));
    }

    internal override void OpenDocument(SpeechDocumentCore document, InternalBindUIDelegate<object> binderFunc)
    {
      // The binder is dropped because a dictation session has no UI to bind.
      base.OpenDocument(document, null);
      PELVOVANContainer.CurrentLog.Info(string.Format(AuthorSessionWithDocumentStartedMessage,
        SessionObject.AuthorName, Metadata.ReportingGroupName));
    }

    /// <summary>
    /// Sets the reporting group name for this session.
    /// </summary>
    /// <param name="requested">Unit name to assign to this session.</param>
    /// <exception cref="PELVOVANInternalConflictException">
    /// Fired when the specified reporting group isn't found.
    /// </exception>
    internal override void SetReportingGroup(string requested)
    {
      // With credential checks on, the base validates the group; otherwise a new group object is
      // built from the name alone, and its Id, Guid, language and topic package come from its
      // defaults.
      if (!OmitCredentialCheck)
      {
        base.SetReportingGroup(requested);
        return;
      }
      var reportingGroup = new ReportingGroup();
      reportingGroup.Name = requested;
      CurrentReportingGroup = reportingGroup;
      Metadata.ReportingGroupId = CurrentReportingGroup.Id;
      Metadata.ReportingGroupGuid = CurrentReportingGroup.Guid;
      Metadata.ReportingGroupName = CurrentReportingGroup.Name;
      Metadata.Language = CurrentReportingGroup.Language;
      Metadata.TopicPackageId = CurrentReportingGroup.TopicPackageId;
    }

    internal override void SwitchAudioInputFile(string fileName, InputDeviceType quality)
    {
      // Only allowed for sessions created from a file source, and the new file must have the same
      // quality as the original.
      if (Metadata.AudioInputType != AudioInputType.File)
        throw new PELVOVANNotAllowedException(SwitchAudioInputFileWrongUsage,
          NotAllowedReasons.WrongUsage);
      if (quality != Metadata.AudioInputDeviceType)
        throw new PELVOVANNotAllowedException(SwitchAudioInputFileQualityDoesNotMatch,
          NotAllowedReasons.WrongUsage);
      Metadata.AudioInputFileName = fileName;
    }

    /// <summary>
    /// Switches the current reporting group.
    /// </summary>
    /// <param name="requested">The requested.</param>
    /// <exception cref="PELVOVANInternalArgumentException">
    /// Fired when the specified <paramref name="requested" /> is not available
    /// </exception>
    internal override void SwitchCurrentReportingGroup(string requested)
    {
      // Same-name requests return early, so the base switch and the session update are skipped.
      if (requested == Metadata.ReportingGroupName)
        return;
      base.SwitchCurrentReportingGroup(requested);

      (SessionObject as DigitalDictationSession).ReportingGroupName = requested;
    }

    /// <summary>
    /// This method's purpose is to dump the locally cached session content.
    /// </summary>
    internal override void DumpContent()
    {
      // Do nothing: Since this is an digital dictation, there is no UI
    }
    #endregion

    protected override  void CheckDocumentForSessionTypeConsistency(
      SpeechDocumentCore speechDocument)
    {
      SpeechDocumentEditInfo mostRecentDigitalDictationSession =
        speechDocument.Header.ModificationHistory.GetLastDigitalDictationSession();
      // The document must contain at least one digital dictation session in its history.
      if (mostRecentDigitalDictationSession == null)
        throw new PELVOVANDocumentIsNotAppropriateException(
          speechDocument.Header.DocumentID,
          DocumentNotAppropriateForDigitalDictation);

      // Most recent edit must have one of the accepted edit reasons.
      SpeechDocumentEditInfo mostRecentEdit = speechDocument.Header.ModificationHistory.Current;
      // Only a clone or automatic foreign-word corrections are accepted as the latest edit; any
      // other reason rejects the document.
      if (mostRecentEdit.EditReason != SpeechDocumentEditReason.DocumentClone &&
          mostRecentEdit.EditReason != SpeechDocumentEditReason.DigitalDictationAutoForeignWordCorrections)
        throw new PELVOVANDocumentIsNotAppropriateException(
          speechDocument.Header.DocumentID,
          DocumentMostRecentEditNotAppropriateForDisplay);
    }


    /// <summary>
    /// Starts the record operation on the audio available to the session.
    /// </summary>
    protected override void Record()
    {
      SessionObject.Record();
    }

    protected override ReportingGroupCollection GetAssignedReportingGroups(User user)
    {
        // The data access scope is disposed once the groups have been read.
        using (AppDataAccess.Initialize())
          return AppDataAccess.LocalDataCache.GetAssignedReportingGroups(user);
    }
  }
}
