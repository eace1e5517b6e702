namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Formats of the formatted data of a text control. The first four share their numeric values
    /// with the public SpeechDocumentExportFormats (Rtf, XamlPackage, UTF8, Docx): SpeechDocument
    /// casts between the two.
    /// </summary>
    public enum TextControlDataFormats
    {
        RtfText = 0,
        XamlPackage = 1,
        Text = 2,
        OpenXML = 3,
        Xaml,
        RtfForOutlook,
        CompressedExtendedTextWithFontInfo,
        Any
    }
}
