namespace PELVOVAN.Internal.Core
{
    using System;
    using NAudio.Wave;
    using PELVOVAN.Internal.Core.AudioStreams;

    /// <summary>
    /// Writes recorded audio, which arrives in <see cref="WriteFormat"/>, into an audio stream of
    /// its own format, encoding it on the way when the two differ.
    /// </summary>
    internal sealed class AudioStreamWriter : IDisposable
    {
        private ConversionStream conversion;

        /// <summary>
        /// A writer whose recording frames hold 80 ms of audio (the block the codec converts at once).
        /// </summary>
        public AudioStreamWriter(AudioStream baseStream, WaveFormat writeFormat)
            : this(baseStream, writeFormat, 80 * writeFormat.AverageBytesPerSecond / 1000 / writeFormat.BlockAlign * writeFormat.BlockAlign)
        {
        }

        /// <summary>
        /// A writer whose recording frames hold recordingFrameSize bytes.
        /// </summary>
        public AudioStreamWriter(AudioStream baseStream, WaveFormat writeFormat, int recordingFrameSize)
        {
            this.BaseStream = baseStream;
            this.WriteFormat = writeFormat;
            this.RecordingFrameSize = recordingFrameSize;
            if (!writeFormat.Equals(baseStream.Format))
            {
                this.conversion = new ConversionStreamAcm(baseStream, writeFormat, ConversionStream.AccessMode.Write);
            }
        }

        /// <summary>
        /// The stream the audio goes to.
        /// </summary>
        public AudioStream BaseStream { get; private set; }

        /// <summary>
        /// The format of the audio handed to <see cref="Write"/>.
        /// </summary>
        public WaveFormat WriteFormat { get; private set; }

        /// <summary>
        /// The size in bytes of one recording frame (one recording buffer).
        /// </summary>
        public int RecordingFrameSize { get; private set; }

        /// <summary>
        /// Writes audio; final ends a recording, so an encoder gives out what it still holds.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count, bool final)
        {
            if (this.conversion == null)
            {
                this.BaseStream.Write(buffer, offset, count);
            }
            else if (final)
            {
                this.conversion.WriteFinal(buffer, offset, count);
            }
            else
            {
                this.conversion.Write(buffer, offset, count);
            }
        }

        public void Dispose()
        {
            if (this.conversion != null)
            {
                this.conversion.Dispose();
                this.conversion = null;
            }
        }
    }
}
