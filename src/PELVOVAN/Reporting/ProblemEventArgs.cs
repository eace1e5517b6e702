using System;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Provides information about an event where PELVOVAN can't handle the audio.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public sealed class ProblemEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the reason.
        /// </summary>
        /// <value>
        /// The reason of the PELVOVAN problem.
        /// </value>
        public ProblemReason Reason
        {
            // Defaults to the first ProblemReason value when the raiser does not set it.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the details about the problem. It's not mandatory that this field is set.
        /// </summary>
        /// <value>
        /// The details of the problem.
        /// </value>
        public string Details
        {
            // May stay null, since setting it is optional.
            get;
            set;
        }
    }
}
