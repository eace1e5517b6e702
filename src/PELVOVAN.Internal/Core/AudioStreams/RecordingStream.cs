using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using NAudio.Wave;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Core.AudioStreams
{
    /// <summary>
    /// Specialized stream used for recording audio data. This stream will use the current position into the stream as
    /// the position for writing new audio data, and a separate variable is maintained to hold the sequential read point.
    /// </summary>
    class RecordingStream : AudioStream
    {
        /// <summary>
        /// An in-memory, growable byte store. Its lock guards each list operation separately but
        /// not sequences of operations.
        /// </summary>
        private sealed class RecordingStreamSegment : IPelvovanAudioData
        {
            /// <summary>
            /// Byte collection to house the binary data of the audio stream.
            /// </summary>
            private readonly List<byte> streamData = new List<byte>();

            /// <summary>
            /// Object to synchronize access to the audio byte list
            /// </summary>
            private readonly object syncObject = new object();

            /// <summary>
            /// Data format of the wave data contained within this stream.
            /// </summary>
            private WaveFormat format;

            /// <summary>
            /// Creates a new memory based PELVOVAN audio stream. This stream implements the PELVOVAN audio interface and hence
            /// this can be used to house any stream of PCM wave data with the PELVOVAN for audio conversion.
            /// </summary>
            /// <param name="waveFormat">Wave format of the underlying wave data.</param>
            public RecordingStreamSegment(WaveFormat waveFormat)
            {
                SetWaveFormat(waveFormat);
            }

            /// <summary>
            /// Gets the length of audio content contained within this stream.
            /// </summary>
            public long Length { get { return streamData.Count; } }

            /// <summary>
            /// Gets the total time of audio content contained within this stream.
            /// </summary>
            public TimeSpan TotalTime { get { return ByteCountToTimeSpan(Length); } }

            /// <summary>
            /// Gets the wave format of the audio data
            /// </summary>
            public WaveFormat Format { get { return format; } }

            /// <summary>
            /// Sets the wave format for the given wave data.
            /// </summary>
            /// <param name="waveFormat">Wave format description</param>
            private void SetWaveFormat(WaveFormat waveFormat)
            {
                format = waveFormat;
            }

            /// <summary>
            /// Returns the contents of the audio stream as a byte array.
            /// </summary>
            /// <returns>Contents of the audio stream as a byte array.</returns>
            public byte[] ToArray()
            {
                lock (syncObject)
                {
                    return streamData.ToArray();
                }
            }

            /// <summary>
            /// Removes all audio data from the audio stream.
            /// </summary>
            public void Clear()
            {
                lock (syncObject)
                {
                    streamData.Clear();
                }
            }

            public byte[] GetRange(int start, int length)
            {
                lock (syncObject)
                {
                    return streamData.GetRange(start, length).ToArray();
                }
            }

            /// <summary>
            /// Removes a portion of audio data from the audio stream.
            /// </summary>
            /// <param name="start">Byte position from which to remove the audio stream data.</param>
            /// <param name="length">Length of the audio stream data to be removed.</param>
            public void Remove(int start, int length)
            {
                if (start % Format.BlockAlign > 0)
                {
                    throw new ArgumentException("RecordingStreamSegment.Remove. Start must be a multiple of BlockAlign.", "start");
                }
                if (length % Format.BlockAlign > 0)
                {
                    throw new ArgumentException("RecordingStreamSegment.Remove. Length must be a multiple of BlockAlign.", "length");
                }

                lock (syncObject)
                {
                    // RemoveRange throws if start plus length goes past the stored data.
                    streamData.RemoveRange(start, length);
                }
            }

            /// <summary>
            /// Removes a portion of audio data from the audio stream.
            /// </summary>
            /// <param name="start">Timespan position from which to remove the audio stream data.</param>
            /// <param name="length">Length of the audio stream data to be removed.</param>
            public void Remove(TimeSpan start, TimeSpan length)
            {
                var byteStart = TimeSpanToByteCount(start);
                // Both the start and the length are rounded down to block boundaries before
                // removal, so partial blocks are kept.
                byteStart = byteStart - (byteStart % Format.BlockAlign);
                var byteLength = TimeSpanToByteCount(length);
                byteLength = byteLength - (byteLength % Format.BlockAlign);
                this.Remove((int)byteStart, (int)byteLength);
            }

            /// <summary>
            /// Inserts the given data at the given location.
            /// </summary>
            /// <param name="data">Data to insert</param>
            /// <param name="start">Start position of the insert</param>
            public void Insert(byte[] data, int start)
            {
                if (start % Format.BlockAlign > 0)
                {
                    throw new ArgumentException("RecordingStreamSegment.Insert. Start must be a multiple of BlockAlign.", "start");
                }

                lock (syncObject)
                {
                    // Inserting at Count appends. Any start beyond Count throws.
                    streamData.InsertRange(start, data);
                }
            }

            /// <summary>
            /// This conversion is unchecked, unlike the one in AudioStream. For example, 32000
            /// bytes at 32000 B/s gives 1 second.
            /// </summary>
            private TimeSpan ByteCountToTimeSpan(long bytes)
            {
                // timeSpan =  bytes / (samplesPerSec * bytesPerSample)
                return new TimeSpan((10000000 * bytes) / Format.AverageBytesPerSecond);
            }

            private long TimeSpanToByteCount(System.TimeSpan ts)
            {
                //bytes = (samplesPerSec * bytesPerSample * timeSpan);
                return (ts.Ticks * Format.AverageBytesPerSecond) / 10000000;
            }
        }

        /// <summary>
        /// Current position of the read head into the stream.
        /// </summary>
        private long readPosition = 0;

        /// <summary>
        /// Object to synchronize reads and writes on this stream.
        /// </summary>
        private readonly object data = new object();

        /// <summary>
        /// Construct an PELVOVAN Audio stream around an existing PELVOVAN audio data container.
        /// </summary>
        /// <param name="data">PELVOVAN audio data container.</param>
        public RecordingStream(IPelvovanAudioData data)
            : base(data)
        {
        }

        /// <summary>
        /// Create a new PELVOVAN audio stream from scratch using a default memory based PELVOVAN audio data
        /// container.
        /// </summary>
        /// <param name="waveFormat">Wave audio format to use to describe the audio data.</param>
        public RecordingStream(WaveFormat waveFormat)
            : base(new RecordingStreamSegment(waveFormat))
        {
        }

        /// <summary>
        /// Gets the position of the use read head into the audio stream.
        /// </summary>
        public long ReadPosition { get { return readPosition; } }

        /// <summary>
        /// Removes all data from the stream
        /// </summary>
        public override void Clear()
        {
            // Clearing runs outside the read/write lock.
            base.Clear();
            readPosition = 0;
        }

        /// <summary>
        /// Does the actual write of data into the stream after necessary processing.
        /// </summary>
        /// <param name="buffer">Buffer from which data must be written.</param>
        /// <param name="offset">Offset from where data must be written.</param>
        /// <param name="count">Count of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (data)
            {
                // Writes go at the base Position, the write head, which moves forward as data is
                // written.
                base.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Reads from the stream in sequential order always starting from the end of
        /// the previous read into the stream.
        /// </summary>
        /// <param name="buffer">Buffer to read the data into.</param>
        /// <param name="offset">Offset in the buffer at which to store the read data.</param>
        /// <param name="count">Count of bytes to read from this stream.</param>
        /// <returns>Number of bytes read.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (data)
            {
                var readPos = this.Position;
                // The base position is switched to the read head for the duration of the read,
                // then restored, so reads and writes keep independent heads. Both switches raise
                // position events and round to block boundaries.
                this.SetPosition(readPosition);
                var readLength = base.Read(buffer, offset, count);
                readPosition = this.Position;
                this.SetPosition(readPos);
                return readLength;
            }
        }
    }
}
