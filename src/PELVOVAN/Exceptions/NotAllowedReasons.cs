namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// Describes reasons why an not allowed exception can occur.
    /// </summary>
    public enum NotAllowedReasons
    {
        /// <summary>
        /// Called method can not be executed because the current client/cursor state is not valid. 
        /// </summary>
        WrongState,
        /// <summary>
        /// Called method can not be executed because its received object could not be used in the current correction mode. 
        /// </summary>
        WrongMode,
        /// <summary>
        /// Called method can not be executed because it was called in wrong order or parameters.
        /// </summary>
        WrongUsage
    }
}
