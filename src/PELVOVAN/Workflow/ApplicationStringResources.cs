namespace PELVOVAN.Workflow
{
    /// <summary>
    /// Application strings of the workflow (a string table with plain keys; its texts are not in
    /// the tree, so each entry is its key).
    /// </summary>
    internal static class ApplicationStringResources
    {
        /// <summary>
        /// Name of the sub-document that holds the corrected text of submitted training data.
        /// </summary>
        internal static string AcousticAdaptationGroupCategoryName => nameof(AcousticAdaptationGroupCategoryName);
    }
}
