namespace PELVOVAN.ReportingInternal
{
    /// <summary>
    /// Texts of the speech enabled UI element handling (not localized).
    /// </summary>
    internal static class SpeechCore
    {
        /// <summary>Name under which the Word body is bound.</summary>
        internal const string Body = "Body";

        internal const string MecNotAllowedForOutlookInspector = "An Outlook inspector cannot be bound together with other UI elements";

        internal const string UiElementTypeUnavailableInExport = "The UI element type is not available in the export";
    }
}
