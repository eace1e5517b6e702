namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Why the text of a control changed.
    /// </summary>
    public enum TextChangeReason
    {
    }
}
