namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Which adapted speech engine files a session stores back (ISpeechEngine.StoreInfoToLC).
    /// </summary>
    public enum SpeechResourceFileHandling
    {
        AcousticAdaptation,
        LanguageModelAdaptation,
        LexiconAdaptation
    }
}
