// Stand-in for SoundTouchSharp, the .NET wrapper of the SoundTouch time-stretch library (with its
// TimeStretchProfile and ByteAndFloatsConverter). No SoundTouch runs here: samples put in come out
// again at the set tempo by picking every tempo-th frame (the pitch changes with the speed); the
// quality settings are kept and not used.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SoundTouch
{
    /// <summary>
    /// One buffer seen both as bytes and as 32-bit float samples.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ByteAndFloatsConverter
    {
        [FieldOffset(0)]
        public byte[] Bytes;

        [FieldOffset(0)]
        public float[] Floats;
    }

    /// <summary>
    /// A named set of time-stretch settings.
    /// </summary>
    public class TimeStretchProfile
    {
        public string Id { get; set; }

        public string Description { get; set; }

        public bool UseAAFilter { get; set; }

        public int AAFilterLength { get; set; }

        public int Overlap { get; set; }

        public int Sequence { get; set; }

        public int SeekWindow { get; set; }
    }

    public class SoundTouchSharp : IDisposable
    {
        public enum SoundTouchSettings
        {
            UseAntiAliasing = 0,
            AntiAliasingFilterLength = 1,
            UseQuickSeek = 2,
            SequenceMs = 3,
            SeekWindowMs = 4,
            OverlapMs = 5,
        }

        private readonly Dictionary<SoundTouchSettings, int> settings = new Dictionary<SoundTouchSettings, int>();
        private readonly List<float> input = new List<float>();
        private int channels = 1;
        private float tempo = 1.0f;
        private double inputFrame;

        public void SetSampleRate(int sampleRate)
        {
        }

        public void SetChannels(int numChannels)
        {
            this.channels = numChannels;
        }

        public void SetTempo(float newTempo)
        {
            this.tempo = newTempo;
        }

        public void SetTempoChange(float percent)
        {
            this.tempo = 1.0f + (percent / 100.0f);
        }

        public void SetRateChange(float percent)
        {
        }

        public void SetPitchSemiTones(float semiTones)
        {
        }

        public bool SetSetting(SoundTouchSettings setting, int value)
        {
            this.settings[setting] = value;
            return true;
        }

        /// <summary>
        /// Takes numSamples frames (of all channels) from samples.
        /// </summary>
        public void PutSamples(float[] samples, uint numSamples)
        {
            float[] copy = new float[numSamples * this.channels];
            Buffer.BlockCopy(samples, 0, copy, 0, copy.Length * sizeof(float));
            this.input.AddRange(copy);
        }

        /// <summary>
        /// Gives out up to maxSamples frames at the set tempo; returns how many.
        /// </summary>
        public uint ReceiveSamples(float[] outBuffer, uint maxSamples)
        {
            int available = this.input.Count / this.channels;
            List<float> output = new List<float>();
            uint received = 0;
            while (received < maxSamples && (int)this.inputFrame < available)
            {
                int frame = (int)this.inputFrame;
                output.AddRange(this.input.GetRange(frame * this.channels, this.channels));
                this.inputFrame += this.tempo;
                received++;
            }

            int used = Math.Min((int)this.inputFrame, available);
            this.input.RemoveRange(0, used * this.channels);
            this.inputFrame -= used;
            Buffer.BlockCopy(output.ToArray(), 0, outBuffer, 0, output.Count * sizeof(float));
            return received;
        }

        /// <summary>
        /// Nothing is held back here, so there is nothing to give out.
        /// </summary>
        public void Flush()
        {
        }

        public void Clear()
        {
            this.input.Clear();
            this.inputFrame = 0;
        }

        public void Dispose()
        {
            this.Clear();
        }
    }
}
