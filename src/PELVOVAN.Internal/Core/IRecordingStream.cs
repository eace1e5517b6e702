namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A stream audio is recorded into.
    /// </summary>
    internal interface IRecordingStream
    {
    }
}
