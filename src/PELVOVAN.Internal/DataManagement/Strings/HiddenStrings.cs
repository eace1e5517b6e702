// Stand-ins for two hidden-string forms of this folder: p.ku(int) and the uint extension Gjcwvz(); each
// returns its key as text (no table, no decoder).
using System.Globalization;

namespace PELVOVAN.Internal
{
    /// <summary>
    /// Hidden strings p.ku(key); each returns its key.
    /// </summary>
    internal static class p
    {
        internal static string ku(int key)
        {
            return key.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Hidden strings key.Gjcwvz(); each returns its key.
    /// </summary>
    internal static class HiddenStringExtensions
    {
        internal static string Gjcwvz(this uint key)
        {
            return key.ToString(CultureInfo.InvariantCulture);
        }
    }
}
