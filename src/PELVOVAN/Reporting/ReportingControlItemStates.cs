namespace PELVOVAN.Reporting
{
    /// <summary>
    /// State of a PELVOVAN.Reporting.ReportingControlItem
    /// </summary>
    public enum ReportingControlItemStates
    {
        /// <summary>
        /// The talk toggle button is pressed.
        /// </summary>
		ToggleButtonPressed,
        /// <summary>
		/// The talk toggle button is released.
        /// </summary>
		ToggleButtonReleased,
        /// <summary>
		/// The reporting control requests an update of its caption and icon.
        /// </summary>
		RequestingUpdate,
    }
}
