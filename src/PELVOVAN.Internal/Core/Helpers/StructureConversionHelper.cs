namespace PELVOVAN.Internal.Core.Helpers
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Converts a structure to its marshalled bytes.
    /// </summary>
    internal static class StructureConversionHelper
    {
        /// <summary>
        /// The bytes of a structure as it is marshalled (its layout decides size and order).
        /// </summary>
        public static byte[] StructureToByteArray<T>(T structure) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] result = new byte[size];
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(structure, buffer, false);
                Marshal.Copy(buffer, result, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }

            return result;
        }
    }
}
