namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// Fixed names of the frontend-remote service.
    /// </summary>
    internal static class PELVOVANConstantValues
    {
        /// <summary>
        /// Start of the contract identifier a service host gives its PelvovanServiceBehavior; a new
        /// Guid follows it after the colon ("&lt;srsId&gt;:&lt;guid&gt;", as the behaviour reads it).
        /// </summary>
        public const string PelvovanFrontendRemoteServicePrefix = "PelvovanFrontendRemoteService:";

        /// <summary>
        /// Replies whose action contains this name do not carry the server identity header.
        /// </summary>
        public const string SetServerType = "SetServerType";
    }
}
