/*
 * Holds two observable state values, the reporting state and the remote connection state, and
 * raises PropertyChanged with the property's name whenever a setter receives a value different
 * from the stored one; assigning the same value again raises nothing.
 */
using System.ComponentModel;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Represents status information of objects.
    /// </summary>
    public sealed class StatusInformation : INotifyPropertyChanged
    {
        private RemoteConnectionStates m_RemoteConnection;
        private ReportingStates m_Reporting;
        
        /// <summary>
        /// Occurs when the value of a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Current reporting state
        /// </summary>
        public ReportingStates Reporting
        {
            get
            {
                return m_Reporting;
            }

            set
            {
                // Comparing first keeps repeated assignments of the same state from notifying
                // listeners.
                if (value != m_Reporting)
                {
                    m_Reporting = value;
                    // The null check skips the event when nobody is subscribed; the string passed
                    // below must match the property name, since listeners use it to tell which
                    // value changed.
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("Reporting"));
                    }
                }
            }
        }

        /// <summary>
        /// remote connection state
        /// </summary>
        public RemoteConnectionStates RemoteConnection
        {
            get
            {
                return m_RemoteConnection;
            }

            set
            {
                // Same pattern as Reporting: only a real change updates the field and notifies.
                if (value != m_RemoteConnection)
                {
                    m_RemoteConnection = value;
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs("RemoteConnection"));
                    }
                }
            }
        }
    }
}
