namespace PELVOVAN.Internal.Core
{
    using System;
    using NAudio.Wave;

    /// <summary>
    /// Abstraction to isolate time and size of passing bytes through the recorder.
    /// </summary>
    internal sealed class DataTotalSizeInBytes
    {
        #region Fields

        /// <summary>
        /// The start time of the recording.
        /// </summary>
        private readonly DateTime audioRecordingStartTime;

        /// <summary>
        /// The waveformat acording to WaveFormat.ConvertInstancePcmFormat()
        /// </summary>
        private readonly WaveFormat recordingWaveFormat;

        /// <summary>
        /// The biggest time between 2 callbacks
        /// </summary>
        private TimeSpan biggestTimeBetweenCallbacks;

        /// <summary>
        /// The sum of the time betweem every pair os subsequent callbacks
        /// </summary>
        private TimeSpan timeBetweenCallbacksSum;

        /// <summary>
        /// The time that the first callback really ocurred
        /// </summary>
        private TimeSpan timeToFirstCallback;

        /// <summary>
        /// The number of times the recording callback happened (NumberOfCallbackEvents = numberOfCallbacks - 1)
        /// </summary>
        private int numberOfCallbackEvents;

        /// <summary>
        /// The timestamp taken in the last recording callback
        /// </summary>
        private DateTime lastCallbackTimeStamp;

        /// <summary>
        /// The timestamp where the first audio was produced
        /// </summary>
        private DateTime firstAudioProducedTimestamp;

        /// <summary>
        /// The total number of bytes recorded
        /// </summary>
        private int totalSizeInBytes;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTotalSizeInBytes"/> class.
        /// We receive the time when the recording starts and the total size read is 0
        /// </summary>
        /// <param name="who"> The start time of the recording </param>
        /// <param name="waveformat"> The format according to WaveFormat.ConvertInstancePcmFormat() </param>
        public DataTotalSizeInBytes(DateTime who, WaveFormat waveformat)
        {
            this.audioRecordingStartTime = who;
            this.recordingWaveFormat = waveformat;
            // The running total starts at zero bytes.
            this.UpdateOnRecordingCallbackEvent(0);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the biggest time between 2 callbacks
        /// </summary>
        /// <returns> The biggest time between 2 callbacks</returns>
        public TimeSpan BiggestTimeBetweenCallbacks()
        {
            return this.biggestTimeBetweenCallbacks;
        }

        /// <summary>
        /// Gets the average time between 2 callbacks
        /// </summary>
        /// <returns> The average time between 2 callbacks</returns>
        public TimeSpan AverageTimeBetweenCallbacks()
        {
            if (this.numberOfCallbackEvents > 0)
            {
                // Only callbacks that carried sound are counted in the average. For example, three
                // gaps totalling 300 ms average to 100 ms.
                return new TimeSpan(this.timeBetweenCallbacksSum.Ticks / this.numberOfCallbackEvents);
            }

            return new TimeSpan(0);
        }

        /// <summary>
        /// Gets the time discrepancy between the start of the recording and the time that the first callback really happened
        /// </summary>
        /// <returns> The time discrepancy between the start of the recording and the time that the first callback really happened</returns>
        public TimeSpan TimeToFirstCallback()
        {
            return this.timeToFirstCallback;
        }

        /// <summary>
        /// Gets the acumulated time between the firstAudioProduced and lastCallback
        /// </summary>
        /// <returns> The acumulated time of the recorded audio</returns>
        public TimeSpan TotalRecordingTime()
        {
            // This is zero until the first callback, because both timestamps are then still at
            // their default value.
            return this.lastCallbackTimeStamp.Subtract(this.firstAudioProducedTimestamp);
        }

        /// <summary>
        /// Gets the total number of bytes asked to a recording process
        /// </summary>
        /// <returns>The total number of bytes asked to a recording process</returns>
        public int TotalSizeInBytes()
        {
            return this.totalSizeInBytes;
        }

        /// <summary>
        /// Updates the status with the information that the total recored amount is [the recored until now] + size
        /// </summary>
        /// <param name="callbackTimeStamp">
        /// The time that the recording callback happened
        /// </param>
        /// <param name="size"> The amount recorded in the last callback </param>
        public void UpdateOnRecordingCallbackEvent(DateTime callbackTimeStamp, int size)
        {
            this.UpdateOnRecordingCallbackEvent(this.TotalSizeInBytes() + size);

            // The first callback is detected by the timestamp still being at its default value.
            if (this.lastCallbackTimeStamp == DateTime.MinValue)
            {
                // The first buffer was already full when it arrived, so its duration is subtracted
                // to find when its first sample was captured. For example, 3200 bytes at 32000
                // bytes per second moves the start back by 100 ms.
                var firstAudioAlreadyProduced = TimeSpan.FromSeconds((double)size / (double)this.recordingWaveFormat.AverageBytesPerSecond);
                this.firstAudioProducedTimestamp = callbackTimeStamp.Subtract(firstAudioAlreadyProduced);
                this.timeToFirstCallback = this.firstAudioProducedTimestamp.Subtract(this.audioRecordingStartTime);
            }
            else
            {
                var timeBetweenThisAndLast = callbackTimeStamp - this.lastCallbackTimeStamp;
                // Empty callbacks can still raise the biggest gap, even though they are left out
                // of the average.
                this.biggestTimeBetweenCallbacks = timeBetweenThisAndLast.CompareTo(this.biggestTimeBetweenCallbacks) > 0 ? timeBetweenThisAndLast : this.biggestTimeBetweenCallbacks;

                // the last recording callback method does not have sound, so we don't take it account in average
                if (size > 0)
                {
                    this.timeBetweenCallbacksSum += timeBetweenThisAndLast;
                    this.numberOfCallbackEvents++;
                }
            }

            this.lastCallbackTimeStamp = callbackTimeStamp;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the state to the new size
        /// </summary>
        /// <param name="size">
        /// the amount recorded untilnow.
        /// </param>
        private void UpdateOnRecordingCallbackEvent(int size)
        {
            // Replaces the running total; callers pass the new total, not an increment. The total
            // is an int, so it overflows past 2 GB of audio.
            this.totalSizeInBytes = size;
        }
        #endregion
    }
}
