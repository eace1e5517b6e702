/*
 * Measures how long the named stages of a task take and writes each result to the log. An instance
 * keeps an overall timer and a section timer; each checkpoint logs a running counter, the section
 * name, the overall time, and the time since the last checkpoint, then restarts the section timer.
 * The static methods keep one instance per process, managed thread and scope name in a shared
 * dictionary. StartNewGlobal, LogCheckPointGlobal and StopGlobal therefore find the same scope
 * only when they are called on the same thread.
 */
namespace PELVOVAN.Internal.Common.Utils
{
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Threading;

    internal sealed class CheckPointScope : IDisposable
    {
        /// <summary>
        /// Keys come from getGlobalName, so two threads using the same scope name get separate
        /// entries.
        /// </summary>
        private static ConcurrentDictionary<string, CheckPointScope> checkpointScopes = new ConcurrentDictionary<string, CheckPointScope>();

        private string globalScopeName;

        private Stopwatch globalTimer;

        private Stopwatch sectionTimer;

        private TraceEventType logLevel;

        /// <summary>
        /// Starts at 1 and is never reset, not even by Restart, so numbering continues over a
        /// restarted scope.
        /// </summary>
        private int checkpointCounter = 1;

        public CheckPointScope(string globalScopeName, TraceEventType logLevel)
        {
            this.globalScopeName = globalScopeName;
            this.globalTimer = Stopwatch.StartNew();
            this.sectionTimer = Stopwatch.StartNew();
            this.logLevel = logLevel;

            log(@"{{Scope Start}}", this.logLevel);
        }

        /// <summary>
        /// Calling this again for a scope that already exists restarts its overall timer and does
        /// not create a second entry.
        /// </summary>
        public static void StartNewGlobal(string globalScopeName, TraceEventType logLevel)
        {
            var globalName = getGlobalName(globalScopeName);

            // To keep this simple, we do the whole thing inside a lock so we just add and remove at the same time
            lock (checkpointScopes)
            {
                CheckPointScope scope = null;
                if (checkpointScopes.TryGetValue(globalName, out scope))
                {
                    scope.Restart();
                }
                else
                {
                    var newScope = new CheckPointScope(globalScopeName, logLevel);
                    checkpointScopes.TryAdd(globalName, newScope);
                }
            }
        }

        /// <summary>
        /// Does nothing if no scope exists for this thread and name; otherwise it removes the scope
        /// and logs its total time.
        /// </summary>
        public static void StopGlobal(string globalScopeName)
        {
            var globalName = getGlobalName(globalScopeName);
            lock (checkpointScopes)
            {
                CheckPointScope checkpointScopeInstance;
                if (checkpointScopes.TryRemove(globalName, out checkpointScopeInstance))
                {
                    checkpointScopeInstance.Dispose();
                }
            }
        }

        /// <summary>
        /// A checkpoint for a scope that was never started on this thread is silently dropped.
        /// </summary>
        public static void LogCheckPointGlobal(string globalScopeName, string sectionName, TraceEventType logLevel)
        {
            var globalName = getGlobalName(globalScopeName);
            lock (checkpointScopes)
            {
                CheckPointScope checkpointScopeInstance;
                if (checkpointScopes.TryGetValue(globalName, out checkpointScopeInstance))
                {
                    checkpointScopeInstance.LogCheckPoint(sectionName, logLevel);
                }
            }
        }

        public void LogCheckPoint(string sectionName)
        {
            this.LogCheckPoint(sectionName, this.logLevel);
        }

        /// <summary>
        /// For example, with checkpoints at 120 ms and 200 ms, the first logs counter 1, overall
        /// 120 and section 120, and the second logs counter 2, overall 200 and section 80.
        /// </summary>
        public void LogCheckPoint(string sectionName, TraceEventType logLevel)
        {
            var logMessage = string.Format(
@"{{Scope Section '{0}' '{1}' '{2}' ms (section timer: '{3}' ms)}}",
                checkpointCounter++,
                sectionName,
                this.globalTimer.ElapsedMilliseconds,
                this.sectionTimer.ElapsedMilliseconds);
            
            log(logMessage, logLevel);
            this.sectionTimer.Restart();
        }

        public void Restart()
        {
            // Only the overall timer restarts; the section timer and the counter carry on.
            this.globalTimer.Restart();
            log(@"{{Scope Restart}}", this.logLevel);
        }

        public void Dispose()
        {
            this.sectionTimer.Stop();
            this.globalTimer.Stop();
            log(string.Format(@"{{Scope End '{0}' ms}}", this.globalTimer.ElapsedMilliseconds), this.logLevel);
        }

        private static string getGlobalName(string scopeName)
        {
            // Gives a key such as "Process: Worker Process-Id: 42 Managed Thread-Id: 7 - Load".
            return getGlobalInfo() + " - " + scopeName;
        }

        private static string getGlobalInfo()
        {
            return string.Format(@"Process: {0} Process-Id: {1} Managed Thread-Id: {2}",
                PELVOVANContainer.ProcessInfo.ProcessName,
                PELVOVANContainer.ProcessInfo.ProcessId,
                Thread.CurrentThread.ManagedThreadId);
        }

        private static void logDetails(string globalScopeName, string message, TraceEventType logLevel)
        {
            // The plain scope name, without the process and thread prefix, serves as the log area.
            var logMessage = string.Format(@"{{scope '{0}' '{1}'}}", globalScopeName, message);

            switch (logLevel)
            {
                case TraceEventType.Error:
                    PELVOVANContainer.CurrentLog.LogDetailsError(globalScopeName, logMessage);
                    break;
                case TraceEventType.Information:
                    PELVOVANContainer.CurrentLog.LogDetailsInfo(globalScopeName, logMessage);
                    break;
                // Verbose and every level other than Error and Information, including Warning and
                // Critical, are written at debug level.
                case TraceEventType.Verbose:
                default:
                    PELVOVANContainer.CurrentLog.LogDetailsDebug(globalScopeName, logMessage);
                    break;
            }
        }

        private void log(string message, TraceEventType logLevel)
        {
            logDetails(this.globalScopeName, message, logLevel);
        }
    }
}
