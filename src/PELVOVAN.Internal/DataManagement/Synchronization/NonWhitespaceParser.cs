using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for any other word, read as plain text
    /// </summary>
    class NonWhitespaceParser : TokenParser
    {
        public NonWhitespaceParser() : base(@"\S+") { }

        protected override object Parse(String inputString)
        {
            return inputString;
        }
    }
}
