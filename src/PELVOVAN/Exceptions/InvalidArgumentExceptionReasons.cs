namespace PELVOVAN.Exceptions
{
    /// <summary>
    /// Describes reasons why an argument exception can occur.
    /// </summary>
    public enum InvalidArgumentExceptionReasons
    {
        /// <summary>
        /// The given argument is not within a valid range.
        /// </summary>
        OutOfRange,
        /// <summary>
        /// The object which the argument points to was not found.
        /// </summary>
        UnknownObject,
        /// <summary>
        /// The given type of the argument is not supported by the called method.
        /// </summary>
        UnsupportedType,
        /// <summary>
        /// The given argument can not be null or empty.
        /// </summary>
        NullOrEmpty
    }
}
