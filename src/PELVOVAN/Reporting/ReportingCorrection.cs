using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Interfaces;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Linq;
using PELVOVAN.ReportingInternal;
using PELVOVAN.ReportingInternal.Exceptions;
using static PELVOVAN.Localization.StringConstants;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// This derived implementation of a <see cref="IReporting"/> object will provide for the 
  /// correction of documents by providing access to a 
  /// <see cref="CorrectionSession"/>. 
  /// </summary>
  internal class ReportingCorrection : ReportingInternal
  {
    #region Constructors
    /// <summary>
    /// <see cref="ReportingCorrection"/> constructor
    /// </summary>
    /// <param name="soundControl">The <see cref="SoundControl"/> that this session
    /// instance will return through the <see cref="IReportingSession.SoundControl"/>
    /// property</param>
    /// <param name="uiElementController">The UI controller storing all UI elements
    /// participating in the session binding</param>
    internal ReportingCorrection(SoundControl soundControl, UIElementController uiElementController) 
      : base(soundControl)
    {
      // Checked after the base constructor has already received soundControl, so the base runs
      // even with null arguments.
      if (uiElementController == null || soundControl == null)
        throw new PELVOVANInternalErrorException(UiElementControllerOrSoundControlNullConstructorMessage);
      try
      {
        UiElementController = uiElementController;
        // Create a CorrectionSession instance, which will aggregate all wrapper implementations
        // we need to create the session object:
        SessionObject = new CorrectionSession(soundControl);
      }
      catch (Exception ex)
      {
        // Only the session object is disposed on failure; the UI controller assigned above stays
        // set.
        if (SessionObject != null)
        {
          SessionObject.Dispose();
          SessionObject = null;
        }
        // Failures are reported through this helper instead of propagating the original exception
        // directly.
        PELVOVANConstructorFailedException.NotifyConstructorFailed(this, ex);
      }
    }
    #endregion

    internal override ReportingModes ReportingMode
    {
      get
      {
        return ReportingModes.Correction;
      }
    }

    #region ReportingInternal_Manipulation_Methods
    internal override void InitSession()
    {
      // Correction always uses ENU, set before base initialization so the base sees it.
      Metadata.Language = SRLanguage.ENU;

      base.InitSession();

      // Set up TextBlockRepository, which knows about text blocks with 
      //  spoken form that were read or spoken through this session.
      var reportingTextBlockCollection = new TextBlockRepository();
      // The same repository instance is wrapped for reporting and handed to the session, so both
      // views share one store.
      SetTextBlockRepository(new ReportingTextBlockCollection(reportingTextBlockCollection));
      SessionObject.TextBlockRepository = (ITextBlockRepository)reportingTextBlockCollection;
    }

    internal override void OpenDocument(SpeechDocumentCore document, InternalBindUIDelegate<object> binderFunc)
    {
      base.OpenDocument(document, binderFunc);
      
      // Raise an exception if one or more UI elements are not bound.
      var notBoundSpeechEnabledUiElements =
        UiElementController.SpeechEnabledUiElements.FindAll(element => !element.IsBoundToDocument);
      // Checked after the base has bound the document; any speech-enabled element left unbound
      // fails the open after logging all unbound names.
      if (notBoundSpeechEnabledUiElements.Count > 0)
      {
        PELVOVANContainer.CurrentLog.Error(string.Format(BindingErrorMessage,
          string.Join(", ", notBoundSpeechEnabledUiElements.Select(o => o.Name))));
        throw new PELVOVANOpenDocumentException(
          OpenDocumentElementsAreUnBound, 
          PELVOVANOpenDocumentException.PELVOVANOpenDocumentError.PELVOVANElementsAreUnBound);
      }
      PELVOVANContainer.CurrentLog.Info(string.Format(AuthorSessionWithDocumentStartedMessage,
        SessionObject.AuthorName));
    }

    /// <summary>
    /// Intentionally empty: correction keeps whatever group the document already has.
    /// </summary>
    internal override void SetReportingGroup(string requested)
    {
    }

    internal override void SwitchCurrentReportingGroup(string requested)
    {
      // A no-op in correction since no previously existing PELVOVAN call moves from
      // correction to authoring mode.
    }

    /// <summary>
    /// This method's purpose is to dump the locally cached session content.
    /// </summary>
    internal override void DumpContent()
    {
      // Do nothing
    }

    #endregion

    protected override  void CheckDocumentForSessionTypeConsistency(
      SpeechDocumentCore speechDocument)
    {
      // If the last edit was dictation, this document isn't appropriate for correction.
      if (!speechDocument.Header.ModificationHistory.IsAppropriateForCorrection())
        throw new PELVOVANDocumentIsNotAppropriateException(
          speechDocument.Header.DocumentID, 
          DocumentNotAppropriateForCorrectionMessage);
    }
  }
}
