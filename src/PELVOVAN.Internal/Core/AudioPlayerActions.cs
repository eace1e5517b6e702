namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// What the audio player does with a play-list item.
    /// </summary>
    public enum AudioPlayerActions
    {
    }
}
