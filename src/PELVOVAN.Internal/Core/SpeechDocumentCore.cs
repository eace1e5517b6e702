namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A speech document: its sub-documents (the text sections, each with its part of the audio)
    /// and the audio of the whole document. Partial: the members the SDK layers use live beside it.
    /// </summary>
    internal sealed partial class SpeechDocumentCore
    {
        private readonly List<SubDocument> subDocuments = new List<SubDocument>();

        /// <summary>
        /// The audio of the whole document; the sub-documents' audio follows one another in it.
        /// </summary>
        public SpeechDocumentAudio Audio { get; set; }

        public List<SubDocument> SubDocuments
        {
            get { return this.subDocuments; }
        }

        /// <summary>
        /// The audio position of the caret.
        /// </summary>
        public TimeSpan AudioCaretPosition { get; set; }

        /// <summary>
        /// Where the audio of a sub-document starts in <see cref="Audio"/>: after the audio of the
        /// sub-documents before it.
        /// </summary>
        public long GetSubDocumentAudioOffset(SubDocument subDocument)
        {
            long offset = 0;
            foreach (SubDocument current in this.subDocuments)
            {
                if (current == subDocument)
                {
                    break;
                }

                offset += current.AudioLength;
            }

            return offset;
        }
    }
}
