using System.Collections.Generic;

namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// Joins a sequence of words into one text.
    /// </summary>
    internal static class StringEnumerableExtensions
    {
        /// <summary>
        /// The words, separated by one blank each.
        /// </summary>
        public static string Join(this IEnumerable<string> words)
        {
            return string.Join(" ", words);
        }
    }
}
