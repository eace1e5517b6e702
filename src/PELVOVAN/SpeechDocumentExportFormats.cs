namespace PELVOVAN
{
    /// <summary>
    /// Format in which a RecoSpeechDoc container can be exported in
    /// </summary>
    public enum SpeechDocumentExportFormats
    {
        /// <summary>
        /// Microsoft Rich Text Format (RTF)
        /// </summary>
        Rtf,
        /// <summary>
        /// XAML Package 
        /// </summary>
        XamlPackage,
        /// <summary>
        /// UTF-8 encoded text
        /// </summary>
        UTF8,
        /// <summary>
        /// Microsoft Open XML Format (Docx)
        /// </summary>
        Docx,
    }
}
