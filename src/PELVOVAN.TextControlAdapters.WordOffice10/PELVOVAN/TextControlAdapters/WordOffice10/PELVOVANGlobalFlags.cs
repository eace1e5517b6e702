namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    /// <summary>
    /// Process-wide state shared by the Word adapters: one Word application serves them all.
    /// </summary>
    internal static class PELVOVANGlobalFlags
    {
        /// <summary>
        /// Whether an adapter follows the Word application's Quit event; only one does.
        /// </summary>
        internal static volatile bool WordAppEventQuitSubscribed;
    }
}
