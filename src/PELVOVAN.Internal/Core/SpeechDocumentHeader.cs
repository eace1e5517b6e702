using System;


namespace PELVOVAN.Internal.Core
{
    [Serializable]
    internal sealed class SpeechDocumentHeader
    {
        /// <summary>
        /// The parameterless constructor is kept so the header can be serialized. It leaves the
        /// version empty.
        /// </summary>
        public SpeechDocumentHeader()
            : this(string.Empty)
        {
        }

        public SpeechDocumentHeader(string currentDocumentVersion)
        {
            // Each new header gets a fresh id, so two default headers never share a DocumentID.
            // CustomString stays null.
            this.DocumentID = Guid.NewGuid();
            this.SpeechDocumentVersion = currentDocumentVersion;
            this.ModificationHistory = new SpeechDocumentHistory();
            this.VersionInfo = string.Empty;
        }

        /// <summary>
        /// Document unique identifier.
        /// </summary>
        public Guid DocumentID { get; set; }

        /// <summary>
        /// SD version.
        /// </summary>
        public string SpeechDocumentVersion { get; set; }

        /// <summary>
        /// Session history.
        /// </summary>
        public SpeechDocumentHistory ModificationHistory { get; set; }

        /// <summary>
        /// SD version description.
        /// </summary>
        public string VersionInfo { get; set; }

        /// <summary>
        /// Custom string defined during pelvovan startup
        /// </summary>
        public string CustomString { get; set; }

    }
}
