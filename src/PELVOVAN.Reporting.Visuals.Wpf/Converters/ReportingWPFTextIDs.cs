namespace PELVOVAN.Reporting.Visuals.Wpf.Converters
{
    /// <summary>
    /// Resource keys of the texts the reporting WPF controls look up with FindResource /
    /// TryFindResource; the key is the text's plain name.
    /// </summary>
    public static class ReportingWPFTextIDs
    {
        public const string GENERIC_closeString = "GENERIC_closeString";
    }
}
