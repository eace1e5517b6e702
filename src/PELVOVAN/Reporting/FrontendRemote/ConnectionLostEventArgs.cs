using System;

namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// Connection Lost Event Arguments
    /// </summary>
    public class ConnectionLostEventArgs : System.EventArgs
    {
        /// <summary>
        /// Backing store for the Property.
        /// </summary>
        private Exception errorValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionLostEventArgs"/> class.
        /// </summary>
        public ConnectionLostEventArgs()
        {
        }

        /// <summary>
        /// Gets or sets the Error.
        /// </summary>
        /// <value>
        /// The Error.
        /// </value>
        public Exception Error
        {
            get
            {
                // The value is null unless set.
                return this.errorValue;
            }

            set
            {
                this.errorValue = value;
            }
        }
    }
}
