namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Texts of the recording streams.
    /// </summary>
    internal static class ResourcesDB
    {
        internal const string OperationNotSupported_Message_Format = "The audio format is not supported.";
        internal const string RecordingStream_CurrentTime_OutOfRange = "The position {0} is beyond the recorded audio ({1} bytes).";
    }
}
