using System;

namespace PELVOVAN.ReportingInternal
{
    /// <summary>
    /// Identifiers of the text control adapters a document's text content can be bound to
    /// (UIElementController picks one from the content's data format).
    /// </summary>
    internal static class PelvovanTextControlAdapters
    {
        public static readonly Guid MsRichTextBoxWpf = new Guid("6f1c2a53-94d1-4c1b-9a0e-2d5b7f8e1a01");

        public static readonly Guid MsWord10 = new Guid("6f1c2a53-94d1-4c1b-9a0e-2d5b7f8e1a02");

        public static readonly Guid DxRichEditControlWpf = new Guid("6f1c2a53-94d1-4c1b-9a0e-2d5b7f8e1a03");
    }
}
