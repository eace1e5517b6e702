using System;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core.AudioStreams
{
    /// <summary>
    /// An audio stream that converts the audio of its base stream into another format. Position,
    /// Length and times are this stream's own: the base stream's, in bytes of this stream's format.
    /// </summary>
    internal abstract class ConversionStream : IAudioStream, IDisposable
    {
        /// <summary>
        /// What a conversion stream is opened for.
        /// </summary>
        public enum AccessMode
        {
            /// <summary>No conversion: the stream passes the base stream's format through.</summary>
            NoOp,

            /// <summary>Reading converts the base stream's audio.</summary>
            Read,

            /// <summary>Writing converts the written audio into the base stream.</summary>
            Write,

            /// <summary>Reading from the start of the base stream to its end.</summary>
            Sequential
        }

        private readonly WaveFormat format;

        protected ConversionStream(IAudioStream baseStream, WaveFormat format)
        {
            this.BaseStream = baseStream;
            this.format = format;
        }

        ~ConversionStream()
        {
            this.Dispose(false);
        }

        public IAudioStream BaseStream { get; private set; }

        public virtual WaveFormat Format
        {
            get { return this.format; }
        }

        public virtual bool CanRead
        {
            get { return true; }
        }

        public virtual bool CanWrite
        {
            get { return true; }
        }

        public long Length
        {
            get { return this.ToThisStream(this.BaseStream.Length); }
        }

        public TimeSpan TotalTime
        {
            get { return this.BaseStream.TotalTime; }
        }

        public long Position
        {
            get { return this.ToThisStream(this.BaseStream.Position); }
        }

        public TimeSpan CurrentTime
        {
            get { return this.BaseStream.CurrentTime; }
        }

        public abstract int Read(byte[] buffer, int offset, int count);

        public abstract void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Writes the last data: whatever the conversion still holds is written out as well.
        /// </summary>
        public abstract void WriteFinal(byte[] buffer, int offset, int count);

        public long SetPosition(long newPosition)
        {
            return this.ToThisStream(this.BaseStream.SetPosition(this.ToBaseStream(newPosition)));
        }

        public TimeSpan SetCurrentTime(TimeSpan value)
        {
            return this.BaseStream.SetCurrentTime(value);
        }

        /// <summary>
        /// The audio of the base stream, in the base stream's format.
        /// </summary>
        public byte[] ToArray()
        {
            return this.BaseStream.ToArray();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void ValidateStreamParams(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "ConversionStream: Cannot pass in a null buffer.");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "ConversionStream: Offset cannot be negative");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "ConversionStream: Count cannot be negative");
            }
            if (offset + count > buffer.Length)
            {
                throw new ArgumentException("ConversionStream: Offset + Count cannot be greater than Buffer.Length");
            }
        }

        private long ToThisStream(long baseBytes)
        {
            return baseBytes * this.Format.AverageBytesPerSecond / this.BaseStream.Format.AverageBytesPerSecond;
        }

        private long ToBaseStream(long bytes)
        {
            return bytes * this.BaseStream.Format.AverageBytesPerSecond / this.Format.AverageBytesPerSecond;
        }
    }
}
