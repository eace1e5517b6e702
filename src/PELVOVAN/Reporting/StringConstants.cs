namespace PELVOVAN.Localization
{
    /// <summary>
    /// Log and exception texts of the reporting session classes (not localized).
    /// </summary>
    internal static class StringConstants
    {
        /// <summary>{0} user, {1} reporting group, {2} reporting mode.</summary>
        internal const string AuthorSessionStartedMessage = "Author session started: user={0} reporting group={1} mode={2}";

        /// <summary>{0} user. Callers may pass more arguments; only the user is shown.</summary>
        internal const string AuthorSessionWithDocumentStartedMessage = "Author session with document started: user={0}";

        /// <summary>{0} names of the elements that are not bound.</summary>
        internal const string BindingErrorMessage = "Speech enabled UI elements are not bound: {0}";

        internal const string OpenDocumentElementsAreUnBound = "The document cannot be opened: speech enabled UI elements are not bound";

        internal const string DocumentNotAppropriateForCorrectionMessage = "The document cannot be opened for correction";

        internal const string DocumentNotAppropriateForDigitalDictation = "The document cannot be opened for digital dictation: it has no digital dictation session";

        internal const string DocumentMostRecentEditNotAppropriateForDisplay = "The document cannot be opened for digital dictation: its most recent edit is not a clone or an automatic foreign word correction";

        internal const string SwitchAudioInputFileWrongUsage = "The audio input file can only be switched in a session created from a file";

        internal const string SwitchAudioInputFileQualityDoesNotMatch = "The quality of the new audio input file does not match the session's";

        internal const string InvalidConstructorSoundControlMessage = "Sound control missing";

        internal const string UiElementControllerOrSoundControlNullConstructorMessage = "Sound control or UI element controller missing";

        internal const string CommaSpace = ", ";
    }
}
