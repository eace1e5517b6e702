using System.Diagnostics;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Logs (at debug level) how long the steps of a long datasite operation take: each item
    /// gives the time since the previous item of the same thread.
    /// </summary>
    internal static class TimeTracker
    {
        [System.ThreadStatic]
        private static Stopwatch watch;

        public static void AddItem(string item)
        {
            if (watch == null)
            {
                watch = Stopwatch.StartNew();
            }

            PELVOVANContainer.CurrentLog.DebugFormat("TimeTracker: {0} after {1} ms", item, watch.ElapsedMilliseconds);
            watch.Restart();
        }
    }
}
