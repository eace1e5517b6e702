using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for identifiers (function names); they carry no value
    /// </summary>
    class IdentifierParser : TokenParser
    {
        public IdentifierParser() : base(@"[A-Za-z_][A-Za-z0-9_]*") { }

        protected override object Parse(String inputString)
        {
            return null;
        }
    }
}
