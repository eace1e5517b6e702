namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Command-line switches whose values must not reach the log: the start-up log of the
    /// reporting subsystem writes them masked.
    /// </summary>
    internal static class CommandLineArgs
    {
        internal const string ShowPatientNames = "/showPatientNames";

        internal const string ShowPatientNamesMasked = "/showPatientNames:*****";

        internal const string Password = "/password";

        internal const string PasswordMasked = "/password:*****";
    }
}
