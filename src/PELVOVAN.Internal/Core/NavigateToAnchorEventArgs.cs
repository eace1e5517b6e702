using System;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Asks the UI to move to an anchor: to the anchor with AnchorId, or, without an id, to the
    /// next or previous speech-enabled element (Direction).
    /// </summary>
    internal class NavigateToAnchorEventArgs : EventArgs
    {
        public Guid? AnchorId { get; set; }

        public NavigationDirection? Direction { get; set; }
    }
}
