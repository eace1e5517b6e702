namespace PELVOVAN.Internal.Core.Helpers
{
    using System;

    /// <summary>
    /// Recognition error measures on text: edit distance and character error rate.
    /// </summary>
    internal static class RcgErrorCalculation
    {
        /// <summary>
        /// The number of characters to insert, delete or replace to turn reference into hypothesis.
        /// </summary>
        public static int Levenshtein(string reference, string hypothesis)
        {
            reference = reference ?? string.Empty;
            hypothesis = hypothesis ?? string.Empty;
            int[] previous = new int[hypothesis.Length + 1];
            int[] current = new int[hypothesis.Length + 1];
            for (int j = 0; j <= hypothesis.Length; j++)
            {
                previous[j] = j;
            }

            for (int i = 1; i <= reference.Length; i++)
            {
                current[0] = i;
                for (int j = 1; j <= hypothesis.Length; j++)
                {
                    int replace = previous[j - 1] + (reference[i - 1] == hypothesis[j - 1] ? 0 : 1);
                    current[j] = Math.Min(replace, Math.Min(previous[j] + 1, current[j - 1] + 1));
                }

                int[] swap = previous;
                previous = current;
                current = swap;
            }

            return previous[hypothesis.Length];
        }

        /// <summary>
        /// Edits per reference character; 0 for an empty reference.
        /// </summary>
        public static double CharacterErrorRate(int editDistance, int referenceLength)
        {
            return referenceLength == 0 ? 0 : (double)editDistance / referenceLength;
        }

        /// <summary>
        /// Edits per character of the reference text.
        /// </summary>
        public static double CharacterErrorRate(int editDistance, string reference)
        {
            return CharacterErrorRate(editDistance, (reference ?? string.Empty).Length);
        }
    }
}
