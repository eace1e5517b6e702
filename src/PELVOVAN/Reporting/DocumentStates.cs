namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Describes the possible contents of a specific speech document.
    /// </summary>
    public enum DocumentStates
    {
        /// <summary>
        /// The speech document contains only recognized results.
        /// </summary>
        Finished,
    }
}
