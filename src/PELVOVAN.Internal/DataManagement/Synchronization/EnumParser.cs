using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PELVOVAN.Internal.DataManagement.Synchronization
{
    /// <summary>
    /// Parser for the values of one enum type, written as TypeName=Number (see Serialization.CreateCommand)
    /// </summary>
    class EnumParser : TokenParser
    {
        private readonly Type _enumType;

        public EnumParser(Type enumType) : base(Regex.Escape(enumType.Name) + @"=-?\d+")
        {
            _enumType = enumType;
        }

        protected override object Parse(String inputString)
        {
            int value = Int32.Parse(inputString.Substring(inputString.IndexOf('=') + 1), CultureInfo.InvariantCulture);
            return Enum.ToObject(_enumType, value);
        }
    }
}
