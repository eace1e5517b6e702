using System.Collections;
using System.Collections.Generic;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// A text field (sub document) of a speech document: its name and the format its text can be
    /// exported in.
    /// </summary>
    public class DocumentFieldInfo
    {
        public string Name { get; internal set; }

        public SpeechDocumentExportFormats DataFormat { get; internal set; }
    }

    /// <summary>
    /// The fields of a speech document, as SpeechDocument.EnumDocumentFields lists them.
    /// </summary>
    public class DocumentFieldInfoEnumerator : IEnumerable<DocumentFieldInfo>
    {
        private readonly List<DocumentFieldInfo> fields;

        internal DocumentFieldInfoEnumerator(List<DocumentFieldInfo> fields)
        {
            this.fields = fields;
        }

        public int Count
        {
            get { return this.fields.Count; }
        }

        public IEnumerator<DocumentFieldInfo> GetEnumerator()
        {
            return this.fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
