/*
 * Maps each internal session state to the public reporting state that callers see, using one
 * switch with a case per handled value. Any value without a case, such as a newly added member or
 * an integer cast to the enum, ends in an invalid-argument exception marked OutOfRange instead of
 * a silent default.
 */
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Conversion between internal states and public states
    /// </summary>
    internal static class StateConverter
    {
        /// <summary>
        /// Converts an internal session state to a public state
        /// </summary>
        /// <param name="state">internal state</param>
        /// <returns>public state</returns>
        internal static ReportingStates SessionToReporting(SessionStates state)
        {
            // Each case returns at once, so no break statements are needed and the order of the
            // cases does not matter.
            switch (state)
            {
                case SessionStates.Idle:
                    return ReportingStates.SessionIdle;
                case SessionStates.Listening:
                    return ReportingStates.Listening;
                case SessionStates.NotInitialized:
                    return ReportingStates.Ready;
                case SessionStates.Ready:
                    return ReportingStates.Initialized;
                case SessionStates.SessionPlayback:
                    return ReportingStates.SessionPlaying;
                case SessionStates.SessionRecord:
                    return ReportingStates.SessionRecording;
                case SessionStates.CommandsOnly:
                    return ReportingStates.SessionCommandRcg;
                case SessionStates.Stopping:
                    return ReportingStates.SessionStopping;
                case SessionStates.Winding:
                    return ReportingStates.SessionWinding;
                case SessionStates.Rewinding:
                    return ReportingStates.SessionRewinding;
                // Reached for any value not listed above, so a new session state needs its own
                // case here or callers get this exception.
                default:
                    throw new PELVOVANInvalidArgumentException("StateConverter_SessionToReporting_invalidState", InvalidArgumentExceptionReasons.OutOfRange, null);
            }
        }
    }
}
