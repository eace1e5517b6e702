namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Log texts of the adaptation helpers.
    /// </summary>
    internal static class SapiStrings
    {
        internal const string Debug_DictationAppOrDragonAppDetected = "Another dictation application was detected.";
        internal const string Debug_PromptAdaptationStatus = "Acoustic adaptation status: {0} (process controlled: {1}, temporary adaptation: {2}).";
        internal const string Debug_TemporaryAcousticAdaptationProcessControlled = "Temporary acoustic adaptation is process controlled: {0}.";
        internal const string Error_CreateTextSurroundings = "Could not create the text surroundings.";
        internal const string Warn_EvaluateWordFailed = "Could not evaluate the word {0}.";
        internal const string Warn_NormalizationFailed = "Normalization failed.";
    }
}
