/*
 * Holds the fixed log-message formats that the bootstrapper fills with string.Format when it
 * starts, sees session events, resolves assemblies or catches unhandled exceptions.
 */
namespace PELVOVAN.Reporting
{
  internal static partial class ReportingBootstrapper
  {
    /// <summary>
    /// {0} takes ExecEnvString; {1} takes the command line, with password and patient-name
    /// arguments already replaced by their masked forms.
    /// </summary>
    private static readonly string SubsystemStartedMessage = " REPORTING SUBSYSTEM STARTED: PELVOVAN version $VERSION$; host (platform version) = {0}; app command line = {1}";
    private static readonly string SessionSwitch = "W32_EVENT_WTSSESSION_CHANGE received: reason = {0}";
    private static readonly string SessionEnding = "W32_EVENT_QUERYENDSESSION received: reason = {0}.";
    private static readonly string UnableToResolveAssembly = "Looking for PELVOVAN assembly file {0} at its local path {1}.";
    private static readonly string UnhandledExceptionInCurrentDomain = "EVENT CurrentDomain.UnhandledException: An unhandled exception";
    private static readonly string UnhandledExceptionInCurrentDispatcher = "EVENT CurrentDispatcher.UnhandledException: An unhandled exception";
    private static readonly string UnhandledExceptionInThreadTask = "EVENT TaskScheduler.UnobservedTaskException: An unhandled exception";
    /// <summary>
    /// Filled with machine name, process name and main window title, then joined to
    /// ThreadCultureInfo by CommaSpace.
    /// </summary>
    private static readonly string MachineProcessInfo = "SYSTEM INFO: {0}:{1}({2}).";
    private static readonly string ThreadCultureInfo = "threadCulture = {0}, threadCultureUI= {1}.";
  }
}
