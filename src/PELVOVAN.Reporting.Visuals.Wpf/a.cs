namespace PELVOVAN.Reporting.Visuals.Wpf
{
    /// <summary>
    /// Hidden strings of this assembly: a.v(key) stood for a text hidden from the reader; the
    /// stand-in returns the key itself as text.
    /// </summary>
    internal static class a
    {
        internal static string v(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
