namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Texts the internal document logs when an edit position does not fit the document.
    /// </summary>
    internal static class PELVOVANLocalize
    {
        internal const string PELVOVANCork1 = "Position {0} is beyond the end of the document text (length {1}).";
        internal const string PELVOVANCork2 = "No document section found at the position.";
        internal const string PELVOVANCork3 = "No document section found at the position to delete from.";
        internal const string PELVOVANCork4 = "The text to delete reaches beyond the end of the document.";
        internal const string PELVOVANCork5 = "The text block position is beyond the end of the document text.";
        internal const string PELVOVANCork7 = "Recognition result position {0} is beyond the end of the document text (length {1}).";
        internal const string PELVOVAN5131 = "The position is beyond the end of the document text.";
    }
}
