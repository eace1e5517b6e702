namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Texts of the audio player (log messages and exception texts).
    /// </summary>
    internal static class Sr
    {
        internal const string AudioPlayer_InvalidAudioPlayerId = "The audio player id must not be empty.";
        internal const string AudioPlayer_MustBeStoppedForBackwindingFormat = "The audio player must be stopped first; it is {0}.";
        internal const string AudioPlayer_PerfCounter_Play = "AudioPlayer.Play";
        internal const string AudioPlayer_Stop_Playing = "AudioPlayer.Stop: stopping playback.";
        internal const string AudioPlayer_Stop_Winding = "AudioPlayer.Stop: stopping winding.";
        internal const string AudioPlayer_StopRequestedWhenAlreadyStopped = "AudioPlayer.Stop: requested while already stopped.";
        internal const string AudioPlayer_AudioLoadErrorRecover = "AudioPlayer: playback stopped with an error; the output is rebuilt on the next play.";
    }
}
