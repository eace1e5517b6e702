using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for integer numbers (a number followed by a decimal point is left to DoubleParser)
    /// </summary>
    class IntParser : TokenParser
    {
        public IntParser() : base(@"-?\d+(?![\d.])") { }

        protected override object Parse(String inputString)
        {
            return Int64.Parse(inputString, CultureInfo.InvariantCulture);
        }
    }
}
