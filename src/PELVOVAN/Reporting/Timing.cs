namespace PELVOVAN.Internal.Common
{
    using System;
    using System.Diagnostics;

    /// <summary>Runs an action and logs how long it took.</summary>
    internal static class Timing
    {
        internal static void CallAndLogDuration(Action action, string description)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                action();
            }
            finally
            {
                stopwatch.Stop();
                PELVOVANContainer.CurrentLog.DebugFormat("{0} took {1} ms", description, stopwatch.ElapsedMilliseconds);
            }
        }
    }
}
