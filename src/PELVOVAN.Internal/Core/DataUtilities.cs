namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Comparisons of raw data.
    /// </summary>
    internal static class DataUtilities
    {
        /// <summary>
        /// Two byte arrays are equal when both are null or both hold the same bytes in the same order.
        /// </summary>
        public static bool AreEqual(byte[] first, byte[] second)
        {
            if (first == null || second == null)
            {
                return first == second;
            }

            if (first.Length != second.Length)
            {
                return false;
            }

            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
