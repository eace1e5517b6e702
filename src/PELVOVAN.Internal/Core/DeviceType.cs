namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Whether an audio device records or plays.
    /// </summary>
    public enum DeviceType
    {
        Unknown,
        AudioInput,
        AudioOutput
    }
}
