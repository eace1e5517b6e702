using System;
using System.Collections.Generic;
using System.Linq;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Class representing Parser for requests adhering to syntax of X++ language
    /// It takes univocal token parsers and uses them to identify
    /// whole structures and builds collection of identified tokens in correct order.
    /// </summary>
    class RequestParser
    {
        private List<TokenParser> _tokenParsers;

        /// <summary>
        /// Creates new parser
        /// </summary>
        public RequestParser()
        {
            TokenParsers = new List<TokenParser>();
        }

        /// <summary>
        /// Set of token parsers for particular X++ language
        /// </summary>
        public List<TokenParser> TokenParsers { get { return _tokenParsers; } private set { _tokenParsers = value; } }

        /// <summary>
        /// Method parsing input string
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        public TokenInfo[] ParseTokens(string inputString)
        {
            List<TokenInfo> tokensResult = new List<TokenInfo>();

            // Whitespace-only or null input yields an empty array, which ParseRequest turns into
            // an exception.
            while (!String.IsNullOrWhiteSpace(inputString))
            {
                int parsedLength = 0;
                Object parsedValue;

                // Parsers are tried in list order and the first one reporting a positive length
                // wins, so the order in which TokenParsers are added decides how ambiguous text is
                // read.
                foreach (TokenParser parser in TokenParsers)
                {
                    parsedValue = parser.Parse(inputString, out parsedLength);
                    if (parsedLength > 0)
                    {
                        //Info parsed
                        tokensResult.Add(new TokenInfo(parsedValue, inputString.Substring(0, parsedLength), parser));
                        // The matched prefix is cut off so the next pass starts right after it; a
                        // parser reporting more than the remaining length would throw here.
                        inputString = inputString.Substring(parsedLength);
                        break;
                    }
                }

                // No parser consumed anything, so looping again would never advance; the tokens
                // read so far are returned and the rest of the input is dropped silently.
                if (parsedLength == 0)
                {
                    //Not parsed anything potential escape char infinite loop
                    break;
                }
            }

            return tokensResult.ToArray();
        }

        /// <summary>
        /// Keeps the parsed value, the exact text it came from and the parser that matched, so
        /// callers can tell token kinds apart by parser type.
        /// </summary>
        internal class TokenInfo
        {
            public TokenInfo(object value, string input, TokenParser parser)
            {
                Value = value;
                Parser = parser;
                InputString = input;
            }

            public Object Value { get; private set; }
            public string InputString { get; private set; }
            public TokenParser Parser { get; private set; }
        };

    }
}
