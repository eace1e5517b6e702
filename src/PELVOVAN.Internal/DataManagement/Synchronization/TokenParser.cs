using System;
using System.Text.RegularExpressions;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Base of the univocal token parsers of RequestParser: each reads one kind of token, given
    /// by a regular expression, from the start of the input.
    /// </summary>
    abstract class TokenParser
    {
        private readonly Regex _regex;

        /// <param name="pattern">The token, matched at the start of the input.</param>
        protected TokenParser(string pattern)
        {
            _regex = new Regex("^(?:" + pattern + ")", RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// Reads a token from the start of the input.
        /// </summary>
        /// <param name="inputString">The rest of the request.</param>
        /// <param name="parsedLength">The length of the token read, 0 if the input does not start with one.</param>
        /// <returns>The value of the token (null for tokens that carry none).</returns>
        public object Parse(String inputString, out int parsedLength)
        {
            Match match = _regex.Match(inputString);
            if (!match.Success || match.Length == 0)
            {
                parsedLength = 0;
                return null;
            }

            parsedLength = match.Length;
            return Parse(match.Value);
        }

        /// <summary>
        /// Method converting the captured token into the object it stands for
        /// </summary>
        protected abstract object Parse(String inputString);
    }
}
