using System;
using PELVOVAN.Internal.Core.DataTransferObjects;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Sender: voiceclient
    /// </summary>
    internal class RecognizedTextEventArgs : EventArgs
    {
        /// <summary>
        /// Exactly one of these flags is set, depending on which constructor was used.
        /// </summary>
        private bool isTextPropertyValid = false;
        private bool isDataPropertyValid = false;

        private string text;
        private byte[] data;
        private int numberOfLeadingBlanks;
        private Guid resultId;
        
        /// <summary>
        /// The updated caret surroundings around the cursor position.
        /// The text is calculated based on the current caret position before the input is sent.
        /// </summary>
        private CaretSurroundings updatedCaretSurroundings;

        /// <summary>
        /// Text input: Data stays null.
        /// </summary>
        public RecognizedTextEventArgs(string text)
        {
            this.Text = text;
            this.IsTextPropertyValid = true;
        }

        /// <summary>
        /// Data input: Text stays null.
        /// </summary>
        public RecognizedTextEventArgs(byte[] data)
        {
            this.Data = data;
            this.IsDataPropertyValid = true;
        }

        public bool IsTextPropertyValid
        {
            get { return isTextPropertyValid; }
            private set { isTextPropertyValid = value; }
        }

        public bool IsDataPropertyValid
        {
            get { return isDataPropertyValid; }
            private set { isDataPropertyValid = value; }
        }

        public string Text
        {
            get { return text; }
            private set { text = value; }
        }

        public byte[] Data
        {
            get { return data; }
            private set { data = value; }
        }

        /// <summary>
        /// Needed for updating input blanks if an application doesn't consider them (setting only an earlier caret position).
        /// </summary>
        public int NumberOfLeadingBlanks
        {
            // Number of blanks that lead the inserted text.
            get { return numberOfLeadingBlanks; }
            set { numberOfLeadingBlanks = value; }
        }

        /// <summary>
        /// Used to identify ranges for correction.
        /// </summary>
        public Guid ResultId
        {
            // Guid.Empty unless it is set after construction.
            get { return resultId; }
            set { resultId = value; }
        }

        public CaretSurroundings UpdatedCaretSurroundings
        {
            get { return updatedCaretSurroundings; }
            set { updatedCaretSurroundings = value; }
        }
    }
}
