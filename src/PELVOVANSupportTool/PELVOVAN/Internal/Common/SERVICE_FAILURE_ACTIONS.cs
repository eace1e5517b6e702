namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms685939.aspx

    [System.Runtime.InteropServices.StructLayout(
        System.Runtime.InteropServices.LayoutKind.Sequential)]
    internal struct SERVICE_FAILURE_ACTIONS
    {
        /// <summary>
        /// Reset period is in seconds with no failures before the failure count returns to zero.
        /// </summary>
        public int DwhnResetPeriod;
        // If RebootMsg is an empty string, that indicates RebootMsg should be ignored, whereas null would result
        // in the attempted "reset" of an action.
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string LphnRebootMsg;
        /// <summary>
        /// Null here and in the reboot message carry different meanings to the native call than an
        /// empty string.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
        public string LphnCommand;
        /// <summary>
        /// ChnActions counts the entries that LpsahnActions points to, so the two must be set
        /// together.
        /// </summary>
        public int ChnActions;

        // The Win32 structure defines this field as a pointer to the SC_ACTION array.
        public System.IntPtr LpsahnActions;
    }
}
