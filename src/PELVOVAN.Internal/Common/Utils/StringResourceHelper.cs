using System.Globalization;
using System.Resources;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// The user interface texts of the programs, by key (the string table StringResources).
    /// </summary>
    public static class StringResourceHelper
    {
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("PELVOVAN.Internal.Common.Utils.StringResources", typeof(StringResourceHelper).Assembly);

        /// <summary>
        /// The text of the key in the current UI culture; a key without text is returned as it is.
        /// </summary>
        public static string GetString(string key)
        {
            return ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
