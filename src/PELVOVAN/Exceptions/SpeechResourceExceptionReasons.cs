namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// Describes reasons why an SpeechResource exception can occur.
    /// </summary>
    public enum SpeechResourceExceptionReasons
    {
        /// <summary>
        /// Called method failed because an requested resource was not installed.
        /// </summary>
        NotInstalled,
        /// <summary>
        /// Called method failed because an requested resource was not assigned.
        /// </summary>
        NotAssigned,
        /// <summary>
        /// Called method failed because an requested resource was not available.
        /// </summary>
        NotAvailable
    }
}
