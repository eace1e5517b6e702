namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A text format that can be toggled in a text control.
    /// </summary>
    public enum TextFormatting
    {
        Bold,
        Italic,
        Underline
    }
}
