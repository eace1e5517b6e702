using System;
using System.Collections.Generic;

namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    /// <summary>
    /// The calibration step of MicrophoneCalibrator: it measures the recorded audio in 100 ms frames
    /// and lowers the mixer volume until the speech peaks stay below <see cref="PeakCeiling"/>.
    /// Stage 0 adjusts the volume, stage 1 checks it and measures speech and noise at that
    /// volume, stage 2 means done. Levels are RMS amplitudes in 16-bit sample units.
    /// </summary>
    internal class VolumeAdjuster
    {
        // A peak above half of full scale (-6 dBFS) makes the volume too high; the new volume
        // aims the peak at a quarter of full scale (-12 dBFS).
        internal const int PeakCeiling = 16384;
        internal const int PeakTarget = 8192;

        // A frame counts as speech when its RMS is at least 4 times (12 dB) the quietest frame
        // measured at the same volume, which is taken as the noise.
        internal const int SpeechFactor = 4;

        // One second of speech settles the volume (stage 0), two more seconds check it (stage 1).
        internal const int SpeechFramesToSettle = 10;
        internal const int SpeechFramesToCheck = 20;

        private readonly int _bytesPerSample;
        private readonly List<int> _frameLevels = new List<int>();  // frame RMS values at the current volume and stage

        internal VolumeAdjuster(int sampleRate, int bitsPerSample)
        {
            _bytesPerSample = bitsPerSample / 8;
            BufferSize = sampleRate / 10 * _bytesPerSample;
            NeedsData = true;
        }

        /// <summary>
        /// Bytes handed to <see cref="Handle"/> each time: 100 ms of audio.
        /// </summary>
        internal int BufferSize { get; private set; }

        /// <summary>
        /// False once the calibration is done (stage 2) or closed.
        /// </summary>
        internal bool NeedsData { get; private set; }

        internal int Stage { get; private set; }

        internal int MaxLevel { get; private set; }

        internal int NoiseLevel { get; private set; }

        internal int SoundLevel { get; private set; }

        internal int SpeechLevel { get; private set; }

        internal int SNRdB { get; private set; }

        /// <summary>
        /// Measures one buffer recorded at the given volume (hundredths of a percent) and returns
        /// the volume to use from now on. continuing is false for the first buffer at a volume:
        /// the measurement at that volume starts over.
        /// </summary>
        internal int Handle(byte[] data, bool continuing, int currentVolume)
        {
            if (!continuing)
            {
                _frameLevels.Clear();
                MaxLevel = 0;
            }

            int peak;
            SoundLevel = Measure(data, out peak);
            MaxLevel = Math.Max(MaxLevel, peak);
            _frameLevels.Add(SoundLevel);

            if (peak > PeakCeiling)
            {
                // Too loud: lower the volume in proportion and settle again. Below 1 % (the
                // mixer's step) the volume is 0 and there is nothing left to lower, so it goes on
                // to the check, which reports the failure.
                int newVolume = (int)((long)currentVolume * PeakTarget / peak);
                if (newVolume < 100)
                {
                    newVolume = 0;
                }
                Stage = newVolume > 0 ? 0 : 1;
                return newVolume;
            }

            NoiseLevel = Int32.MaxValue;
            foreach (int level in _frameLevels)
            {
                NoiseLevel = Math.Min(NoiseLevel, level);
            }

            int speechFrames = 0;
            long speechSum = 0;
            foreach (int level in _frameLevels)
            {
                if (level > 0 && level >= NoiseLevel * SpeechFactor)
                {
                    speechFrames++;
                    speechSum += level;
                }
            }
            SpeechLevel = speechFrames > 0 ? (int)(speechSum / speechFrames) : 0;
            SNRdB = SpeechLevel > 0 ? (int)Math.Round(20 * Math.Log10((double)SpeechLevel / Math.Max(NoiseLevel, 1))) : 0;

            if (Stage == 0 && speechFrames >= SpeechFramesToSettle)
            {
                Stage = 1;
                _frameLevels.Clear();
            }
            else if (Stage == 1 && speechFrames >= SpeechFramesToCheck)
            {
                Stage = 2;
                NeedsData = false;
            }

            return currentVolume;
        }

        internal void Close()
        {
            NeedsData = false;
            _frameLevels.Clear();
        }

        /// <summary>
        /// Returns the RMS of the samples and gives their highest magnitude in peak.
        /// </summary>
        private int Measure(byte[] data, out int peak)
        {
            peak = 0;
            double sumOfSquares = 0;
            int count = 0;
            for (int i = 0; i + _bytesPerSample <= data.Length; i += _bytesPerSample)
            {
                int sample = _bytesPerSample == 2 ? BitConverter.ToInt16(data, i) : (data[i] - 128) << 8;
                peak = Math.Max(peak, Math.Abs(sample));
                sumOfSquares += (double)sample * sample;
                count++;
            }
            return count > 0 ? (int)Math.Sqrt(sumOfSquares / count) : 0;
        }
    }
}
