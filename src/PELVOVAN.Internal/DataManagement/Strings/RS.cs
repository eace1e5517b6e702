// Stand-in for the hidden strings of the data access layer (RS.Resources.Dal): each member returns its own key as text (no table, no decoder).
namespace PELVOVAN.Internal
{
    /// <summary>
    /// Hidden strings of the data access layer; each returns its key.
    /// </summary>
    internal static class RS
    {
        internal static class Resources
        {
            internal static class Dal
            {
                internal static string DebugConnectionSystemSettingsDeleteValue => nameof(DebugConnectionSystemSettingsDeleteValue);
                internal static string DebugConnectionSystemSettingsGetValue => nameof(DebugConnectionSystemSettingsGetValue);
                internal static string DebugConnectionSystemSettingsSetValue => nameof(DebugConnectionSystemSettingsSetValue);
                internal static string DebugConnectionTextBlockGetTextBlock => nameof(DebugConnectionTextBlockGetTextBlock);
                internal static string DebugConnectionTextBlockGetTextBlocks => nameof(DebugConnectionTextBlockGetTextBlocks);
                internal static string DebugConnectionTopicPackageGetTopicByProductId => nameof(DebugConnectionTopicPackageGetTopicByProductId);
                internal static string DebugConnectionTopicPackageReferringTopicExists => nameof(DebugConnectionTopicPackageReferringTopicExists);
                internal static string DebugConnectionUnknownWordUpdateStatus => nameof(DebugConnectionUnknownWordUpdateStatus);
                internal static string DebugConnectionUnknownWordsGetCountUnknownWordsForPhoneticTranscription => nameof(DebugConnectionUnknownWordsGetCountUnknownWordsForPhoneticTranscription);
                internal static string DebugConnectionUnknownWordsGetUnknownWord => nameof(DebugConnectionUnknownWordsGetUnknownWord);
                internal static string DebugConnectionUnknownWordsGetUnknownWord2 => nameof(DebugConnectionUnknownWordsGetUnknownWord2);
                internal static string DebugConnectionUnknownWordsGetUnknownWords => nameof(DebugConnectionUnknownWordsGetUnknownWords);
                internal static string DebugConnectionUnknownWordsGetUnknownWords2 => nameof(DebugConnectionUnknownWordsGetUnknownWords2);
                internal static string DebugConnectionUnknownWordsGetUnknownWords3 => nameof(DebugConnectionUnknownWordsGetUnknownWords3);
                internal static string DebugConnectionUnknownWordsGetUnknownWordsById => nameof(DebugConnectionUnknownWordsGetUnknownWordsById);
                internal static string DebugConnectionUnknownWordsGetUnknownWordsCount => nameof(DebugConnectionUnknownWordsGetUnknownWordsCount);
                internal static string DebugConnectionUnknownWordsGetUnknownWordsForAppLexGeneration => nameof(DebugConnectionUnknownWordsGetUnknownWordsForAppLexGeneration);
                internal static string DebugConnectionUnknownWordsGetUnknownWordsForPhoneticTranscription => nameof(DebugConnectionUnknownWordsGetUnknownWordsForPhoneticTranscription);
                internal static string DebugConnectionUnknownWordsGetUnknownWordsToAdd => nameof(DebugConnectionUnknownWordsGetUnknownWordsToAdd);
                internal static string ExceptionUnknownWordsDuplicatesFoundInformationAboutObject => nameof(ExceptionUnknownWordsDuplicatesFoundInformationAboutObject);
                internal static string ExceptionUnknownWordsDuplicatesFoundSelectWordWithGrapheme => nameof(ExceptionUnknownWordsDuplicatesFoundSelectWordWithGrapheme);
                internal static string UnknownWordsGetCountUnknownWordsForPhoneticTranscription => nameof(UnknownWordsGetCountUnknownWordsForPhoneticTranscription);
                internal static string UnknownWordsGetCountUnknownWordsWithReportingGroup => nameof(UnknownWordsGetCountUnknownWordsWithReportingGroup);
                internal static string UnknownWordsGetTotalNumberOfWords => nameof(UnknownWordsGetTotalNumberOfWords);
                internal static string UnknownWordsGetUnknownWordsForAppLexGeneration => nameof(UnknownWordsGetUnknownWordsForAppLexGeneration);
                internal static string UnknownWordsGetUnknownWordsForAppLexGenerationalt => nameof(UnknownWordsGetUnknownWordsForAppLexGenerationalt);
                internal static string UnknownWordsGetUnknownWordsForPhoneticTranscription => nameof(UnknownWordsGetUnknownWordsForPhoneticTranscription);
                internal static string UnknownWordsGetUnknownWordsForPhoneticTranscriptionalt => nameof(UnknownWordsGetUnknownWordsForPhoneticTranscriptionalt);
                internal static string UnknownWordsGetUnknownWordsToAdd => nameof(UnknownWordsGetUnknownWordsToAdd);
            }
        }
    }
}
