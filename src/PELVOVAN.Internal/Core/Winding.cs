namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Threading;
    using NAudio.Wave;

    /// <summary>
    /// Fast forward and rewind without sound: the position moves one second of audio every
    /// delay milliseconds from the start towards the end position, reported like a playing wave
    /// player's (at silence level), and stops there.
    /// </summary>
    internal sealed class Winding
    {
        private static readonly TimeSpan Step = TimeSpan.FromSeconds(1);

        private readonly object lockObject = new object();
        private Timer timer;
        private TimeSpan position;
        private TimeSpan end;
        private bool forward;

        public event EventHandler<StoppedEventArgs> WindingStopped;

        public event EventHandler<WavePlayerPositionEventArgs> WindingPositionChange;

        /// <summary>
        /// The position the winding has reached.
        /// </summary>
        public TimeSpan Position
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.position;
                }
            }
        }

        public bool IsActive
        {
            get { return this.timer != null; }
        }

        public void FastForward(int delay, TimeSpan startPosition, TimeSpan endPosition)
        {
            this.Start(delay, startPosition, endPosition, true);
        }

        public void Rewind(int delay, TimeSpan startPosition, TimeSpan endPosition)
        {
            this.Start(delay, startPosition, endPosition, false);
        }

        public void Stop()
        {
            lock (this.lockObject)
            {
                if (this.timer == null)
                {
                    return;
                }

                this.timer.Dispose();
                this.timer = null;
            }

            this.WindingStopped?.Invoke(this, new StoppedEventArgs());
        }

        private void Start(int delay, TimeSpan startPosition, TimeSpan endPosition, bool forward)
        {
            lock (this.lockObject)
            {
                this.position = startPosition;
                this.end = endPosition;
                this.forward = forward;
                int period = Math.Max(1, delay);
                this.timer = new Timer(this.Tick, null, period, period);
            }
        }

        private void Tick(object state)
        {
            bool reachedEnd;
            TimeSpan current;
            lock (this.lockObject)
            {
                if (this.timer == null)
                {
                    return;
                }

                this.position = this.forward ? this.position + Step : this.position - Step;
                reachedEnd = this.forward ? this.position >= this.end : this.position <= this.end;
                if (reachedEnd)
                {
                    this.position = this.end;
                }

                current = this.position;
            }

            this.WindingPositionChange?.Invoke(this, new WavePlayerPositionEventArgs { Position = current, AudioLevelDb = -50f });
            if (reachedEnd)
            {
                this.Stop();
            }
        }
    }
}
