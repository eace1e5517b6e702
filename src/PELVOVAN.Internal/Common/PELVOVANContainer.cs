using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using log4net;
using log4net.Appender;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The process-wide service holder: logs, host process information, the reporting
    /// synchronization context and the playback traces.
    /// </summary>
    public static partial class PELVOVANContainer
    {
        private static readonly Lazy<PELVOVANLog> currentLog = new Lazy<PELVOVANLog>(() => CreateLog("PELVOVAN", l => new PELVOVANLog(l)));
        private static readonly Lazy<PELVOVANLog> testLog = new Lazy<PELVOVANLog>(() => CreateLog("PELVOVANTest", l => new PELVOVANLog(l)));
        private static readonly Lazy<PELVOVANLog> adornerTraceLog = new Lazy<PELVOVANLog>(() => CreateLog("PELVOVANAdornerTrace", l => new PELVOVANAdornerTraceLog(l)));
        private static readonly Lazy<HostProcessInfo> processInfo = new Lazy<HostProcessInfo>(() => new HostProcessInfo());

        /// <summary>
        /// Posted callbacks that have not run yet, by their holder.
        /// </summary>
        private static readonly ConcurrentDictionary<ExtendedSendOrPostCallback, byte> pendingPosts = new ConcurrentDictionary<ExtendedSendOrPostCallback, byte>();

        /// <summary>
        /// Posts a callback to the reporting synchronization context (the thread pool when there is
        /// none). A plain SendOrPostCallback or an ExtendedSendOrPostCallback may be passed.
        /// </summary>
        public static readonly Action<SendOrPostCallback> ReportingSynchronizationContextPost = callback => Dispatch(callback, true);

        /// <summary>
        /// Sends a callback to the reporting synchronization context (runs it in line when there is
        /// none) and waits for it.
        /// </summary>
        public static readonly Action<SendOrPostCallback> ReportingSynchronizationContextSend = callback => Dispatch(callback, false);

        /// <summary>
        /// The synchronization context of the reporting object's thread; set by Reporting.
        /// </summary>
        public static SynchronizationContext ReportingSynchronizationContext { get; set; }

        /// <summary>
        /// The main log.
        /// </summary>
        public static PELVOVANLog CurrentLog => currentLog.Value;

        /// <summary>
        /// The log of the playback traces.
        /// </summary>
        public static PELVOVANLog TestLog => testLog.Value;

        /// <summary>
        /// A log held in memory, by area, read back by the test control.
        /// </summary>
        public static InMemoryLog InMemoryLog { get; } = new InMemoryLog();

        /// <summary>
        /// Elapsed-time counters.
        /// </summary>
        public static PELVOVANPerformanceCounters PerformanceCounters { get; } = new PELVOVANPerformanceCounters();

        /// <summary>
        /// Information about the host process.
        /// </summary>
        internal static HostProcessInfo ProcessInfo => processInfo.Value;

        /// <summary>
        /// True when the playback trace (TestLog, debug level) is switched on.
        /// </summary>
        public static bool PlaybackTrace => TestLog.IsDebugEnabled;

        /// <summary>
        /// True when the playback position (adorner) trace is switched on.
        /// </summary>
        public static bool PlaybackPosTrace => adornerTraceLog.Value.IsDebugEnabled;

        /// <summary>
        /// The one character a recognized paragraph mark comes as (the paragraph separator).
        /// </summary>
        public static string ParagraphReplacementText => "\u2029";

        /// <summary>
        /// The two characters a recognized new line comes as.
        /// </summary>
        public static string NewlineReplacementText => "\r\n";

        /// <summary>
        /// Writes a comment to the playback position trace.
        /// </summary>
        public static void PlaybackPosTraceWriteComment(string comment)
        {
            adornerTraceLog.Value.Debug(comment);
        }

        /// <summary>
        /// The number of posted callbacks that have not run yet.
        /// </summary>
        public static int SynchronizationContextPostTracker => pendingPosts.Count;

        /// <summary>
        /// The posted callbacks that have not run yet, one a line.
        /// </summary>
        public static string SynchronizationContextPostTrackerContent
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var pending in pendingPosts.Keys)
                {
                    sb.AppendLine(pending.ToString());
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The folder of the log files: that of the first file appender, else the temp folder.
        /// </summary>
        public static string CurrentLogFolder
        {
            get
            {
                var fileAppender = LogManager.GetAllRepositories()
                    .SelectMany(r => r.GetAppenders())
                    .OfType<FileAppender>()
                    .FirstOrDefault(a => !string.IsNullOrEmpty(a.File));
                return fileAppender != null ? Path.GetDirectoryName(fileAppender.File) : Path.GetTempPath();
            }
        }

        /// <summary>
        /// Deletes the files of the log folder that are older than the given number of days.
        /// </summary>
        public static void LogFolderCleanup(int maxFileAgeDays)
        {
            var limit = DateTime.UtcNow.AddDays(-maxFileAgeDays);
            var folder = CurrentLogFolder;
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (var file in new DirectoryInfo(folder).GetFiles())
            {
                if (file.LastWriteTimeUtc < limit)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception ex)
                    {
                        CurrentLog.Warn($"Log folder cleanup could not delete {file.FullName}", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a full garbage collection, finalizers included; the id names the caller in the log.
        /// </summary>
        public static void CallGCCollect(Guid callerId)
        {
            CurrentLog.Debug($"GC collect requested by {callerId}");
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Writes a mini dump of this process, with the exception that caused it.
        /// </summary>
        public static bool CreateMiniDump(Exception exception)
        {
            return MiniDump.WriteMiniDump(null, exception);
        }

        /// <summary>
        /// Installs a Win32 unhandled exception filter that writes a mini dump before the process
        /// ends (Windows only).
        /// </summary>
        public static void SetWin32UnhandledExceptionFilter()
        {
            try
            {
                Win32UnhandledExceptionFilter filter = UnhandledExceptionFilter;
                previousUnhandledExceptionFilter = NativeMethods.SetUnhandledExceptionFilter(Marshal.GetFunctionPointerForDelegate(filter));
                unhandledExceptionFilter = filter;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                CurrentLog.Debug("No Win32 unhandled exception filter on this platform.");
            }
        }

        /// <summary>
        /// Puts back the filter that was there before <see cref="SetWin32UnhandledExceptionFilter"/>.
        /// </summary>
        public static void RemoveWin32UnhandledExceptionFilter()
        {
            if (unhandledExceptionFilter == null)
            {
                return;
            }

            NativeMethods.SetUnhandledExceptionFilter(previousUnhandledExceptionFilter);
            unhandledExceptionFilter = null;
        }

        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int Win32UnhandledExceptionFilter(IntPtr exceptionPointers);

        private static Win32UnhandledExceptionFilter unhandledExceptionFilter;

        private static IntPtr previousUnhandledExceptionFilter;

        private static int UnhandledExceptionFilter(IntPtr exceptionPointers)
        {
            CurrentLog.Fatal("Unhandled Win32 exception.");
            CreateMiniDump(null);
            // EXCEPTION_CONTINUE_SEARCH: the system goes on with its own handling.
            return 0;
        }

        private static PELVOVANLog CreateLog(string name, Func<log4net.Core.ILogger, PELVOVANLog> create)
        {
            return create(LogManager.GetLogger(typeof(PELVOVANContainer).Assembly, name).Logger);
        }

        private static void Dispatch(SendOrPostCallback callback, bool post)
        {
            var extended = callback.Target as ExtendedSendOrPostCallback;
            SendOrPostCallback run = callback;
            if (extended != null)
            {
                extended.EnqueuedTimeStamp = DateTime.UtcNow;
                pendingPosts.TryAdd(extended, 0);
                run = state =>
                {
                    extended.DequeuedTimeStamp = DateTime.UtcNow;
                    pendingPosts.TryRemove(extended, out _);
                    extended.Method(state);
                };
            }

            var context = ReportingSynchronizationContext ?? new SynchronizationContext();
            if (post)
            {
                context.Post(run, null);
            }
            else
            {
                context.Send(run, null);
            }
        }
    }

    /// <summary>
    /// A log kept in memory, by area.
    /// </summary>
    public class InMemoryLog
    {
        private readonly ConcurrentQueue<string> entries = new ConcurrentQueue<string>();

        public void Log(string area, string message)
        {
            entries.Enqueue($"{DateTime.UtcNow:HH:mm:ss.fff} {area}: {message}");
        }

        /// <summary>
        /// The entries so far, under the given heading.
        /// </summary>
        public string Retrieve(string heading)
        {
            return heading + Environment.NewLine + string.Join(Environment.NewLine, entries);
        }

        public void Clear()
        {
            while (entries.TryDequeue(out _))
            {
            }
        }
    }

    /// <summary>
    /// Elapsed-time counters, by name: each call logs the time since the previous call of the
    /// same counter.
    /// </summary>
    public class PELVOVANPerformanceCounters
    {
        private readonly ConcurrentDictionary<string, Stopwatch> counters = new ConcurrentDictionary<string, Stopwatch>();

        public void CounterElapsed(string counterName)
        {
            var watch = counters.GetOrAdd(counterName, _ => new Stopwatch());
            lock (watch)
            {
                if (watch.IsRunning)
                {
                    PELVOVANContainer.CurrentLog.Debug($"{counterName}: {watch.ElapsedMilliseconds} ms since the previous call");
                }
                watch.Restart();
            }
        }
    }
}
