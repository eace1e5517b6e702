using System;

namespace PELVOVAN.Internal.Core.Helpers
{
    internal class AudioHelper
    {
        #region public

        /// <summary>
        /// Gets the 16-bit pcm audio level.
        /// </summary>
        /// <param name="buffer">The byte array containing the audio data.</param>
        /// <param name="amount">The amount of bytes to read from the buffer.</param>
        public static double GetPcmAudioLevel(byte[] buffer, int amount)
        {
            return GetAudioLevel(buffer, 0, amount, typeof(Int16), 2);
        }

        /// <summary>
        /// Gets the 16-bit PCM audio level.
        /// </summary>
        /// <param name="buffer">The byte array containing the audio data.</param>
        /// <param name="offset">The start position for the computation.</param>
        /// <param name="count">The amount of bytes to read from the buffer.</param>
        public static double GetPcmAudioLevel(byte[] buffer, int offset, int count)
        {
            return GetAudioLevel(buffer, offset, count, typeof(Int16), 2);
        }

        /// <summary>
        /// Gets the IEEE float audio level.
        /// </summary>
        /// <param name="buffer">The byte array containing the audio data.</param>
        /// <param name="amount">The amount of bytes to read from the buffer.</param>
        public static double GetIEEEFloatAudioLevel(byte[] buffer, int amount)
        {
            return GetAudioLevel(buffer, 0, amount, typeof(float), 4);
        }

        /// <summary>
        /// Gets the IEEE float audio level.
        /// </summary>
        /// <param name="buffer">The byte array containing the audio data.</param>
        /// <param name="offset">The start position for the computation.</param>
        /// <param name="count">The amount of bytes to read from the buffer.</param>
        public static double GetIEEEFloatAudioLevel(byte[] buffer, int offset, int count)
        {
            return GetAudioLevel(buffer, offset, count, typeof(float), 4);
        }

        #endregion public

        #region protected

        protected static double GetAudioLevel(byte[] buffer, int offset, int count, Type type, int bytesPerSample)
        {
            float amplitudeSum = 0f;
            int periodCount = 0;
            float valueBefore = 0f;
            bool previousValueWasPositivePeriod = false;
            double maxValue;

            if (type == typeof(float))
                maxValue = 1.0;
            else if (type == typeof(Int16))
                maxValue = Int16.MaxValue; // 32767
            else
                throw new ArgumentException("The value is not valid.", "type");

            // Reads only whole samples; e.g. count 5 with 2 bytes per sample reads offsets 0 and
            // 2.
            for (int i = offset; i < (offset + count - bytesPerSample + 1); i += bytesPerSample)
            {
                float value = 0f;

                if (type == typeof(float))
                    value = BitConverter.ToSingle(buffer, i);
                else
                    value = BitConverter.ToInt16(buffer, i);

                // Only magnitudes count, so each peak of either sign is seen as a local maximum.
                value = Math.Abs(value);

                // Peak checks are skipped for the first samples from the buffer start (i up to
                // bytesPerSample), as valueBefore is not yet set.
                if (i > bytesPerSample)
                {
                    // A peak is a sample that is higher than the one before it and not lower than
                    // the one after it; its value is added to the sum.
                    if (previousValueWasPositivePeriod && value <= valueBefore)
                    {
                        amplitudeSum += valueBefore;
                        periodCount++;
                    }
                }

                previousValueWasPositivePeriod = value > valueBefore;

                valueBefore = value;
            }

            // Silence, or no peak found, returns the -90 dB floor; this also avoids dividing by a
            // zero period count.
            if (!(amplitudeSum > 0))
            {
                return -90.0;
            }

            double averageAmplitude = (double)amplitudeSum / (double)periodCount;

            // Below about -90 dB of full scale, the result is clamped to -90.
            if (averageAmplitude < maxValue * 0.0000316)
            {
                return -90.0;
            }

            // Level in dBFS; e.g. an average peak of 3277 on 16-bit audio gives about -20 dB.
            double audioLevel = 20.0 * Math.Log10(averageAmplitude / maxValue);

            return audioLevel;
        }
 
        #endregion protected
    }
}
