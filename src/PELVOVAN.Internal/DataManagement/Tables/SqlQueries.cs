namespace PELVOVAN.Internal.DataManagement.Tables
{
    /// <summary>
    /// Hand-written SQL of the adapters; values come as parameters ({0} is the placeholder of the
    /// first command parameter).
    /// </summary>
    internal static class SqlQueries
    {
        /// <summary>
        /// Sets the unhandled unknown word count of one reporting group (parameter: its id) to the
        /// number of its valid unknown words that are not yet handled (status NotSet or Detected).
        /// </summary>
        internal const string UpdateRgUnhadledUwCounts =
            "UPDATE PELVOVAN_ReportingGroup SET unhandledUnknownWordCount = " +
            "(SELECT COUNT(*) FROM PELVOVAN_UnknownWord WHERE reportingGroupId = {0} AND valid = 1 AND status <= 1) " +
            "WHERE id = {0}";
    }
}
