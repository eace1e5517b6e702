namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// States of a recognition, correction or dictation session. StateConverter maps the ten
    /// states up to Rewinding onto the public ReportingStates; the others are internal only.
    /// </summary>
    public enum SessionStates
    {
        NotInitialized,
        Ready,
        Idle,
        Listening,
        CommandsOnly,
        SessionRecord,
        SessionPlayback,
        Stopping,
        Winding,
        Rewinding,
        Processing,
        RecognizingFile,
        Closed
    }
}
