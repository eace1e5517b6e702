/*
 * Event data for a document being opened: a name, text content as a list of Guid–text pairs, raw
 * byte arrays for content and anchor data, and a form flag. Every field starts at its default
 * (null or false) and can be set freely.
 */
namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;

    internal class DocumentOpeningEventArgs : EventArgs
    {
        private string name;

        private List<Tuple<Guid, string>> textContent;

        private byte[] speechContent;

        private byte[] anchorData;

        private bool m_IsForm;

        public DocumentOpeningEventArgs()
        {
        }

        public string Name
        {
            get { return name; }

            set { name = value; }
        }

        public List<Tuple<Guid, string>> TextContent
        {
            get { return textContent; }

            set { textContent = value; }
        }

        /// <summary>
        /// Exposed as Content but backed by the speechContent field.
        /// </summary>
        public byte[] Content
        {
            get { return speechContent; }

            set { speechContent = value; }
        }

        public byte[] AnchorData
        {
            get { return anchorData; }

            set { anchorData = value; }
        }

        public bool IsForm
        {
            get { return m_IsForm; }

            set { m_IsForm = value; }
        }
    }
}
