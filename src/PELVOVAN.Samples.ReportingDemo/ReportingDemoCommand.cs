using System.Windows.Input;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// The demo's own commands. Each is bound in MainWindow.xaml to the handler of the same name
    /// and raised by the menu item that names it.
    /// </summary>
    public static class ReportingDemoCommand
    {
        public static readonly RoutedUICommand IntermediateSave = new RoutedUICommand("Intermediate save", "IntermediateSave", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand NewSessionReuseTextControl = new RoutedUICommand("New session (reuse text control)", "NewSessionReuseTextControl", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand OpenFromRepository = new RoutedUICommand("Open from repository...", "OpenFromRepository", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand DocumentPropertiesCmd = new RoutedUICommand("Document properties...", "DocumentPropertiesCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand LogOffCmd = new RoutedUICommand("Log off", "LogOffCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExitCmd = new RoutedUICommand("Exit", "ExitCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractFinalReportCmd = new RoutedUICommand("Final report as RTF...", "ExtractFinalReportCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractFinalReportCmdToFlowDocument = new RoutedUICommand("Final report as flow document...", "ExtractFinalReportCmdToFlowDocument", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractFinalReportCmdToWordDocument = new RoutedUICommand("Final report as Word document...", "ExtractFinalReportCmdToWordDocument", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractFinalReportCmdToTextDocument = new RoutedUICommand("Final report as text...", "ExtractFinalReportCmdToTextDocument", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractSoundFileCmd = new RoutedUICommand("Sound file...", "ExtractSoundFileCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractCorrectionDataCmd = new RoutedUICommand("Correction data...", "ExtractCorrectionDataCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ExtractSpeechDocumentHistoryCmd = new RoutedUICommand("Speech document history...", "ExtractSpeechDocumentHistoryCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand MergeCorrectionDataCmd = new RoutedUICommand("Merge correction data...", "MergeCorrectionDataCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SetCorrectedText = new RoutedUICommand("Set corrected text...", "SetCorrectedText", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ToggleSetDictationState = new RoutedUICommand("Dictation activated", "ToggleSetDictationState", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ToggleShowRecognitionPreviews = new RoutedUICommand("Show recognition previews", "ToggleShowRecognitionPreviews", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand EmulateRecognition = new RoutedUICommand("Emulate recognition...", "EmulateRecognition", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand UserGrammars = new RoutedUICommand("Grammars...", "UserGrammars", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand InsertTextBlockCmd = new RoutedUICommand("Insert text block...", "InsertTextBlockCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand LoadTextBlockDlg = new RoutedUICommand("Load text block...", "LoadTextBlockDlg", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ManageTextBlockFiltersCmd = new RoutedUICommand("Manage text block filters...", "ManageTextBlockFiltersCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SubmitSoundFileForDeferredRcg = new RoutedUICommand("Submit sound file for deferred recognition...", "SubmitSoundFileForDeferredRcg", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SubmitSpeechDocumentForDeferredRcg = new RoutedUICommand("Submit speech document for deferred recognition...", "SubmitSpeechDocumentForDeferredRcg", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SubmitCurrentRecordingForDeferredRcg = new RoutedUICommand("Submit current recording for deferred recognition", "SubmitCurrentRecordingForDeferredRcg", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ManageDeferredRcgReportsCmd = new RoutedUICommand("Manage deferred recognition reports...", "ManageDeferredRcgReportsCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SubmitForAdaptationCmd = new RoutedUICommand("Submit for adaptation...", "SubmitForAdaptationCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SubmitCurrentReportForAdaptationCmd = new RoutedUICommand("Submit current report for adaptation", "SubmitCurrentReportForAdaptationCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand TestingSubmitCmd = new RoutedUICommand("Testing: submit...", "TestingSubmitCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand TestingSubmitForTrainingCmd = new RoutedUICommand("Testing: submit for training...", "TestingSubmitForTrainingCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand TestingIntermediateSaveCmd = new RoutedUICommand("Testing: intermediate save...", "TestingIntermediateSaveCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand OpenOptionsDlg = new RoutedUICommand("Options...", "OpenOptionsDlg", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand NewWorkingInstruction = new RoutedUICommand("WorkingInstructions - new", "NewWorkingInstruction", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand OpenWorkingInstruction = new RoutedUICommand("WorkingInstructions - open...", "OpenWorkingInstruction", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SaveWorkingInstruction = new RoutedUICommand("WorkingInstructions - save...", "SaveWorkingInstruction", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand RecordWorkingInstruction = new RoutedUICommand("WorkingInstructions - record", "RecordWorkingInstruction", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand PlayWorkingInstruction = new RoutedUICommand("WorkingInstructions - play", "PlayWorkingInstruction", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand StopWorkingInstruction = new RoutedUICommand("WorkingInstructions - stop", "StopWorkingInstruction", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand WorkingInstructionSetPosition = new RoutedUICommand("WorkingInstructions - set position...", "WorkingInstructionSetPosition", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand WorkingInstructionCut = new RoutedUICommand("WorkingInstructions - cut...", "WorkingInstructionCut", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand OpenDictationHelpCmd = new RoutedUICommand("Dictation help...", "OpenDictationHelpCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand OpenInWordCmd = new RoutedUICommand("Open in Word...", "OpenInWordCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand OpenInOutlookCmd = new RoutedUICommand("Open in Outlook...", "OpenInOutlookCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SwitchToDXViewSimpleCmd = new RoutedUICommand("DX view: simple", "SwitchToDXViewSimpleCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SwitchToDXViewDraftCmd = new RoutedUICommand("DX view: draft", "SwitchToDXViewDraftCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand SwitchToDXViewPrintlayoutCmd = new RoutedUICommand("DX view: print layout", "SwitchToDXViewPrintlayoutCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand CleanDXFieldsCmd = new RoutedUICommand("DX fields: clean", "CleanDXFieldsCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand UpdateDXFieldsCmd = new RoutedUICommand("DX fields: update", "UpdateDXFieldsCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand FillDXFieldsCmd = new RoutedUICommand("DX fields: fill", "FillDXFieldsCmd", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ToggleCalibrationLanguageEnglish = new RoutedUICommand("Calibration language: English", "ToggleCalibrationLanguageEnglish", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ToggleCalibrationLanguageGerman = new RoutedUICommand("Calibration language: German", "ToggleCalibrationLanguageGerman", typeof(ReportingDemoCommand));
        public static readonly RoutedUICommand ToggleCalibrationLanguageFrench = new RoutedUICommand("Calibration language: French", "ToggleCalibrationLanguageFrench", typeof(ReportingDemoCommand));
    }
}
