using System.Diagnostics;
using System.Text;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Logs (at debug level) how long the steps of a long datasite operation take: each item
    /// gives the time since the previous item of the same thread. Between StartNew and Flush the
    /// items are also collected, and Flush logs them (at info level) when the run was slow.
    /// </summary>
    internal static class TimeTracker
    {
        [System.ThreadStatic]
        private static Stopwatch watch;

        [System.ThreadStatic]
        private static Stopwatch total;

        [System.ThreadStatic]
        private static StringBuilder collected;

        /// <summary>
        /// Starts collecting the items of a new run on this thread.
        /// </summary>
        public static void StartNew()
        {
            watch = Stopwatch.StartNew();
            total = Stopwatch.StartNew();
            collected = new StringBuilder();
        }

        public static void AddItem(string item)
        {
            if (watch == null)
            {
                watch = Stopwatch.StartNew();
            }

            PELVOVANContainer.CurrentLog.DebugFormat("TimeTracker: {0} after {1} ms", item, watch.ElapsedMilliseconds);
            collected?.AppendFormat("{0} after {1} ms; ", item, watch.ElapsedMilliseconds);
            watch.Restart();
        }

        /// <summary>
        /// Ends the run started by StartNew; its items are logged if it took longer than the given time.
        /// </summary>
        /// <param name="thresholdMilliseconds">The time above which the run counts as slow.</param>
        public static void Flush(double thresholdMilliseconds)
        {
            if (total != null && collected != null && total.ElapsedMilliseconds > thresholdMilliseconds)
            {
                PELVOVANContainer.CurrentLog.InfoFormat("TimeTracker: run took {0} ms: {1}", total.ElapsedMilliseconds, collected);
            }

            total = null;
            collected = null;
        }
    }
}
