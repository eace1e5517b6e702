namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The error identifier of a PELVOVAN exception.
    /// </summary>
    public enum PELVOVANErrorID
    {
        None = 0
    }
}
