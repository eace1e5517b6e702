using System;
using System.Diagnostics;
using PELVOVAN.Internal.Common;

public sealed partial class ApplicationLogger
{
    /// <summary>
    /// Writes a message, with an optional exception, to the application log.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="exception">The exception to log, or null.</param>
    public static void LogMessage(string message, Exception exception)
    {
        DateTime now = GetCurrentTime();
        TimeSpan elapsed = now.Subtract(startTime);
        // When the gap since the previous entry exceeds pollInterval, the gap is traced before the
        // message is written.
        if (elapsed > pollInterval)
        {
            Trace.WriteLine(string.Format("Time since last log entry: {0} ms", elapsed.TotalMilliseconds));
            Trace.WriteLine("</em>");
        }
        if (exception == null)
        {
            PELVOVANContainer.CurrentLog.Info(message);
        }
        else
        {
            PELVOVANContainer.CurrentLog.Info(message, exception);
        }
        // The timestamp is updated after each call, so the measured gap is always from the
        // previous LogMessage call.
        startTime = now;
    }
}
