namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Names shared with the reporting side.
    /// </summary>
    internal static class RdkConstants
    {
        /// <summary>
        /// Names of the speech document properties that can be set by name.
        /// </summary>
        internal static class PropertyNames
        {
            internal const string StartDate = "StartDate";
            internal const string EndDate = "EndDate";
            internal const string UserName = "UserName";
            internal const string RecognizerName = "RecognizerName";
            internal const string TopicName = "TopicName";
            internal const string ReportingGrpName = "ReportingGrpName";
            internal const string ReportingGrpId = "ReportingGrpId";
            internal const string AudioLanguage = "AudioLanguage";
            internal const string AudioInputType = "AudioInputType";
            internal const string GrammarNames = "GrammarNames";
            internal const string TopicTextBlockIds = "TopicTextBlockIds";
            internal const string AudioLength = "AudioLength";
            internal const string TextLength = "TextLength";
            internal const string SessionEditReason = "SessionEditReason";
            internal const string SessionInterferenceEvents = "SessionInterferenceEvents";
            internal const string ActiveSessionAcousticModelAdaptedAmountInSeconds = "ActiveSessionAcousticModelAdaptedAmountInSeconds";
            internal const string UnknownWords = "UnknownWords";
            internal const string AuthorGender = "AuthorGender";
            internal const string EditDistance = "EditDistance";
        }
    }
}
