using System.Globalization;

/// <summary>
/// Stand-in for the accessor of the tool's hidden strings: each number stood for a text that is
/// hidden from the reader, and the stand-in returns the number itself as the text.
/// </summary>
internal static class StringDecoder
{
    public static string DecodeString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
