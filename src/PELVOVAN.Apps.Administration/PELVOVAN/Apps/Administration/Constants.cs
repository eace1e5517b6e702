namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// Constants of the Administration program.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The command line of the Administration program: /user:NAME /password:PASSWORD
        /// /language:CULTURE, or /? (/help) alone.
        /// </summary>
        internal static class ProgramCommandArguments
        {
            public const string CommandHelpShort = "/?";
            public const string CommandhelpLong = "/help";
            public const string CommandUser = "/user:";
            public const string CommandPassword = "/password:";
            public const string CommandLanguage = "/language:";
            public const string CommandLanguageEn = "en-US";
            public const string CommandLanguageJp = "ja-JP";
            public const string CommandLanguageZh = "zh-CN";
        }
    }
}
