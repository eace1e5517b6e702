/*
 * Keeps a registry of logon records, shared by all instances, keyed by GUIDs. Add creates the key
 * and returns it, and Remove drops a record by that key. Each LogonTrackerInfo records the local
 * time, the user, the reporting mode and the creating call stack when it is built. Its ToString
 * turns these into one line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PELVOVAN.Internal.Common;
using PELVOVAN.ReportingInternal;
using PELVOVAN.Reporting.Exceptions;


namespace PELVOVAN.Reporting
{
    internal class LogonTracker
    {
        /// <summary>
        /// This is static, so each new LogonTracker overwrites the one value shared by every
        /// instance.
        /// </summary>
        static string ProcessName;
        internal LogonTracker()
        {
            LogonTracker.ProcessName = PELVOVANContainer.ProcessInfo.ProcessName;
        }


        /// <summary>
        /// The caller must keep the returned GUID, because it is the only handle Remove accepts for
        /// this record.
        /// </summary>
        internal Guid Add(LogonTrackerInfo o)
        {
            Guid trackerID = System.Guid.NewGuid();
            trackers.Add(trackerID, o);
            return trackerID;
        }

        /// <summary>
        /// Because this is static, every LogonTracker adds to and removes from this same
        /// dictionary.
        /// </summary>
        static readonly Dictionary<Guid, LogonTrackerInfo> trackers = new Dictionary<Guid, LogonTrackerInfo>();

        /// <summary>
        /// Dictionary.Remove on an unknown key returns false and leaves the dictionary unchanged,
        /// so removing twice does not throw.
        /// </summary>
        internal void Remove(Guid o)
        {
            trackers.Remove(o);
        }
    }

    internal class LogonTrackerInfo
    {

        internal LogonTrackerInfo(string name, Guid userId, ReportingModes reportingMode)
        {
            Time = DateTime.Now;
            LogonName = name;
            UserId = userId;
            ReportingMode = reportingMode;
            // Passing true asks for file and line information where symbols allow, so the frames
            // show which code created this logon.
            Stack = new StackTrace(true);
        }


        DateTime _time = new DateTime();
        internal DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        string _logonName = null;
        internal string LogonName
        {
            get { return _logonName; }
            set { _logonName = value; }
        }

        ReportingModes _reportingMode = new ReportingModes();

        internal ReportingModes ReportingMode
        {
            get { return _reportingMode; }
            set { _reportingMode = value; }
        }

        Guid _userId = Guid.Empty;

        internal Guid UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        StackTrace _stackTrace = null;

        internal StackTrace Stack
        {
            get { return _stackTrace; }
            set { _stackTrace = value; }
        }

        
        /// <summary>
        /// UserId is not part of this string.
        /// </summary>
        public override string ToString()
        {
            string ret = string.Format("LogonName={0};ReportingMode={1};LogonTime={2};Stack={3}", LogonName, this.ReportingMode, Time, Stack);
            return ret;
        }

    }
}
