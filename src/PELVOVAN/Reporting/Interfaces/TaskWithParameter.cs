using System;

namespace PELVOVAN.Reporting.Interfaces
{
    /// <summary>
    /// Class for task that have to be executed
    /// </summary>
    class TaskWithParameter
    {
        /// <summary>
        /// Pairs an action with the arguments it is later invoked with; both may stay null until
        /// set, so callers must check before running it.
        /// </summary>
        public TaskWithParameter() { }

        private Action<EventArgs> _action;

        /// <summary>
        /// Gets or Sets task Action
        /// </summary>
        public Action<EventArgs> TaskAction { get { return _action; } set { _action = value; } }

        private EventArgs _args;

        /// <summary>
        /// Gets or Sets parameters
        /// </summary>
        public EventArgs TaskArgs { get { return _args; } set { _args = value; } }
    }
}
