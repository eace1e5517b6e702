namespace PELVOVAN.Internal.Core
{
    using System;
    using NAudio.Wave;

    /// <summary>
    /// A wave output that plays for a given duration and reports its position while playing.
    /// </summary>
    internal interface IWavePlayer : IDisposable
    {
        event EventHandler<StoppedEventArgs> PlaybackStopped;

        event EventHandler<WavePlayerPositionEventArgs> PlaybackPositionChange;

        PlaybackState PlaybackState { get; }

        /// <summary>
        /// The position reached in the provider (where playback started plus what was played since).
        /// </summary>
        TimeSpan PlaybackPosition { get; }

        void Init(IWaveProvider waveProvider);

        /// <summary>
        /// Plays from where the provider stands, for at most duration (TimeSpan.MaxValue: to its end).
        /// </summary>
        void Play(TimeSpan duration);

        void Stop();
    }
}
