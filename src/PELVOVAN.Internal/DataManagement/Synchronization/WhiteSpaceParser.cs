using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for the white space between tokens; it carries no value
    /// </summary>
    class WhiteSpaceParser : TokenParser
    {
        public WhiteSpaceParser() : base(@"\s+") { }

        protected override object Parse(String inputString)
        {
            return null;
        }
    }
}
