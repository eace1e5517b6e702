namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// How text is highlighted during playback.
    /// </summary>
    public enum HighlightStyle
    {
        Synchronous
    }
}
