/*
 * Sequential-layout rectangle of four 32-bit integers that marshals field for field to the native
 * RECT.
 */
namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/dd162897(v=vs.85).aspx

    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential)]
    internal struct RECT
    {
        public int Left;
        public int Top;
        /// <summary>
        /// Right and Bottom are edge coordinates, not width and height.
        /// </summary>
        public int Right;
        public int Bottom;
    }
}
