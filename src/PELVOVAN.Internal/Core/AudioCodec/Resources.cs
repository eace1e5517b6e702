namespace PELVOVAN.Internal.Core.AudioCodec
{
    /// <summary>
    /// Texts of the audio codec streams.
    /// </summary>
    internal static class Resources
    {
        internal const string argumentCannotBeNegative = "The argument cannot be negative.";
        internal const string cannotCompressData = "The audio data could not be compressed.";
        internal const string cannotSeekBeforeTheBeginningOfTheStream = "Cannot seek before the beginning of the stream.";
        internal const string destinationBufferIsNotLargeEnough = "The destination buffer is not large enough.";
        internal const string errorDecompressingData = "The audio data could not be decompressed.";
        internal const string invalidOffsetOutOfRange = "The offset is out of range.";
        internal const string outOfRange = "The position is out of range.";
    }
}
