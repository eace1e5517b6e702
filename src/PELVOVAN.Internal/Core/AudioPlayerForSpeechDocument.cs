/*
 * Ties playback of a speech document's audio to its audio caret. Stop notifications from the wave
 * player or the winding object are turned into a new caret position before the base class raises
 * its Stopped event. Position notifications are turned into AudioPositionChanged events before the
 * base class reports the audio level. Both paths pass positions through
 * CalculateTimeSpanWithPlaybackSpeed, which reads and then overwrites PreviousAudioPlayerState, so
 * each call depends on the state left by the one before.
 */
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Defines the <see cref="AudioPlayerForSpeechDocument" />
    /// </summary>
    class AudioPlayerForSpeechDocument : AudioPlayer
    {
        /// <summary>
        /// Defines the speechDocument
        /// </summary>
        private readonly SpeechDocumentCore speechDocument;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioPlayerForSpeechDocument"/> class.
        /// </summary>
        /// <param name="audioPlayerId">The audioPlayerId<see cref="Guid"/></param>
        /// <param name="speechDocument">The speechDocument<see cref="SpeechDocumentCore"/></param>
        public AudioPlayerForSpeechDocument(Guid audioPlayerId, SpeechDocumentCore speechDocument)
            : base(audioPlayerId, speechDocument.Audio.PlaybackStream)
        {
            // The base constructor has already run by this point and read
            // speechDocument.Audio.PlaybackStream, so a null document fails inside the base call,
            // not here.
            this.speechDocument = speechDocument;
        }

        /// <summary>
        /// Fast forward from startPosition to endPosition
        /// </summary>
        /// <param name="startPosition">The startPosition<see cref="TimeSpan"/></param>
        /// <param name="endPosition">The endPosition<see cref="TimeSpan"/></param>
        /// <param name="delay">The delay<see cref="int"/></param>
        public override void FastForward(TimeSpan startPosition, TimeSpan endPosition, int delay) {
            // Repeats the base check so that a rejected request throws before any trace lines are
            // written.
            if (State != AudioPlayerState.Stopped) {
                string message = string.Format(Sr.AudioPlayer_MustBeStoppedForBackwindingFormat, State);
                throw new PELVOVANInternalErrorException(message);
            }

            if (PELVOVANContainer.PlaybackTrace) 
            {
                PELVOVANContainer.TestLog.Debug($"fast forward requested at {DateTime.UtcNow}");
                PELVOVANContainer.TestLog.Debug("prior text pos");
                // Logs the caret before winding starts, so the trace can be compared with the stop
                // position logged later.
                PELVOVANContainer.TestLog.Debug($"{speechDocument.AudioCaretPosition}");
            }

            // The base starts winding and moves the player into the Winding state.
            base.FastForward(startPosition, endPosition, delay);
        }

        /// <summary>
        /// Rewind from startPosition to endPosition
        /// </summary>
        /// <param name="startPosition">The startPosition<see cref="TimeSpan"/></param>
        /// <param name="endPosition">The endPosition<see cref="TimeSpan"/></param>
        /// <param name="delay">The delay<see cref="int"/></param>
        public override void Rewind(TimeSpan startPosition, TimeSpan endPosition, int delay) 
        {
            // Same early rejection as in FastForward, for the same reason.
            if (State != AudioPlayerState.Stopped) {
                string message = string.Format(Sr.AudioPlayer_MustBeStoppedForBackwindingFormat, State);
                throw new PELVOVANInternalErrorException(message);
            }

            if (PELVOVANContainer.PlaybackTrace) 
            {
                PELVOVANContainer.TestLog.Debug($"rewind requested at {DateTime.UtcNow}");
                PELVOVANContainer.TestLog.Debug("prior text pos");
                PELVOVANContainer.TestLog.Debug($"{speechDocument.AudioCaretPosition}");
            }

            base.Rewind(startPosition, endPosition, delay);
        }

        /// <summary>
        /// The WavePlayerPlaybackStopped
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="progressChangedEventArgs">The progressChangedEventArgs<see cref="StoppedEventArgs"/></param>
        protected override void WavePlayerPlaybackStopped(object sender, StoppedEventArgs progressChangedEventArgs) 
        {
            // The cast assumes any sender that is not an IWavePlayer is a Winding; any other
            // sender type throws here, before the base logging runs.
            TimeSpan nAudioTimeSpan = sender is IWavePlayer ? ((IWavePlayer)sender).PlaybackPosition : ((Winding)sender).Position;
            // Must run before the base handler, because it decides whether to scale from State and
            // PreviousAudioPlayerState as they were when playback ended.
            TimeSpan newCaretPosition = CalculateTimeSpanWithPlaybackSpeed(nAudioTimeSpan);
            try 
            {
                // If setting the caret throws, the error is logged with the values used and
                // rethrown, so the base handler never runs and Stopped is not raised.
                speechDocument.AudioCaretPosition = newCaretPosition;
            } 
            catch (Exception e) 
            {
                PELVOVANContainer.CurrentLog.Error($"sender={sender.GetType()}; nAudioTimeSpan={nAudioTimeSpan}; newCaretPosition={newCaretPosition}; WaveOutStream.InputOutputRatio={WaveOutStream.InputOutputRatio}", e);
                throw;
            }

            var senderStr = sender is IWavePlayer ? "nAudioFile" : "winding";
            if (PELVOVANContainer.PlaybackTrace) 
            {
                PELVOVANContainer.TestLog.Debug($"{senderStr} stopped at position {speechDocument.AudioCaretPosition}");
            }

            PELVOVANContainer.CurrentLog.Debug($"{senderStr} stopped at position {nAudioTimeSpan}, text position: {speechDocument.AudioCaretPosition}");
            // The base raises a zero audio level, then Stopped, and releases the wave player if it
            // reported an exception.
            base.WavePlayerPlaybackStopped(sender, progressChangedEventArgs);
        }

        /// <summary>
        /// The WavePlayerPositionChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="audioPositionChangedEventArgs">The audioPositionChangedEventArgs<see cref="WavePlayerPositionEventArgs"/></param>
        protected override void WavePlayerPositionChanged(object sender, WavePlayerPositionEventArgs audioPositionChangedEventArgs) 
        {
            // Returning here also leaves PreviousAudioPlayerState unchanged for calls that arrive
            // after stopping.
            if (State == AudioPlayerState.Stopped) return;      // winding player may call this even when not playing

            var audioTimeSpan = CalculateTimeSpanWithPlaybackSpeed(audioPositionChangedEventArgs.Position);

            if (PELVOVANContainer.PlaybackTrace) 
            {
                var playerStr = State == AudioPlayerState.Playing ? "nAudioFile" : "winding";
                PELVOVANContainer.TestLog.Debug($"wave player position changed, player={playerStr}, position={audioTimeSpan}");
                PELVOVANContainer.CurrentLog.Info($"wave player position changed, player={playerStr}, position={audioTimeSpan}");
            }

            // Subscribers receive the scaled position; CorrespondingTextPosition is left unset.
            OnAudioPositionChanged(new AudioPositionEventArgs
                                    {
                                        AudioPosition = audioTimeSpan,
                                    });
            // The base maps AudioLevelDb to a 0 to 100 level and raises AudioLevelChanged.
            base.WavePlayerPositionChanged(sender, audioPositionChangedEventArgs);
        }

        /// <summary>
        /// The CalculateTimeSpanWithPlaybackSpeed
        /// </summary>
        /// <param name="participatingTimeSpan">The participatingTimeSpan<see cref="TimeSpan"/></param>
        /// <returns>The <see cref="TimeSpan"/></returns>
        private TimeSpan CalculateTimeSpanWithPlaybackSpeed(TimeSpan participatingTimeSpan)
        {
            TimeSpan outPutTimeSpan;

            // determine whether to change speed of time elements
            bool ratioChange = (State == AudioPlayerState.Playing) ||
                                (State == AudioPlayerState.Stopped && PreviousAudioPlayerState == AudioPlayerState.Playing);

            // Positions are scaled while playing, or on the first call after playing has stopped;
            // winding positions pass through unchanged.
            if (ratioChange) {
                // For example, 10 s (100,000,000 ticks) with a ratio of 1.5 gives 150,000,000
                // ticks, or 15 s; the cast back to long drops any fractional tick.
                outPutTimeSpan = TimeSpan.FromTicks((long)((double)participatingTimeSpan.Ticks * (double)WaveOutStream.InputOutputRatio));
            } else {
                outPutTimeSpan = participatingTimeSpan;
            }

            // update previous state
            PreviousAudioPlayerState = State;

            return outPutTimeSpan;
        }    
    }
}
