using System;
using System.Diagnostics;
using System.Threading;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// static class emiting a console messages including added datetime and thread id.
    /// Support log4net.
    /// </summary>
    internal static class ConsoleMessageFactory
    {
        /// <summary>
        /// Adds new config retrieval error message in the collection in a thread-save manner.
        /// </summary>
        /// <param name="message">Message to be added.</param>
        public static void AddNewMessage(string message)
        {
            // Plain messages are Information and always go to the log file as well as the console.
            AddNewMessage(message, TraceEventType.Information, true, null);
        }

        /// <summary>
        /// Adds new config retrieval error message in the collection in a thread-save manner.
        /// </summary>
        /// <param name="message">Message to be added.</param>
        /// <param name="messageType">The type of the message to be added to the log</param>
        public static void AddNewMessage(string message, TraceEventType messageType)
        {
            AddNewMessage(message, messageType, true, null);
        }

        /// <summary>
        /// Adds new config retrieval (error) message in the collection in a thread-save manner.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="ex">Exception to be added to the log</param>
        public static void AddNewMessage(string message, Exception ex)
        {
            // Passing an exception alone implies Error severity.
            AddNewMessage(message, TraceEventType.Error, true, ex);
        }

        /// <summary>
        /// Adds new config retrieval (error) message in the collection in a thread-save manner.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="ex">Exception to be added to the log</param>
        /// <param name="messageType">The type of the message to be added to the log</param>
        /// <param name="logToFile">Indicates whether to print the message in the log file</param>
        public static void AddNewMessage(string message, TraceEventType messageType, bool logToFile, Exception ex)
        {
            // Each severity writes to log4net only when logToFile is true, but always writes to
            // the console.
            switch (messageType)
            {
                case TraceEventType.Critical:
                    LogCritical(message, ex, logToFile);
                    break;

                case TraceEventType.Error:
                    LogError(message, ex, logToFile);
                    break;

                case TraceEventType.Warning:
                    LogWarning(message, ex, logToFile);
                    break;

                // Verbose maps to log4net Debug, but on the console it is shown like Information,
                // without colour.
                case TraceEventType.Verbose:
                    LogVerbose(message, logToFile);
                    break;

                case TraceEventType.Information:
                // Start, Stop, Suspend, Resume and Transfer fall through to Information.
                default:
                    LogInformation(message, logToFile);
                    break;
            }
        }

        /// <summary>
        /// Logs console verbose message and a log4net debug message.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="logToFile">Indicates whether to print the message in the log file</param>
        private static void LogVerbose(string message, bool logToFile)
        {
            if (logToFile)
            {
                // Depends on PELVOVANContainer.CurrentLog being available. When logToFile is false, no
                // log call is made at all.
                PELVOVANContainer.CurrentLog.Debug(message);
            }

            // Verbose has no own console colour, so Information is passed to keep the default
            // colour.
            LogToConsole(message, TraceEventType.Information);
        }

        /// <summary>
        /// Logs console message and a log4net info message.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="logToFile">Indicates whether to print the message in the log file</param>
        private static void LogInformation(string message, bool logToFile)
        {
            if (logToFile)
            {
                PELVOVANContainer.CurrentLog.Info(message);
            }

            LogToConsole(message, TraceEventType.Information);
        }

        /// <summary>
        /// Logs console warning message and a log4net warning message.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="ex">Exception to be added to the log</param>
        /// <param name="logToFile">Indicates whether to print the message in the log file</param>
        private static void LogWarning(string message, Exception ex, bool logToFile)
        {
            if (logToFile)
            {
                // The exception overload is chosen only when there is an exception, so the log4net
                // entry carries its details. The console line never shows the exception.
                if (ex != null)
                {
                    PELVOVANContainer.CurrentLog.Warn(message, ex);
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Warn(message);
                }
            }

            LogToConsole(message, TraceEventType.Warning);
        }

        /// <summary>
        /// Logs console error message and a log4net error message.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="ex">Exception to be added to the log</param>
        /// <param name="logToFile">Indicates whether to print the message in the log file</param>
        private static void LogError(string message, Exception ex, bool logToFile)
        {
            if (logToFile)
            {
                if (ex != null)
                {
                    PELVOVANContainer.CurrentLog.Error(message, ex);
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Error(message);
                }
            }

            LogToConsole(message, TraceEventType.Error);
        }

        /// <summary>
        /// Logs console critical message and a log4net fatal message.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="ex">Exception to be added to the log</param>
        /// <param name="logToFile">Indicates whether to print the message in the log file</param>
        private static void LogCritical(string message, Exception ex, bool logToFile)
        {
            if (logToFile)
            {
                if (ex != null)
                {
                    PELVOVANContainer.CurrentLog.Fatal(message, ex);
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Fatal(message);
                }
            }

            LogToConsole(message, TraceEventType.Critical);
        }

        /// <summary>
        /// Logs console message.
        /// </summary>
        /// <param name="message">Message to be added</param>
        /// <param name="messageType">The type of the message to be added to the console</param>
        private static void LogToConsole(string message, TraceEventType messageType)
        {
            // backup to restore old color
            ConsoleColor origColor = Console.ForegroundColor;
            // Information and Verbose leave the current colour unchanged.
            switch (messageType)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    Console.ForegroundColor = ConsoleColor.Red;
                    break;

                case TraceEventType.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    break;
            }

            // output the message
            Console.WriteLine(@"[{0}][{1}]: {2}", DateTime.UtcNow, Thread.CurrentThread.ManagedThreadId, message);

            // restore old color
            Console.ForegroundColor = origColor;
        }
    }
}
