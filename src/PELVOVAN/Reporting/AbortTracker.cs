using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.Common;
using PELVOVAN.Exceptions;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Keeps every abort requested through Reporting.AbortSession for the life of the process. An
    /// abort that failed leaves the reporting layer in an unknown state: from then on every API
    /// entry point refuses to run (CheckConsistency).
    /// </summary>
    internal class AbortTracker
    {
        static readonly List<AbortTrackerInfo> trackers = new List<AbortTrackerInfo>();

        static readonly object syncRoot = new object();

        internal void Add(AbortTrackerInfo o)
        {
            lock (syncRoot)
            {
                trackers.Add(o);
            }
        }

        /// <summary>
        /// Throws when an abort registered earlier failed.
        /// </summary>
        public void CheckConsistency()
        {
            AbortTrackerInfo failed;
            lock (syncRoot)
            {
                failed = trackers.FirstOrDefault(t => t.ExceptionDuringAbort != null);
            }

            if (failed != null)
            {
                PELVOVANContainer.CurrentLog.Error("Reporting refused: an earlier abort failed: " + failed, failed.ExceptionDuringAbort);
                throw new PELVOVANNotAllowedException("An earlier AbortSession failed; the reporting layer cannot be used any more in this process", NotAllowedReasons.WrongState);
            }
        }
    }

    internal class AbortTrackerInfo
    {
        internal AbortTrackerInfo(string name, ReportingModes reportingMode)
        {
            Time = DateTime.Now;
            LogonName = name;
            ReportingMode = reportingMode;
        }

        internal DateTime Time { get; set; }

        internal string LogonName { get; set; }

        internal ReportingModes ReportingMode { get; set; }

        /// <summary>
        /// Set by AbortSession when the abort itself failed.
        /// </summary>
        internal Exception ExceptionDuringAbort { get; set; }

        public override string ToString()
        {
            return string.Format("LogonName={0};ReportingMode={1};AbortTime={2};Exception={3}", LogonName, ReportingMode, Time, ExceptionDuringAbort);
        }
    }
}
