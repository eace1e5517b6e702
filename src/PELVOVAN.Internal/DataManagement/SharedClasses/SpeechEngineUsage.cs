namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// What a speech engine instance is used for.
    /// </summary>
    public enum SpeechEngineUsage
    {
        Unspecified = 0,
        Recognition = 1,
        AcousticAdaptation = 2,
        ReportingGroupAdaptation = 3
    }
}
