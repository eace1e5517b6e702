// Stand-in for the hidden-string accessor of this assembly (ResourceStrings.Get(int)/.ax(int)):
// the number stands for text hidden from the reader; this stand-in returns the number itself as
// text. No table, no decoding.
using System.Globalization;

namespace PELVOVAN.Internal.Activation {
    internal static class ResourceStrings {
        internal static string Get(int key) {
            return key.ToString(CultureInfo.InvariantCulture);
        }

        internal static string ax(int key) {
            return Get(key);
        }
    }
}
