namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>
    /// The text blocks a session knows.
    /// </summary>
    internal interface ITextBlockRepository
    {
    }
}
