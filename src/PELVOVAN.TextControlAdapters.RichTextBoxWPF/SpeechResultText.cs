/*
 * Plain data holder that ties a GUID and a list of GUIDs to a text range in the document. It does
 * nothing by itself, and each field keeps its initial value until a caller sets it.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class SpeechResultText
    {
        /// <summary>
        /// new Guid() does not generate a fresh value, so Id is the same for every instance until
        /// it is assigned.
        /// </summary>
        private System.Guid id = new System.Guid();
        private TextRange range;
        private List<global::System.Guid> insertions;

        public SpeechResultText()
        {
        }

        public System.Guid Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public TextRange Range
        {
            get
            {
                return range;
            }
            set
            {
                range = value;
            }
        }

        public List<global::System.Guid> Insertions
        {
            get
            {
                return insertions;
            }
            set
            {
                insertions = value;
            }
        }
    }
}
