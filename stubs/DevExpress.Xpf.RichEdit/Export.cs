// Stand-in for DevExpress.XtraRichEdit.Export (DevExpress RichEdit exporter options, not served):
// the members the code calls.
using System.Text;

namespace DevExpress.XtraRichEdit.Export.PlainText
{
    public enum ExportFinalParagraphMark
    {
        Always,
        Never,
        SelectedOnly
    }
}

namespace DevExpress.XtraRichEdit.Export.Rtf
{
    public enum ExportFinalParagraphMark
    {
        Always,
        Never,
        SelectedOnly
    }
}

namespace DevExpress.XtraRichEdit.Export
{
    public class PlainTextDocumentExporterOptions
    {
        public Encoding Encoding { get; set; }
        public bool ExportBulletsAndNumbering { get; set; }
        public bool ExportHiddenText { get; set; }
        public PlainText.ExportFinalParagraphMark ExportFinalParagraphMark { get; set; }
    }

    public class RtfDocumentExporterOptions
    {
        public Rtf.ExportFinalParagraphMark ExportFinalParagraphMark { get; set; }
        public bool ExportTheme { get; set; }
    }
}
