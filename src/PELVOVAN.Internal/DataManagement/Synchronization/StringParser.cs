using System;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for String objects
    /// </summary>
    class StringParser : TokenParser
    {
        /// <summary>
        /// The lazy match ends at the first quote not preceded by a backslash, so "a\"b" is read as
        /// one string.
        /// </summary>
        public StringParser() : base("\"(.*?)(?<!\\\\)\"") { }


        /// <summary>
        /// Method convetring captured string into Object representing that identification
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        protected override object Parse(String inputString)
        {
            string parsedString = inputString.Trim();
            // The length comes from the trimmed text but the cut is taken from the untrimmed
            // input, so the two agree only when the match has no surrounding whitespace.
            parsedString = inputString.Substring(1, parsedString.Length - 2);
            return parsedString.Replace("\\\"", "\"");
        }
    }
}
