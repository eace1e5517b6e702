// Stand-in for the hidden strings of this program, StringLookup.jk(int) and StringLookup.Get(int):
// each returns its key as text (no table, no decoder).
using System.Globalization;

/// <summary>
/// Hidden strings StringLookup.jk(key) / StringLookup.Get(key); each returns its key.
/// </summary>
internal static class StringLookup
{
    internal static string jk(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }

    internal static string Get(int key)
    {
        return jk(key);
    }
}
