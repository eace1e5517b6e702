/*
 * Lists the reporting states with fixed integer values; ReportingStateChanged reports each move
 * between them as an old and a new state.
 */
namespace PELVOVAN.Reporting
{
    public enum ReportingStates
    {
        Initialized = 0,
        LoggedOn = 1,
        LoadingProfile = 2,
        Ready = 3,
        Listening = 4,
        SessionIdle = 5,
        SessionRecording = 6,
        SessionPlaying = 7,
        SessionWinding = 8,
        SessionRewinding = 9,
        SessionStopping = 10,
        Aborting = 11,
        SessionCommandRcg = 12,
        Logging = 13,
        RepLogging = 14,
        RepLoggRem = 15,
        ReviewRem = 16
    }
}
