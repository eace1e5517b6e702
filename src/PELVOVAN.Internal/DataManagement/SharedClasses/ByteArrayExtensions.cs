using System.Linq;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    internal static class ByteArrayExtensions
    {
        /// <summary>
        /// True if both arrays are null, or hold the same bytes.
        /// </summary>
        internal static bool CompareByValue(this byte[] array, byte[] other)
        {
            if (array == null || other == null)
            {
                return array == other;
            }

            return array.SequenceEqual(other);
        }
    }
}
