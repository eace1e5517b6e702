/*
 * Event data carrying a name and a TextControlData; both start null and are settable, so either
 * the raiser or a handler can fill them in.
 */
namespace PELVOVAN.Internal.Core
{
    using System;

    using PELVOVAN.Internal.Core.DataTransferObjects;

    internal class DocumentDataRequestEventArgs : EventArgs
    {
        private string m_name;

        private TextControlData m_textControlData;

        public DocumentDataRequestEventArgs()
        {
        }

        public string Name
        {
            get { return this.m_name; }

            set { this.m_name = value; }
        }

        public TextControlData TextControlData
        {
            get { return this.m_textControlData; }

            set { this.m_textControlData = value; }
        }
    }
}
