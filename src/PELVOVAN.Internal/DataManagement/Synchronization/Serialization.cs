/*
 * Converts between text commands and parameter arrays for synchronization requests. ParseRequest
 * tokenizes the text with a single parser that is built on first use and then reused. It returns
 * the function name followed by the values of the tokens. CreateCommand works the other way: it
 * writes the function name and each parameter, separated by spaces, in forms the token parsers can
 * read back. Parsing errors are raised as the nested PELVOVANSyncParserException.
 */
using PELVOVAN.CentralRepository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    static class Serialization
    {
        /// <summary>
        /// Overloads that take parameters pass them through String.Format, and only the
        /// StringBuilder overload sets FunctionName.
        /// </summary>
        [Serializable]
        internal class PELVOVANSyncParserException : PELVOVANExceptionBase
        {
            public PELVOVANSyncParserException(string message) : base(message, null, true) { }

            public PELVOVANSyncParserException(string message, StringBuilder functionName)
                : base(message, null, true)
            {
                FunctionName = functionName.ToString();
            }

            public PELVOVANSyncParserException(string message, Object param1) : base(String.Format(message, param1), null, true) { }

            public PELVOVANSyncParserException(string message, Object param1, Object param2)
                : base(String.Format(message, param1, param2), null, true)
            { }

            public PELVOVANSyncParserException(string message, Object param1, Object param2, Object param3)
                : base(String.Format(message, param1, param2, param3), null, true)
            { }

            public string FunctionName { get; set; }
        };

        /// <summary>
        /// Built by GetParser on the first request and reused by later calls.
        /// </summary>
        private static RequestParser _parser;

        private static RequestParser GetParser()
        {
            if (_parser == null)
            {
                _parser = new RequestParser();

                // Order here is priority: RequestParser tries parsers in list order and keeps the
                // first one that consumes any characters, so earlier parsers win when several
                // could match the same text.
                _parser.TokenParsers.Add(new GuidParser());
                _parser.TokenParsers.Add(new IntParser());
                _parser.TokenParsers.Add(new DoubleParser());
                _parser.TokenParsers.Add(new StringParser());

                Type[] enums = new Type[]
                {
                    typeof(UserRoles),
                    typeof(UserGender),
                    typeof(SRLanguage),
                    typeof(InputDeviceType),
                    typeof(AuthenticationResult),
                    typeof(SpeechEngineUsage)
                };

                foreach (Type enumType in enums)
                {
                    // A type that is not a public enum is skipped, and in debug builds the assert
                    // reports it.
                    if (enumType.IsVisible && enumType.IsValueType && enumType.IsEnum)
                        _parser.TokenParsers.Add(new EnumParser(enumType));
                    else
                        System.Diagnostics.Debug.Assert(false);
                }

                _parser.TokenParsers.Add(new BoolParser());
                _parser.TokenParsers.Add(new IdentifierParser());

                //Non whitespace must be before whitespace
                _parser.TokenParsers.Add(new NonWhitespaceParser());
                _parser.TokenParsers.Add(new WhiteSpaceParser());
            }

            return _parser;
        }


        public static object[] ParseRequest(string inputString)
        {
            // Tokenizing stops without error at the first point no parser consumes, so trailing
            // unparsed text is dropped rather than rejected.
            List<RequestParser.TokenInfo> tokens = new List<RequestParser.TokenInfo>(GetParser().ParseTokens(inputString));

            if (tokens.Count < 1)
            {
                throw new PELVOVANSyncParserException("Either empty request or error while parsing request.");
            }

            if (!(tokens[0].Parser is IdentifierParser))
            {
                throw new PELVOVANSyncParserException("First element should be function name.", tokens[0].Value.GetType());
            }

            // The name is taken from the matched text, trimmed of surrounding whitespace, not from
            // the token's value.
            string functionName = tokens[0].InputString.Trim();
            // Tokens without a value are dropped, and the rest become parameters in input order
            // after the function name.
            tokens.RemoveAll(p => p.Value == null);

            List<Object> parameters = new List<object>();

            parameters.Add(functionName);
            foreach (RequestParser.TokenInfo info in tokens)
            {
                if (info.Value != null)
                    parameters.Add(info.Value);
            }

            return parameters.ToArray();
        }

        public static string CreateCommand(string functionName, object[] parameters)
        {
            List<String> result = new List<string>();

            // For example, functionName Login with parameters 5 and null gives the command Login 5
            // null.
            result.Add(functionName);
            foreach (object parameter in parameters)
            {
                result.Add(CreateCommand(parameter));
            }

            return String.Join(" ", result);
        }

        private static string CreateCommand(object o)
        {
            if (o == null)
                return "null";

            if (o.GetType() == typeof(String))
                return "\"" + o.ToString().Replace("\"", "\\\"") + "\"";

            if (o.GetType().IsEnum)
                return o.GetType().Name + "=" + (Int32)o;
        
            // Any other value, such as a number, Guid or bool, uses its ToString form.
            return o.ToString();
        }
    }
}
