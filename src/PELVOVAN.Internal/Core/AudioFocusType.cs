namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Why a text control gets (or declines) the audio focus.
    /// </summary>
    public enum AudioFocusType
    {
        Normal,
        System,
        Tts,
        DeclineFocus
    }
}
