namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Why a speech document was edited; each entry of the modification history carries one.
    /// </summary>
    public enum SpeechDocumentEditReason
    {
        Unspecified = 0,
        General,
        FrontEndRecognition,
        DeferredRecognition,
        FrontendRemote,
        DigitalDictation,
        DigitalDictationAutoForeignWordCorrections,
        Dictation,
        Correction,
        AuthorEdit,
        ManualEdit,
        Training,
        RGA,
        Anonymization,
        Normalization,
        ImportSound,
        AddAudio,
        RemoveAudio,
        DocumentClone,
        DocumentRejected,
        DocumentCorrectedNormally,
        SpeechRecognitionScore,
        SpeechRecognitionScoreI,
        RecognitionInProgress
    }
}
