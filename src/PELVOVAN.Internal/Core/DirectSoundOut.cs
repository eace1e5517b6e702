namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Threading;
    using NAudio.Wave;

    /// <summary>
    /// A DirectSound output (the NAudio package's) that plays for a given duration and reports its
    /// position and level every <see cref="PositionInterval"/> while playing.
    /// </summary>
    internal sealed class DirectSoundOut : IWavePlayer
    {
        private const int PositionInterval = 50;

        private readonly Guid device;
        private readonly int latency;
        private NAudio.Wave.DirectSoundOut player;
        private LevelMeter meter;
        private WaveStream stream;
        private Timer timer;
        private TimeSpan startPosition;
        private TimeSpan duration;

        public DirectSoundOut(Guid device, int latency)
        {
            this.device = device;
            this.latency = latency;
        }

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public event EventHandler<WavePlayerPositionEventArgs> PlaybackPositionChange;

        /// <summary>
        /// When set before Init, events are raised on the playing thread and not posted to the
        /// synchronization context of the thread that built the player.
        /// </summary>
        public bool AlwaysRaiseEventsSynchronously { get; set; }

        public PlaybackState PlaybackState
        {
            get { return this.player == null ? PlaybackState.Stopped : this.player.PlaybackState; }
        }

        public TimeSpan PlaybackPosition
        {
            get
            {
                NAudio.Wave.DirectSoundOut current = this.player;
                return current == null ? this.startPosition : this.startPosition + this.Played(current);
            }
        }

        public void Init(IWaveProvider waveProvider)
        {
            this.stream = waveProvider as WaveStream;
            SynchronizationContext context = SynchronizationContext.Current;
            if (this.AlwaysRaiseEventsSynchronously)
            {
                SynchronizationContext.SetSynchronizationContext(null);
            }

            try
            {
                this.player = new NAudio.Wave.DirectSoundOut(this.device, this.latency);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }

            this.player.PlaybackStopped += this.PlayerPlaybackStopped;
            this.meter = new LevelMeter(waveProvider);
            this.player.Init(this.meter);
        }

        public void Play(TimeSpan duration)
        {
            this.startPosition = this.stream == null ? TimeSpan.Zero : this.stream.CurrentTime;
            this.duration = duration;
            this.player.Play();
            this.timer = new Timer(this.Tick, null, PositionInterval, PositionInterval);
        }

        public void Stop()
        {
            if (this.player != null)
            {
                this.player.Stop();
            }
        }

        public void Dispose()
        {
            this.StopTimer();
            if (this.player != null)
            {
                this.player.PlaybackStopped -= this.PlayerPlaybackStopped;
                this.player.Dispose();
                this.player = null;
            }
        }

        private void Tick(object state)
        {
            NAudio.Wave.DirectSoundOut current = this.player;
            if (current == null || current.PlaybackState != PlaybackState.Playing)
            {
                return;
            }

            TimeSpan played = this.Played(current);
            if (played >= this.duration)
            {
                current.Stop();
                return;
            }

            this.PlaybackPositionChange?.Invoke(this, new WavePlayerPositionEventArgs { Position = this.startPosition + played, AudioLevelDb = this.meter.LevelDb });
        }

        private TimeSpan Played(NAudio.Wave.DirectSoundOut current)
        {
            return TimeSpan.FromSeconds((double)current.GetPosition() / this.meter.WaveFormat.AverageBytesPerSecond);
        }

        private void PlayerPlaybackStopped(object sender, StoppedEventArgs e)
        {
            this.StopTimer();
            this.PlaybackStopped?.Invoke(this, e);
        }

        private void StopTimer()
        {
            Timer current = Interlocked.Exchange(ref this.timer, null);
            if (current != null)
            {
                current.Dispose();
            }
        }

        /// <summary>
        /// Passes the audio on and keeps the peak level of the last block read (float samples).
        /// </summary>
        private sealed class LevelMeter : IWaveProvider
        {
            private readonly IWaveProvider source;

            public LevelMeter(IWaveProvider source)
            {
                this.source = source;
                this.LevelDb = -50;
            }

            public WaveFormat WaveFormat
            {
                get { return this.source.WaveFormat; }
            }

            public float LevelDb { get; private set; }

            public int Read(byte[] buffer, int offset, int count)
            {
                int read = this.source.Read(buffer, offset, count);
                if (this.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat)
                {
                    float peak = 0;
                    for (int i = offset; i + 4 <= offset + read; i += 4)
                    {
                        peak = Math.Max(peak, Math.Abs(BitConverter.ToSingle(buffer, i)));
                    }

                    this.LevelDb = peak > 0 ? Math.Max(-50f, (float)(20 * Math.Log10(peak))) : -50f;
                }

                return read;
            }
        }
    }
}
