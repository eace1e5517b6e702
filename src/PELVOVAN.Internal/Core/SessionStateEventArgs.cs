using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A session went from one state to another.
    /// </summary>
    internal class SessionStateEventArgs : EventArgs
    {
        public SessionStates OldState { get; set; }

        public SessionStates NewState { get; set; }
    }
}
