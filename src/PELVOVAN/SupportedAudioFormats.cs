namespace PELVOVAN
{
    /// <summary>
    /// Audio input that is supported by the cursor API
    /// </summary>
    public enum SupportedAudioFormats
    {
        /// <summary>
        /// PCM audio input
        /// </summary>
        PCM,
        /// <summary>
        /// PELVOVAN Speex audio input
        /// </summary>
        PELVOVANSpeex
    }
}
