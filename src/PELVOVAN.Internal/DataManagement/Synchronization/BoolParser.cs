using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for Boolean values (True/False, as Boolean.ToString() gives them)
    /// </summary>
    class BoolParser : TokenParser
    {
        public BoolParser() : base(@"(?i:true|false)\b") { }

        protected override object Parse(String inputString)
        {
            return Boolean.Parse(inputString);
        }
    }
}
