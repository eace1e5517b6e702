// Stand-in for the hidden-string accessor XORstr.ku(int): the number stood for text hidden from
// the reader. It returns its key as text; nothing is decoded.
using System.Globalization;

namespace PELVOVAN.XorStrings
{
    internal static class XORstr
    {
        public static string ku(int key)
        {
            return key.ToString(CultureInfo.InvariantCulture);
        }
    }
}
