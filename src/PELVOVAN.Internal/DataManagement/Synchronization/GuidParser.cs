using System;
using System.Globalization;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for Guid objects (written as Guid.ToString() gives them)
    /// </summary>
    class GuidParser : TokenParser
    {
        public GuidParser() : base(@"[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}") { }

        protected override object Parse(String inputString)
        {
            return new Guid(inputString);
        }
    }
}
