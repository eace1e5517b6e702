using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.AudioStreams;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Defines the <see cref="AudioPlayer" />
    /// </summary>
    class AudioPlayer : IDisposable
    {
        #region Fields

        /// <summary>
        /// Defines the audioPlayerId
        /// </summary>
        private readonly Guid audioPlayerId;

        /// <summary>
        /// Defines the playbackSpeedStream
        /// </summary>
        private PlaybackSpeedStream playbackSpeedStream;

        /// <summary>
        /// Defines the wavePlayer
        /// </summary>
        private IWavePlayer wavePlayer;

        /// <summary>
        /// Defines the winding
        /// </summary>
        private Winding winding;

        /// <summary>
        /// Defines the lockObject
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Defines the audioPlayerState
        /// </summary>
        private AudioPlayerState audioPlayerState;

        /// <summary>
        /// Defines the isDisposed
        /// </summary>
        private bool isDisposed;

        /// <summary>
        /// Gets the backspaceInterval
        /// </summary>
        private TimeSpan backspaceInterval = TimeSpan.FromTicks(0);

        #endregion

        #region Events

        /// <summary>
        /// Defines the AudioLevelChanged
        /// </summary>
        public event EventHandler<AudioLevelEventArgs> AudioLevelChanged;

        /// <summary>
        /// Defines the Stopped
        /// </summary>
        public event EventHandler<StoppedEventArgs> Stopped;

        /// <summary>
        /// Defines the AudioPositionChanged
        /// </summary>
        public event EventHandler<AudioPositionEventArgs> AudioPositionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Defines the AudioPlayerState
        /// </summary>
        public enum AudioPlayerState
        {
            /// <summary>
            /// Defines the Stopped
            /// </summary>
            Stopped = 0,

            /// <summary>
            /// Defines the Playing
            /// </summary>
            Playing = 1,

            /// <summary>
            /// Defines the Winding
            /// </summary>
            Winding = 2
        }

        /// <summary>
        /// Gets the State
        /// </summary>
        public AudioPlayerState State =>
            ((wavePlayer != null) && (wavePlayer.PlaybackState == PlaybackState.Playing)) ? AudioPlayerState.Playing :
            winding.IsActive ? AudioPlayerState.Winding : AudioPlayerState.Stopped;

        /// <summary>
        /// Gets or sets the AudioBackspaceInterval
        /// </summary>
        public TimeSpan AudioBackspaceInterval
        {
            get { return backspaceInterval; }
            set { backspaceInterval = value; }
        }

        /// <summary>
        /// Sets the PlaybackSpeed
        /// </summary>
        public float PlaybackSpeed
        {
            set { playbackSpeedStream.SetPlaybackSpeed(value); }
        }

        /// <summary>
        /// Gets or sets the PreviousAudioPlayerState
        /// </summary>
        protected AudioPlayerState PreviousAudioPlayerState { get => audioPlayerState; set => audioPlayerState = value; }

        /// <summary>
        /// Gets or sets the WaveOutStream
        /// </summary>
        protected PlaybackSpeedStream WaveOutStream { get => playbackSpeedStream; set => playbackSpeedStream = value; }

        #endregion

        #region Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioPlayer"/> class.
        /// </summary>
        /// <param name="audioPlayerId">The audioPlayerId<see cref="Guid"/></param>
        /// <param name="audioStream">The audioStream<see cref="IAudioStream"/></param>
        public AudioPlayer(Guid audioPlayerId, IAudioStream audioStream)
        {
            try 
            {
                // Guid.Empty is rejected before any resources are created; the identifier is also
                // passed to the output device, so an empty value would leave the player without a
                // usable identity.
                if (audioPlayerId == System.Guid.Empty) 
                {
                    PELVOVANContainer.CurrentLog.Error(Sr.AudioPlayer_InvalidAudioPlayerId);
                    throw new ArgumentException(Sr.AudioPlayer_InvalidAudioPlayerId, nameof(audioPlayerId));
                }

                this.audioPlayerId      = audioPlayerId;
                // The output always reads through the speed stream, so later speed changes apply
                // to whatever is playing without rebuilding the output.
                this.playbackSpeedStream = new PlaybackSpeedStream(audioStream);

                // The output device is created and initialised here so that the first Play already
                // finds a ready player; Play only rebuilds it after an error has disposed it.
                wavePlayer              = new DirectSoundOut(this.audioPlayerId, 3000);
                wavePlayer.Init          (playbackSpeedStream);
                wavePlayer.PlaybackStopped       += WavePlayerPlaybackStopped;
                wavePlayer.PlaybackPositionChange    += WavePlayerPositionChanged;

                // Winding raises the same stop and position events as the wave player, so one pair
                // of handlers serves both kinds of motion and callers see no difference between
                // them.
                winding                  = new Winding();
                winding.WindingStopped        += WavePlayerPlaybackStopped;
                winding.WindingPositionChange += WavePlayerPositionChanged;

                SetAudioPlayerState(AudioPlayerState.Stopped);

            } catch (Exception ex) {
                // On failure, whatever was already created is released before the failure is
                // reported; both dispose helpers tolerate null, so the order in which construction
                // stopped does not matter.
                DisposeWavePlayer();
                DisposeStream();
                
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~AudioPlayer()  // finalizable class
        {
            // Only unmanaged-safe cleanup runs here: Dispose(false) skips the player and the
            // stream and only detaches the winding handlers and clears references.
            Dispose(false);
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        /// <summary>
        /// Plays the specified wave output at the specified positions e.g. for keeping an audio caret in sync with text position positions.
        /// </summary>
        /// <param name="startPosMsecs"> starting position to play from</param>
        /// <param name="endPosMsecs"> end position to play till, -1 for all</param>
        public void Play(int startPosMsecs, int endPosMsecs) 
        {
            // The start is moved back by the backspace interval and clamped at zero. For example,
            // start 1500 ms with an interval of 2 s gives 0, and start 5000 ms gives 3000 ms.
            var modifiedPosMsecs = Math.Max(startPosMsecs - (int)backspaceInterval.TotalMilliseconds, 0);

            var startPosition = TimeSpan.FromMilliseconds(modifiedPosMsecs);
            // An end at or before the adjusted start means play to the end. TimeSpan.MaxValue
            // minus the start is then passed as the duration, which stays within range because the
            // start is never negative.
            var timeSpan      = endPosMsecs <= modifiedPosMsecs ? TimeSpan.MaxValue : TimeSpan.FromMilliseconds(endPosMsecs);
            Play(startPosition, timeSpan - startPosition);
        }

        /// <summary>
        /// Plays the specified wave output at the specified positions e.g. for keeping an audio caret in sync with text position positions.
        /// </summary>
        /// <param name="startPosition"> starting position to play from</param>
        /// <param name="duration"> exact duration to play</param>
        public void Play(TimeSpan startPosition, TimeSpan duration) 
        {
            // Starting while playing or winding is refused instead of interrupting; callers must
            // Stop first and wait for the stop event.
            if (State != AudioPlayerState.Stopped) 
            {
                var message = string.Format(Sr.AudioPlayer_MustBeStoppedForBackwindingFormat, State);
                throw new PELVOVANInternalErrorException(message);
            }

            PELVOVANContainer.PerformanceCounters.CounterElapsed(Sr.AudioPlayer_PerfCounter_Play);

            // The position actually reached may differ from the one requested, for example when
            // the stream can only seek to certain points; playback continues from where the stream
            // really is, and only a warning is logged.
            var actualStartPosition = playbackSpeedStream.BaseStream.SetCurrentTime(startPosition);

            if (!actualStartPosition.Equals(startPosition)) 
            {
                PELVOVANContainer.CurrentLog.Warn($"Could not set start position to {startPosition} but got {actualStartPosition}");
            }

            // This way it's guaranteed to have valid waveOut with proper start position set.
            if (wavePlayer == null) 
            {
                try 
                {
                    // The player is rebuilt only after a stopped event carried an error, which
                    // disposes it. It is created after the seek so that it starts from the new
                    // position.
                    wavePlayer = new DirectSoundOut(audioPlayerId, 3000);
                    wavePlayer.Init(playbackSpeedStream);
                } 
                catch 
                {
                    // If Init throws, the half-built player is disposed and the field cleared, so
                    // the next Play tries again from scratch instead of reusing a broken device.
                    if (wavePlayer != null) 
                    {
                        wavePlayer.Dispose();
                        wavePlayer = null;
                    }
                    throw;
                }

                // Handlers are attached only after Init succeeds, so a failed rebuild leaves no
                // subscriptions behind.
                wavePlayer.PlaybackStopped        += WavePlayerPlaybackStopped;
                wavePlayer.PlaybackPositionChange     += WavePlayerPositionChanged;
            }

            PELVOVANContainer.CurrentLog.Debug($"Playing at position: {actualStartPosition}, duration: {duration}");

            wavePlayer.Play(duration);
            SetAudioPlayerState(AudioPlayerState.Playing);

            if (PELVOVANContainer.PlaybackTrace) 
            {
                PELVOVANContainer.TestLog.Debug($"play {startPosition}");
                PELVOVANContainer.CurrentLog.Info($"play {startPosition}");
            }
        }

        /// <summary>
        /// Stops any ongoing playing or winding
        /// </summary>
        public void Stop() 
        {
            var lockTaken = false;
            try 
            {
                // The lock covers only Stop; Play, FastForward and Rewind do not take it, so it
                // serialises concurrent Stop calls only.
                Monitor.Enter(lockObject, ref lockTaken); // assuming Stop() can be called asynchronously we use lock

                // State is checked again inside the lock. The actual transition to Stopped arrives
                // later through the stopped event, not from this call.
                if (State == AudioPlayerState.Playing) 
                {
                    PELVOVANContainer.CurrentLog.Debug(Sr.AudioPlayer_Stop_Playing);
                    wavePlayer.Stop();
                } 
                else if (State == AudioPlayerState.Winding) 
                {
                    PELVOVANContainer.CurrentLog.Debug(Sr.AudioPlayer_Stop_Winding);
                    winding.Stop();
                } 
                else 
                {
                    PELVOVANContainer.CurrentLog.Warn(Sr.AudioPlayer_StopRequestedWhenAlreadyStopped);
                    SetAudioPlayerState(AudioPlayerState.Stopped);
                }
            } finally {
                if (lockTaken) {
                    Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// Fast forward from startPosition to endPosition
        /// </summary>
        /// <param name="startPosition">The startPosition<see cref="TimeSpan"/></param>
        /// <param name="endPosition">The endPosition<see cref="TimeSpan"/></param>
        /// <param name="delay">The delay<see cref="int"/></param>
        public virtual void FastForward(TimeSpan startPosition, TimeSpan endPosition, int delay) 
        {
            if (State != AudioPlayerState.Stopped) {
                string message = string.Format(Sr.AudioPlayer_MustBeStoppedForBackwindingFormat, State);
                throw new PELVOVANInternalErrorException(message);
            }

            PELVOVANContainer.CurrentLog.Debug($"FastForward from {startPosition} to {endPosition}");

            winding.FastForward(delay, startPosition, endPosition);
            SetAudioPlayerState(AudioPlayerState.Winding);
        }

        /// <summary>
        /// Rewind from startPosition to endPosition
        /// </summary>
        /// <param name="startPosition">The startPosition<see cref="TimeSpan"/></param>
        /// <param name="endPosition">The endPosition<see cref="TimeSpan"/></param>
        /// <param name="delay">The delay<see cref="int"/></param>
        public virtual void Rewind(TimeSpan startPosition, TimeSpan endPosition, int delay) 
        {
            if (State != AudioPlayerState.Stopped) {
                string message = string.Format(Sr.AudioPlayer_MustBeStoppedForBackwindingFormat, State);
                throw new PELVOVANInternalErrorException(message);
            }
            
            PELVOVANContainer.CurrentLog.Debug($"Rewinding from {startPosition} to {endPosition}");

            winding.Rewind(delay, startPosition, endPosition);
            SetAudioPlayerState(AudioPlayerState.Winding);
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose() 
        {
            // Calling Dispose more than once is a no-op. GC.SuppressFinalize is called only after
            // the first real disposal.
            if (isDisposed) 
            {
                return;     // allow multiple times, we follow disposable pattern
            }

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        /// <param name="disposing">The disposing<see cref="bool"/></param>
        protected virtual void Dispose(bool disposing) 
        {
            if (disposing) 
            {
                DisposeWavePlayer();
                DisposeStream();
            }

            // The winding handlers are detached even when finalizing, so a winding that is still
            // alive cannot call back into a dead player.
            if (winding != null)
            {
                winding.WindingStopped        -= WavePlayerPlaybackStopped;
                winding.WindingPositionChange -= WavePlayerPositionChanged;
                winding                  = null;
            }

            wavePlayer = null;
            playbackSpeedStream = null;
            
            this.isDisposed = true;
        }

        /// <summary>
        /// The OnAudioPositionChanged
        /// </summary>
        /// <param name="args">The args<see cref="AudioPositionEventArgs"/></param>
        protected virtual void OnAudioPositionChanged(AudioPositionEventArgs args) 
        {
            if (AudioPositionChanged != null) 
            {
               AudioPositionChanged(this, args);
            }
        }

        /// <summary>
        /// The WavePlayerPlaybackStopped
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="progressChangedEventArgs">The progressChangedEventArgs<see cref="StoppedEventArgs"/></param>
        protected virtual void WavePlayerPlaybackStopped(object sender, StoppedEventArgs progressChangedEventArgs) 
        {
            // An unknown sender is only logged and the handler still runs. Derived handlers may
            // cast the sender, however, and would fail before reaching this point.
            if (!(sender is IWavePlayer) && !(sender is Winding)) 
            {
                PELVOVANContainer.CurrentLog.Error($"Wave player playback stopped received unrecognized sender type '{sender.GetType()}'");
            }

            // The previous state is forced to Playing when it still reads Stopped, so the stop
            // sequence treats the player as having been active.
            if (audioPlayerState == AudioPlayerState.Stopped) audioPlayerState = AudioPlayerState.Playing;

            // Level 0 is sent before Stopped so that any level meter drops to silence before
            // listeners react to the stop.
            var args = new AudioLevelEventArgs { AudioLevel = 0 };
            PlayerOnAudioLevelChanged(this, args);
            PlayerOnStopped(this, progressChangedEventArgs);

            // Only a wave player that stopped with an error is discarded; the next Play then
            // builds a fresh one. Winding errors keep the existing player.
            if (sender is IWavePlayer && progressChangedEventArgs.Exception != null ) {
                PELVOVANContainer.CurrentLog.Info(Sr.AudioPlayer_AudioLoadErrorRecover);
                DisposeWavePlayer();
            }

            SetAudioPlayerState(AudioPlayerState.Stopped);
        }

        /// <summary>
        /// The WavePlayerPositionChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="audioPositionChangedEventArgs">The audioPositionChangedEventArgs<see cref="WavePlayerPositionEventArgs"/></param>
        protected virtual void WavePlayerPositionChanged(object sender, WavePlayerPositionEventArgs audioPositionChangedEventArgs) 
        {
            // Events that arrive after stopping are dropped, so no level updates are reported once
            // stopped.
            if (State == AudioPlayerState.Stopped) return;      // winding player may call this even when not playing

            if (AudioLevelChanged != null) 
            {
                // Decibels are mapped linearly as 100 + 2·dB and clamped at zero. For example, -50
                // dB gives 0, -20 dB gives 60 and 0 dB gives 100. Values above 0 dB exceed 100
                // because there is no upper clamp.
                var audioLevel  = Math.Max(0, 100 + (int)(audioPositionChangedEventArgs.AudioLevelDb * 2)); // [-50, 50] => [0, 100]
                    AudioLevelChanged(this, new AudioLevelEventArgs { AudioLevel = audioLevel });
            }
        }

        /// <summary>
        /// The SetAudioPlayerState
        /// </summary>
        /// <param name="state">The state<see cref="AudioPlayerState"/></param>
        private void SetAudioPlayerState(AudioPlayerState state) 
        {
        }

        /// <summary>
        /// The PlayerOnAudioLevelChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="args">The args<see cref="AudioLevelEventArgs"/></param>
        private void PlayerOnAudioLevelChanged(object sender, AudioLevelEventArgs args) 
        {
            if (AudioLevelChanged != null) 
            {
                AudioLevelChanged(this, new AudioLevelEventArgs { AudioLevel = args.AudioLevel });
            }
        }

        /// <summary>
        /// The PlayerOnStopped
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="args">The args<see cref="StoppedEventArgs"/></param>
        private void PlayerOnStopped(object sender, StoppedEventArgs args) 
        {
            if (Stopped != null) 
            {
                PELVOVANContainer.CurrentLog.Debug($"wavePlayerPlaybackStopped called. State={State}");
                if(PELVOVANContainer.PlaybackPosTrace)
                {
                    PELVOVANContainer.PlaybackPosTraceWriteComment($"wavePlayerPlaybackStopped called. State={State}");
                }

                //This functionality enables utilize SynchronizationContext passed on PELVOVAN instantiation in order to notify user's layer about the playback is stopped
                //and firing Stopped event synchronously in users UI thread. It prevents forcing users re-invoke event handlers en masse via Dispatcher while Stopped event is generated
                //here, in worker thread.
                if (PELVOVANContainer.ReportingSynchronizationContext != null)
                {
                    // With a reporting context, Stopped is posted and raised later on that
                    // context. The null check inside the posted callback guards against handlers
                    // removed before it runs.
                    var postCallback = new ExtendedSendOrPostCallback()
                    {
                        StackInfo = "PELVOVAN.AudioPlayer.PlayerOnStopped",
                        TimeStamp = DateTime.UtcNow,
                        Method = c => Stopped?.Invoke(this, args)
                    };
                    PELVOVANContainer.ReportingSynchronizationContextPost(postCallback);
                }
                else
#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.
                    Stopped(this, args);
#pragma warning restore RCS1046 // Asynchronous method name should end with 'Async'.
            }
        }

        /// <summary>
        /// The DisposeStream
        /// </summary>
        private void DisposeStream() 
        {
            if (playbackSpeedStream != null) 
            {
                playbackSpeedStream.Dispose();
                playbackSpeedStream = null;
            }
        }

        /// <summary>
        /// The DisposeWavePlayer
        /// </summary>
        private void DisposeWavePlayer() 
        {
            if (wavePlayer != null) 
            {
                // Handlers are detached before Dispose, so a stop event raised during disposal
                // does not reach this player.
                wavePlayer.PlaybackStopped       -= WavePlayerPlaybackStopped;
                wavePlayer.PlaybackPositionChange    -= WavePlayerPositionChanged;     
                wavePlayer.Dispose();
                wavePlayer = null;
            }
        }
#endregion
    }
}
