using System;
namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// AnchorId and Direction are nullable. Null leaves that criterion unset, and
    /// DisableBorderColor defaults to false.
    /// </summary>
    internal class TryNavigateToAnchorEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the anchor id of  the searched anchor.
        /// Anchor id Has priority over anchor name.
        /// </summary>
        /// <value>
        /// The anchor id.
        /// </value>
        public Guid? AnchorId { get; set; }

        /// <summary>
        /// Gets or sets the name of the searched anchor.
        /// </summary>
        /// <value>
        /// The name of the anchor.
        /// </value>
        public string AnchorName { get; set; }

        /// <summary>
        /// Gets or sets the search direction.
        /// </summary>
        /// <value>
        /// The search direction.
        /// </value>
        public NavigationDirection? Direction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether disable border color.
        /// </summary>
        /// <value>
        /// The disable border color.
        /// </value>
        public bool DisableBorderColor { get; set; }
    }
}
