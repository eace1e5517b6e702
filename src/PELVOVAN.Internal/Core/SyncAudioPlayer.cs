/*
 * Plays an audio stream through a DirectSound output device and blocks the calling thread until
 * playback stops. The constructor wraps the input in a PlaybackSpeedStream and opens the device.
 * PlaySync rewinds that stream, starts playback and waits on an AutoResetEvent that the
 * PlaybackStopped handler sets. Dispose releases the device first and then the stream. The
 * finalizer only disposes the wait handle, drops the references and reports that Dispose was not
 * called.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.AudioStreams;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    internal class SyncAudioPlayer : IDisposable
    {
        /// <summary>
        ///     Constructor for initializing the sync player with a given audio playback device.
        /// </summary>
        /// <param name="deviceId">The identifier of the playback device to use.</param>
        /// <param name="inputStream">The audio input stream providing the audio data.</param>
        public SyncAudioPlayer(Guid deviceId, IAudioStream inputStream)
        {
            try
            {
                // This exception is thrown inside the try, so it reaches the catch and is reported
                // like any other construction failure.
                if (deviceId == Guid.Empty)
                {
                    PELVOVANContainer.CurrentLog.Error(PELVOVANStringConstant.PlaybackDeviceInvalid);
                    throw new ArgumentException(PELVOVANStringConstant.PlaybackDeviceInvalid, "deviceId");
                }

                _deviceId = deviceId;

                _player = new PlaybackSpeedStream(inputStream);

                // Opened with a latency of 3000 ms. Raising events synchronously keeps
                // PlaybackStopped independent of the calling thread's synchronization context, and
                // that thread is blocked in WaitOne during PlaySync.
                _wavePlayer = new DirectSoundOut(_deviceId, 3000);
                ((DirectSoundOut)_wavePlayer).AlwaysRaiseEventsSynchronously = true;
                _wavePlayer.Init(_player);
                _wavePlayer.PlaybackStopped += WavePlayerPlaybackStopped;
            }
            catch (Exception e)
            {
                // Partially built state is released device first, then stream, before the failure
                // is reported.
                UnsafeRelease();
                UnsafeCloseSpeechPlayer();
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, e);
            }
        }


        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~SyncAudioPlayer()
        {
            Dispose(false);

            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }


        /// <summary>
        ///     Start playback of the buffered stream data and block until the end was reached.
        /// </summary>
        public void PlaySync()
        {
            // To allow reuse of the instance, the player is recreated here when missing
            if (_wavePlayer == null)
            {
                try
                {
                    _wavePlayer = new DirectSoundOut(_deviceId, 3000);
                    _wavePlayer.Init(_player);
                }
                catch
                {
                    // A half-built device is disposed and the field cleared, so the next PlaySync
                    // call tries again from scratch.
                    if (_wavePlayer != null)
                    {
                        _wavePlayer.Dispose();
                        _wavePlayer = null;
                    }

                    throw;
                }

                _wavePlayer.PlaybackStopped += WavePlayerPlaybackStopped;
            }

            // Rewinding makes every call play from the start. Resetting clears any leftover signal
            // so that WaitOne waits for this playback's stop. WaitOne has no timeout, so the call
            // returns only once PlaybackStopped fires.
            _player.Seek(0, SeekOrigin.Begin);
            _playerAutoResetEvent.Reset();
            _wavePlayer.Play(_player.TotalTime);
            _playerAutoResetEvent.WaitOne();
        }


        /// <summary>
        /// Disposing a second time does nothing. After the first call the finalizer is suppressed,
        /// so it never reports this instance.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Only the disposing path releases the device and stream. Both paths dispose the wait
        /// handle, clear the references and mark the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsafeRelease();
                UnsafeCloseSpeechPlayer();
            }

            if (_playerAutoResetEvent != null)
            {
                _playerAutoResetEvent.Dispose();
                _playerAutoResetEvent = null;
            }

            _wavePlayer = null;
            _player = null;
            _isDisposed = true;
        }


        /// <summary>
        /// Runs on whatever thread raises the event and only releases the thread waiting in
        /// PlaySync.
        /// </summary>
        protected virtual void WavePlayerPlaybackStopped(object sender, StoppedEventArgs e)
        {
            _playerAutoResetEvent.Set();
        }

        private void UnsafeCloseSpeechPlayer()
        {
            if (_player != null)
            {
                _player.Dispose();
                _player = null;
            }
        }

        private void UnsafeRelease()
        {
            if (_wavePlayer != null)
            {
                _wavePlayer.PlaybackStopped -= WavePlayerPlaybackStopped;
                _wavePlayer.Dispose();
                _wavePlayer = null;
            }
        }

        private AutoResetEvent _playerAutoResetEvent = new AutoResetEvent(false);
        private PlaybackSpeedStream _player;
        private IWavePlayer _wavePlayer;
        private bool _isDisposed;
        private readonly Guid _deviceId;
    }
}
