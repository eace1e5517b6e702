/*
 * Measures the quality of an audio document's samples. It computes the overall power in decibels,
 * and the power of the quietest and loudest windows of one tenth of a second. It also computes the
 * DC offset as a percentage of full scale and the share of near-full-scale samples. The
 * constructor decodes A-law documents first. The properties read zero until PerformScan has run.
 */
using System;
using System.Linq;
using System.Text;

using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting.MicrophoneCalibration
{
    internal class AudioQualityScan
    {
        private float minLevel;
        private float level;
        private float maxLevel;
        private float meanP;
        private float clipP;

        private SpeechDocumentAudio document;

        internal AudioQualityScan(SpeechDocumentAudio doc)
        {
            document = doc;
            if (document.Format.Encoding == NAudio.Wave.WaveFormatEncoding.ALaw)
                document.Decode();
        }

        public float MinLevel 
        {
            get { return minLevel; }
        }

        public float Level {
            get { return level; }
        }

        public float MaxLevel 
        {
            get { return maxLevel; }
        }

        public float MeanP {
            get {return meanP;}
        }

        public float ClipP {
            get {return clipP;}
        }

        public void PerformScan()
        {
            doQualityScan();
        }

        private void doQualityScan()
        {
            // Bytes per sample: only 1 and 2 are read, and any other size counts every byte as a
            // silent sample.
            int sampSize = document.Format.BitsPerSample/8;

            // The square of the samples
            int[] sqWin = new int[(int)(0.1f * document.Format.SampleRate)];
            // This is the ring-buffer position in sqWin, and sumsq holds the sum of its squared
            // samples.
            int sqWinI = 0;
            bool sqWinFull = false;
            float sumA = 0;
            float sum = 0.0f;
            float sqSum = 0.0f;
            int sampCount = 0;
            int clipped = 0;
            float sumsq = 0;
            float minsumsq = 0;
            float maxsumsq = 0;

            byte[] dataArray = document.ToArray();
            for (int i = 0; i < dataArray.Length; i++)
            {
                int s;
                switch (sampSize)
                {
                    // 8-bit data is unsigned around 128 and is scaled to 16-bit range, for example
                    // 200 becomes (200-128)<<8 = 18432.
                    case 1:
                        // image to 16 bit.
                        s = (dataArray[i] - 128) << 8;
                        break;
                    case 2:
                        // This reads two bytes at i, and together with ++i and the loop's i++ it
                        // advances one whole sample.
                        s = BitConverter.ToInt16(dataArray, i);
                        // Skip the next sample
                        ++i;
                        break;
                    default:
                        s = 0;
                        break;
                }

                // Adjust sqSum based on the last element that went out of the
                // window
                if (sqWinFull)
                {
                    // Min and max are taken before the oldest square is subtracted, so each covers
                    // a full window.
                    if (sumsq < minsumsq)
                        minsumsq = sumsq;
                    if (sumsq > maxsumsq)
                        maxsumsq = sumsq;
                    sumsq -= sqWin[sqWinI];
                }

                // Store current sample in the window and adjust the mean power accordingly
                sqWin[sqWinI] = s * s;
                sumsq += sqWin[sqWinI];

                // The index wraps around, so at 8000 Hz it runs 0..799 and then returns to 0.
                sqWinI = (sqWinI + 1) % sqWin.Length;

                // The first wrap means that all sqWin.Length slots hold real samples, so min and
                // max are seeded from this first complete window.
                if (!sqWinFull && sqWinI == 0)
                {
                    // Is the window full the first time?
                    sqWinFull = true;
                    minsumsq = sumsq;
                    maxsumsq = sumsq;
                }

                // Add to calculation of mean
                sum += s;
                sqSum += s * s;
                ++sampCount;

                // Check for clipping
                if (Math.Abs(s) > (32768 - 68))
                    clipped++;
            } //end for

            // sum now holds the mean sample, which is the DC offset.
            sum = sampCount > 0 ? sum / sampCount : 0.0f;

            float av;
            // This is the variance: the mean of squares minus the square of the mean, which is
            // power without the DC offset.
            av = sampCount > 0 ? sqSum / sampCount - sum * sum : 0.0f;
            // This is decibels: av = 10000 gives 40 dB. Values of 1 or less report 0 and avoid the
            // log of zero or a negative number.
            level = av > 1 ? (float)(10 * Math.Log10(av)) : 0f;

            // If the audio is shorter than one window, minsumsq and maxsumsq stay 0, so av is zero
            // or negative and both levels report 0.
            av = (float)(minsumsq / sqWin.Length - sum * sum);
            minLevel = av > 1 ? (float)(10 * Math.Log10(av)) : 0f;
            av = (float)(maxsumsq / sqWin.Length - sum * sum);
            maxLevel = av > 1 ? (float)(10 * Math.Log10(av)) : 0f;

            // 1.00 = 0.00% full signal
            // 32768.0 full signal
            meanP = 100f * sum / 32768f;
            if (dataArray.Length > 0)
            {
                // Clipped samples times bytes per sample, over total bytes, gives the percent of
                // clipped samples. For 16-bit audio with 1000 bytes and 5 clipped, 100*5*2/1000 =
                // 1.
                clipP = 100f * clipped * sampSize / dataArray.Length;
            }
        }
    }   
}
