namespace PELVOVAN
{
    internal static class UILanguageConverter
    {
         /// <summary>
         /// Converts the UI language to a string representation of a culture constant
         /// (e.g. "de-DE" to represent German-Germany).
         /// </summary>
         /// <param name="uiLanguage">an instance of UILanguages</param>
        internal static string ToCultureConstant(this UILanguages uiLanguage)
        {
            // The enum names use underscores, so for example de_DE becomes "de-DE".
            return uiLanguage.ToString().Replace('_', '-');
        }
    }
}
