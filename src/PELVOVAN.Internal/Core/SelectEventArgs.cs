/*
 * Carries a selection to event handlers as a start position with its section and a length in a
 * separate field. Both values start unset and are filled in through the setters after the default
 * constructor runs.
 */
using System;

namespace PELVOVAN.Internal.Core
{
    class SelectEventArgs : EventArgs
    {
        private TextPositionWithSection m_SelectionStart;
        private int m_SelectionLength;

        public SelectEventArgs()
        {
        }

        public TextPositionWithSection SelectionStart
        {
            get
            {
                return m_SelectionStart;
            }
            set
            {
                m_SelectionStart = value;
            }
        }

        public int SelectionLength
        {
            get
            {
                return m_SelectionLength;
            }
            set
            {
                m_SelectionLength = value;
            }
        }
    }
}
