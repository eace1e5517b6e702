namespace PELVOVAN
{
    /// <summary>
    /// Defines the PELVOVAN remote connection states
    /// </summary>
    public enum RemoteConnectionStates
    {
        /// <summary>
        /// The connection state is invalid
        /// </summary>
        Invalid,
        /// <summary>
        /// The connection state is connected
        /// </summary>
        Connected,
        /// <summary>
        /// The connection state is disconnected
        /// </summary>
        Disconnected,
        /// <summary>
        /// The connection state is reconnecting
        /// </summary>
        Reconnecting
    }
}
