namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Fixed texts of the core: characters and regular-expression pieces the text handling is built
    /// from, and messages.
    /// </summary>
    internal static class PELVOVANStringConstant
    {
        internal const string NewLine = "\n";
        internal const string SpaceCharacter = " ";

        /// <summary>The character a text control puts where an image stands.</summary>
        internal const string Image_Placeholder = "\uFFFC";
        internal const string ImageReplacementPlaceholder = "\uFFFC";

        /// <summary>Opens the character class of sentence delimiters; QuestionMark, the last delimiter, closes it.</summary>
        internal const string SquareBracketStart = "[";
        internal const string QuestionMark = @"\?]";

        /// <summary>A word: a run of characters that are not among the white-space characters put between these two.</summary>
        internal const string EscapedCaptureStart = "[^";
        internal const string EscapedCaptureEnd = "]+";

        /// <summary>The last run of text not containing {0} (the start of the last paragraph).</summary>
        internal const string EscapedWordWithQuotationMarksOption = "[^{0}]*$";

        internal const string Assembly_Not_Allowed_Message = "{0}: assembly {1} is not allowed to use {2}.";
        internal const string CorrectionZipCountMismatch = "The corrected text has {0} ranges, the recognized text {1}.";
        internal const string InvalidTextRange = "The text range is not valid.";
        internal const string PlaybackDeviceInvalid = "The playback device is not valid.";
        internal const string TextInputSplitFailed = "The text '{0}' cannot be split at a word border within {1} characters.";
    }
}
