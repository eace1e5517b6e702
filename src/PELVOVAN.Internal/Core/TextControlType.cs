namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The kind of text control (element) an operation met.
    /// </summary>
    public enum TextControlType
    {
    }
}
