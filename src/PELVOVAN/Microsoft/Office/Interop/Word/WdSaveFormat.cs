// Added beside the tree's own Word interop types (embedded-interop style): the members the code calls.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// The file format of Document.SaveAs.
    /// </summary>
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdSaveFormat")]
    public enum WdSaveFormat
    {
        wdFormatDocumentDefault = 16
    }
}
