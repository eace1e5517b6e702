/*
 * Sequential-layout wrapper that carries one service description string to native code.
 */
namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms685150.aspx

    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential)]
    internal struct SERVICE_DESCRIPTION
    {
        /// <summary>
        /// Marshalled as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string LphnDescription;
    }
}
