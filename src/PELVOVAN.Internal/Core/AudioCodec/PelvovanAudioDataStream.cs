namespace PELVOVAN.Internal.Core.AudioCodec
{
    using System;
    using PELVOVAN.Internal.Common;
    using System.Collections.Generic;
    using System.Linq;
    using NAudio.Wave;
    using NAudio.Wave;

    /// <summary>
    /// Converter inspired from NAudio.Wave WaveMemoryStream class.
    /// This call will seek data in arbitrary amounts from each Collection within WaveAudioDataCollection.
    /// </summary>
    internal class PelvovanAudioDataStream : WaveStream
    {
        /// <summary>
        /// The audio data list
        /// </summary>
        private readonly IPelvovanAudioData pelvovanAudioDataList;

        /// <summary>
        /// The waveformat of the audio data
        /// </summary>
        private readonly WaveFormat waveFormat;

        /// <summary>
        /// The current position of the stream.
        /// </summary>
        private long position;

        /// <summary>
        /// Initializes a new instance of the <see cref="PelvovanAudioDataStream"/> class.
        /// </summary>
        /// <param name="pelvovanAudioData">The PELVOVAN audio data to represent as a stream.</param>
        public PelvovanAudioDataStream(IPelvovanAudioData pelvovanAudioData)
        {
            this.waveFormat = pelvovanAudioData.Format;
            this.pelvovanAudioDataList = pelvovanAudioData;
            this.position = 0;
        }

        /// <summary>
        /// Gets the WaveFormat of this Wave Stream
        /// </summary>
        public override WaveFormat WaveFormat
        {
            get
            {
                return this.waveFormat;
            }
        }

        /// <summary>
        /// Gets the total length in bytes of the Wave data
        /// </summary>
        public override long Length
        {
            get { return this.pelvovanAudioDataList.Length; }
        }

        /// <summary>
        /// Gets or sets the current position in the Wave Stream
        /// </summary>
        public override long Position
        {
            get
            {
                return this.position;
            }

            set
            {
                if (value < 0)
                {
                    throw new System.IO.IOException(Resources.cannotSeekBeforeTheBeginningOfTheStream);
                }

                // Setting the position equal to Length is allowed. The next Read then returns 0.
                if (value > this.Length)
                {
                    throw new ArgumentOutOfRangeException(Resources.outOfRange);
                }

                this.position = value;
            }
        }

        /// <summary>
        /// A very fast memory copy function
        /// </summary>
        /// <param name="destinationBuffer">The destination buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="count">The count.</param>
        /// <returns>The total read.</returns>
        public override int Read(byte[] destinationBuffer, int offset, int count)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(Resources.invalidOffsetOutOfRange);
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(Resources.argumentCannotBeNegative);
            }

            if ((destinationBuffer.Length - offset) < count)
            {
                throw new ArgumentException(Resources.destinationBufferIsNotLargeEnough);
            }

            // Reads must cover whole sample frames. For example, with 16-bit mono (BlockAlign 2),
            // asking for 3 bytes throws an error.
            if (count % this.waveFormat.BlockAlign != 0)
            {
                PELVOVANContainer.CurrentLog.ErrorFormat("Seeking number of bytes [{0}] into the stream is not a multiple of block align: [{1}]", count, this.waveFormat.BlockAlign);
                throw new ApplicationException("Seeking is not aligned with block align!");
            }

            // A read at or past the end returns 0, which tells the stream consumer the data has
            // ended.
            if (this.position >= this.Length)
            {
                return 0;
            }

            // The position is cast to int, so offsets are limited to int range. The returned range
            // may hold fewer than count bytes.
            var bytes = this.pelvovanAudioDataList.GetRange((int)this.position, count);
            var toRead = bytes.Length;
            bytes.CopyTo(destinationBuffer, offset);

            // The position moves by the bytes actually returned, not by count, so a short read
            // near the end leaves it at the true end.
            this.position += toRead;

            // Return what has been read
            return toRead;
        }
    }
}
