using System;
using PELVOVAN.Reporting.MicrophoneCalibration;
using Xunit;

namespace PELVOVAN.Tests.Calibration
{
    public class VolumeAdjusterTests
    {
        /// <summary>
        /// 100 ms of 16 kHz 16-bit mono: a 440 Hz tone of the given peak.
        /// </summary>
        private static byte[] Tone(double peak)
        {
            var data = new byte[3200];
            for (int n = 0; n < 1600; n++)
            {
                short sample = (short)Math.Round(peak * Math.Sin(2 * Math.PI * 440 * n / 16000));
                BitConverter.GetBytes(sample).CopyTo(data, 2 * n);
            }
            return data;
        }

        /// <summary>
        /// Feeds the adjuster as MicrophoneCalibrator does: the volume in hundredths, whole percent
        /// on the mixer, and the first buffer after a change marked as not continuing. The source
        /// repeats 3 frames of noise (peak noisePeak) and 7 of speech (peak speechPeak) at full
        /// volume; the mixer scales both.
        /// </summary>
        private static int Run(VolumeAdjuster adjuster, double noisePeak, double speechPeak, int maxFrames)
        {
            int volume = 10000;
            bool continuing = false;
            for (int frame = 0; frame < maxFrames && adjuster.NeedsData; frame++)
            {
                double peak = frame % 10 < 3 ? noisePeak : speechPeak;
                int result = adjuster.Handle(Tone(peak * volume / 10000), continuing, volume);
                continuing = true;
                if (result != volume)
                {
                    volume = result / 100 * 100;
                    continuing = false;
                }
            }
            return volume;
        }

        [Fact]
        public void LoudSpeechLowersTheVolumeThenSettlesAndMeasuresTheSnr()
        {
            var adjuster = new VolumeAdjuster(16000, 16);
            Assert.Equal(3200, adjuster.BufferSize);

            int volume = Run(adjuster, 100, 30000, 200);

            // 30000 is above the ceiling: aimed at 8192, i.e. 27 %.
            Assert.Equal(2700, volume);
            Assert.Equal(2, adjuster.Stage);
            Assert.False(adjuster.NeedsData);
            Assert.True(adjuster.MaxLevel <= VolumeAdjuster.PeakCeiling);
            // Speech 300 times the noise: about 50 dB.
            Assert.InRange(adjuster.SNRdB, 49, 51);
        }

        [Fact]
        public void WithoutSpeechItKeepsAdjustingAndClippingAtTheLowestVolumeEndsAtZero()
        {
            // Noise only: no frame stands out, so stage 0 goes on (the calibrator's timer ends it).
            var quiet = new VolumeAdjuster(16000, 16);
            Assert.Equal(10000, Run(quiet, 100, 100, 100));
            Assert.Equal(0, quiet.Stage);
            Assert.True(quiet.NeedsData);

            // A peak above the ceiling at 1 % leaves nothing to lower: volume 0 and on to the
            // check, where the calibrator reports the failure.
            var loud = new VolumeAdjuster(16000, 16);
            Assert.Equal(0, loud.Handle(Tone(30000), false, 100));
            Assert.Equal(1, loud.Stage);
        }
    }
}
