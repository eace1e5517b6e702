using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for floating point numbers
    /// </summary>
    class DoubleParser : TokenParser
    {
        public DoubleParser() : base(@"-?\d+\.\d+([eE][-+]?\d+)?") { }

        protected override object Parse(String inputString)
        {
            return Double.Parse(inputString, CultureInfo.InvariantCulture);
        }
    }
}
