namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Recognizer commands whose text form a recognizer gives as the message of the exception that
    /// caused a grammar load failure.
    /// </summary>
    internal enum CommandType
    {
        GrammarLanguageMismatch
    }

    /// <summary>
    /// The text forms of values as they appear in exception messages.
    /// </summary>
    internal static class Represent
    {
        internal static class CommandType
        {
            public static string ToString(PELVOVAN.Reporting.CommandType value)
            {
                return value.ToString();
            }
        }
    }
}
