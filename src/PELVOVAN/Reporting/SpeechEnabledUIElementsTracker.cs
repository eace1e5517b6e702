namespace PELVOVAN.Reporting
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PELVOVAN.Internal.Common;

    internal class SpeechEnabledUIElementsTracker
    {
        // We use a static collection since in the case of using multiple strategies in the same process, the UI control
        // is registered with all the strategies. So registering with each strategy is necessary, except that we need only one
        // log output, which we can do using this static collection and the instance method CheckConsistency.
        private static readonly Dictionary<System.Guid, SpeechEnabledUIElementsTrackerInfo> TrackerDataCollection = new Dictionary<Guid, SpeechEnabledUIElementsTrackerInfo>();

        // Name of the process that contains the instance of the tracker - used to output log messages.
        private static string _processName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeechEnabledUIElementsTracker"/> class.
        /// </summary>
        public SpeechEnabledUIElementsTracker()
        {
            // The name goes into a static field, so whichever instance was constructed last sets
            // the name that CheckConsistency logs for every instance.
            _processName = PELVOVANContainer.ProcessInfo.ProcessName;
        }


        /// <summary>
        /// Adds the specified tracker info to the collection of tracker info objects.
        /// </summary>
        public void Add(SpeechEnabledUIElementsTrackerInfo info)
        {
            // Dictionary.Add throws ArgumentException if the same UiElementId is added twice, so
            // each element must be removed before it is registered again.
            TrackerDataCollection.Add(info.UiElementId, info);
        }

        /// <summary>
        /// Removes the information corresponding to the specified UI element Id, from the tracker info collection.
        /// </summary>
        public void Remove(Guid uiElementId)
        {
            // Removing an id that is not present does nothing, so unbinding an element twice does
            // not throw.
            TrackerDataCollection.Remove(uiElementId);
        }

        /// <summary>
        /// Checks if there are any tracker objects that are still registered but have not yet been removed. 
        /// There should not be any. If there are, lists them in the log.
        /// </summary>
        public void CheckConsistency()
        {
            // Because the collection is static, calling this on any instance reports elements
            // added through every instance in the process.
            if (TrackerDataCollection.Count > 0)
            {
                PELVOVANContainer.CurrentLog.InfoFormat("{0} speech-enabled UI elements are still registered at the time of shutting down '{1}'. Listing them now:", TrackerDataCollection.Count, _processName);
                // Numbering starts at 1, so three leftover elements are logged as #1, #2 and #3.
                int i = 1;
                foreach (KeyValuePair<Guid, SpeechEnabledUIElementsTrackerInfo> keyValuePair in TrackerDataCollection)
                    PELVOVANContainer.CurrentLog.InfoFormat("  Element #{0}: {1}", i++, keyValuePair.Value);
            }
        }
    }

    //-----------------------------------------------------------------------------

    /// <summary>
    /// Tracks information about each UI element for which BindUI was called, so that we can ensure it is unbound properly.
    /// </summary>
    internal class SpeechEnabledUIElementsTrackerInfo
    {
        private DateTime _time;
        private IEnumerable<string> _cmdList;
        private Internal.Core.EditModes _editMode;
        private StackTrace _stack;
        private string _name;
        private string _type;
        private Guid _id;

        public SpeechEnabledUIElementsTrackerInfo(Guid id, string uiElementType, string uiElementName, Internal.Core.EditModes editMode, IEnumerable<string> cmdList)
        {
            UiElementId = id;
            UiElementType = uiElementType;
            UiElementName = uiElementName;

            // Stored as UTC, so the BoundAt value in the log is UTC and not local time.
            Time = DateTime.UtcNow;
            CmdList = cmdList;
            EditMode = editMode;
            // Capturing with file info records the call stack of whoever bound the element, at the
            // cost of a stack walk on every bind. ToString does not print it.
            Stack = new StackTrace(true);
        }


        public DateTime Time
        {
            get { return _time; }
            private set { _time = value; }
        }


        public IEnumerable<string> CmdList
        {
            get { return _cmdList; }
            set { _cmdList = value; }
        }

        public Internal.Core.EditModes EditMode
        {
            get { return _editMode; }
            set { _editMode = value; }
        }

        public StackTrace Stack
        {
            get { return _stack; }
            set { _stack = value; }
        }

        public string UiElementName
        {
            get { return _name; }
            set { _name = value; }
        }

        public string UiElementType
        {
            get { return _type; }
            set { _type = value; }
        }

        public Guid UiElementId
        {
            get { return _id; }
            set { _id = value; }
        }

        public override string ToString()
        {
            return string.Format("UiElementType: {0}, UiElementId: {1}, UiElementName: {2}, EditMode: {3}, BoundAt: {4}", UiElementType, UiElementId, UiElementName, EditMode, Time);
        }
    }
}
