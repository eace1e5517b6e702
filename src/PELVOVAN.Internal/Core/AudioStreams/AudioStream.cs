using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Caching;
using Microsoft.Win32.SafeHandles;
using PELVOVAN.Internal.Common;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core.AudioStreams
{
    /// <summary>
    /// Default IAudioStream Implementation
    /// </summary>
    class AudioStream : IAudioStream
    {
        /// <summary>
        /// Managed audio data to point to.
        /// </summary>
        private readonly IPelvovanAudioData pelvovanAudioData;

        /// <summary>
        /// Current position within the stream
        /// </summary>
        private long position;

        /// <summary>
        /// Event to signal changes in the position of data within the audio stream
        /// </summary>
        public event EventHandler<AudioPositionEventArgs> AudioPositionChanged;

        /// <summary>
        /// Event to signal changes in the length of the audio data within the stream.
        /// </summary>
        public event EventHandler<AudioLengthEventArgs> AudioLengthChanged;

        /// <summary>
        /// Creates a new audio stream.
        /// </summary>
        /// <param name="dataStream">Original audio data to intialize this stream with</param>
        public AudioStream(IPelvovanAudioData dataStream)
        {
            // The data container is shared by reference, so changes made through it elsewhere show
            // up in Length and Read here.
            pelvovanAudioData = dataStream;
        }

        /// <summary>
        /// Gets the length of audio data within this stream.
        /// </summary>
        public virtual long Length
        {
            get
            {
                return pelvovanAudioData.Length;
            }
        }

        /// <summary>
        /// Gets the total length of audio within this stream.
        /// </summary>
        public TimeSpan TotalTime
        {
            get
            {
                return pelvovanAudioData.TotalTime;
            }
        }

        /// <summary>
        /// Gets the waveformat of the audio stream.
        /// </summary>
        public virtual WaveFormat Format
        {
            get
            {
                return pelvovanAudioData.Format;
            }
        }

        /// <summary>
        /// Gets if this stream is readable.
        /// </summary>
        public virtual bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets if this stream is writable.
        /// </summary>
        public virtual bool CanWrite
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the position marker in bytes of the stream.
        /// </summary>
        public virtual long Position
        {
            get { return position; }
        }

        /// <summary>
        /// Gets the time marker of the current position of the stream.
        /// </summary>
        public TimeSpan CurrentTime
        {
            get
            {
                return PositionToTimeSpan(position);
            }
        }

        /// <summary>
        /// Returns a byte array containing the entire audio data for this stream.
        /// </summary>
        /// <returns>Byte array with the audio data.</returns>
        public byte[] ToArray()
        {
            return pelvovanAudioData.ToArray();
        }

        /// <summary>
        /// Clears the audio data from the stream.
        /// </summary>
        public virtual void Clear()
        {
            pelvovanAudioData.Clear();
            FireAudioLengthChangedEvent();
            // Position is reset after the data is emptied, because SetPosition rejects any value
            // above the new Length of 0.
            SetPosition(0);
        }

        /// <summary>
        /// Removes a portion of audio from the stream.
        /// The spot from where the data is removed is set to be empty. The subsequent data is not moved up.
        /// </summary>
        /// <param name="start">Position from where data is to be removed</param>
        /// <param name="length">Length of audio to be removed.</param>
        public void Remove(System.TimeSpan start, System.TimeSpan length)
        {
            pelvovanAudioData.Remove(start, length);
            FireAudioLengthChangedEvent();
            // When the position lies after the removed range it shifts back by length. When it
            // lies inside the range it snaps to start. For example, removing 1s at 2s moves a
            // position at 5s to 4s, and one at 2.5s to 2s.
            if (CurrentTime > start)
            {
                if (CurrentTime > start + length)
                {
                    SetCurrentTime(CurrentTime - length);
                }
                else
                {
                    SetCurrentTime(start);
                }
            }
        }

        /// <summary>
        /// Writes data into this stream from the specified buffer
        /// </summary>
        /// <param name="buffer">Buffer containing the data to be written.</param>
        /// <param name="offset">Offset in the buffer from where the data is to be taken.</param>
        /// <param name="count">Count of data to be placed into the stream.</param>
        public virtual void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite)
            {
                throw new NotSupportedException("AudioStream: Attempt to write to read-only stream");
            }

            ValidateStreamParams(buffer, offset, count);

            // The container inserts whole arrays, so a slice is copied out only when the caller
            // passes part of buffer.
            if (offset > 0 || count < buffer.Length)
            {
                // We need to create a temporary, correctly sized array
                byte[] extractedData = new byte[count];
                System.Array.Copy(buffer, offset, extractedData, 0, count);

                // Data is inserted at the current position rather than appended, and later bytes
                // move along. The position is truncated to int, so streams are limited to 2 GB.
                pelvovanAudioData.Insert(extractedData, (int)position);
            }
            else
            {
                pelvovanAudioData.Insert(buffer, (int)position);
            }
            FireAudioLengthChangedEvent();
            // The position advances past the inserted bytes so that consecutive writes stay in
            // order.
            SetPosition(position + count);
        }

        /// <summary>
        /// Reads data from the stream.
        /// </summary>
        /// <param name="buffer">Buffer to read the data into.</param>
        /// <param name="offset">Offset in the buffer at which to store the read data.</param>
        /// <param name="count">Count of bytes to read from this stream.</param>
        /// <returns>Number of bytes read.</returns>
        public virtual int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead)
            {
                throw new NotSupportedException("AudioStream: Attempt to read from a write-only stream.");
            }

            ValidateStreamParams(buffer, offset, count);

            // The result is clamped to the bytes left after position, so a read at the end returns
            // 0 and leaves the position and events untouched.
            int maxBytesToCopy = (int)Math.Min(count, pelvovanAudioData.Length - position);
            if (maxBytesToCopy > 0)
            {
                // ToArray copies the whole container on every read, so a read costs time in
                // proportion to the total length, not to count.
                System.Array.Copy(pelvovanAudioData.ToArray(), position, buffer, offset, maxBytesToCopy);
                SetPosition(position + maxBytesToCopy);
                // SetPosition has already raised this event, so a read that moves data notifies
                // listeners twice.
                if (AudioPositionChanged != null)
                {
                    AudioPositionChanged(this, new AudioPositionEventArgs() { AudioPosition = CurrentTime });
                }
            }
            return maxBytesToCopy;
        }

        /// <summary>
        /// Moves the current read position within the stream to the given position.
        /// </summary>
        /// <param name="newpos">New read position within stream.</param>
        /// <returns>The block aligned position that was set.</returns>
        public long SetPosition(long newpos)
        {
            // Length itself is accepted, which allows positioning just past the last byte for
            // appending.
            if (newpos < 0 || newpos > Length)
            {
                throw new ArgumentException("AudioStream.SetPosition: Invalid position to set. Out of range. 0 < position < dataStream.Length");
            }

            // The position is rounded to the nearest block boundary, with ties rounding up. With
            // BlockAlign 4, position 5 becomes 4 and position 6 becomes 8. Where rounding up would
            // go beyond Length, the position is rounded down instead.
            long extraBytes = newpos % pelvovanAudioData.Format.BlockAlign;
            if (extraBytes > 0)
            {
                if (extraBytes < (pelvovanAudioData.Format.BlockAlign / 2) || newpos + (pelvovanAudioData.Format.BlockAlign - extraBytes) > Length)
                {
                    newpos = newpos - extraBytes;
                }
                else
                {
                    newpos = newpos + (pelvovanAudioData.Format.BlockAlign - extraBytes);
                }
            }
            this.position = newpos;
            if (AudioPositionChanged != null)
            {
                AudioPositionChanged(this, new AudioPositionEventArgs() { AudioPosition = CurrentTime });
            }
            return position;
        }

        /// <summary>
        /// Sets the current position into the stream to the given time.
        /// </summary>
        /// <param name="value">New time to set the stream to.</param>
        /// <returns>Returns the actual time corresponding to the new stream position. This time
        /// is aligned with the block alignment of the audio stream.</returns>
        public System.TimeSpan SetCurrentTime(System.TimeSpan value)
        {
            long newpos = TimeSpanToPosition(value);
            long pos = SetPosition(newpos);
            return PositionToTimeSpan(pos);
        }

        /// <summary>
        /// Checks the validity of parameters of Read() and Write() API parameters.
        /// </summary>
        /// <param name="buffer">Buffer to hold the data being read or written.</param>
        /// <param name="offset">Offset to start the reading or writing at.</param>
        /// <param name="count">Count of data to read or write.</param>
        protected void ValidateStreamParams(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("AudioStream.Read: Cannot pass in a null buffer.");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "AudioStream.Read: Offset cannot be negative");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "AudioStream.Read: Count cannot be negative");
            }
            // offset + count can overflow for very large values, which lets this check pass, and
            // the copy then throws instead.
            if (offset + count > buffer.Length)
            {
                throw new ArgumentException("AudioStream.Read: Offset + Count cannot be greater than Buffer.Length");
            }
        }

        /// <summary>
        /// Converts nbytes of audio data to the correct time markers for the current wave format.
        /// </summary>
        /// <param name="bytes">Number of bytes to convert to the time notation.</param>
        /// <returns>Returns the time equivalent for the given number of bytes.</returns>
        private TimeSpan PositionToTimeSpan(long bytes)
        {
            // timeSpan =  bytes / (samplesPerSec * bytesPerSample)
            return new TimeSpan(checked(10000000 * bytes) / pelvovanAudioData.Format.AverageBytesPerSecond);
        }

        /// <summary>
        /// Converts the time markers of the current wave format into correct number of bytes.
        /// </summary>
        /// <param name="ts">Timespan value to convert, in the time notation.</param>
        /// <returns>Byte offset that is the correct bytes according to the wave format.</returns>
        private long TimeSpanToPosition(TimeSpan ts)
        {
            //bytes = (samplesPerSec * bytesPerSample * timeSpan);
            return checked(ts.Ticks * pelvovanAudioData.Format.AverageBytesPerSecond) / 10000000;
        }

        /// <summary>
        /// Fires the AudioLengthChanged event.
        /// </summary>
        private void FireAudioLengthChangedEvent()
        {
            if (AudioLengthChanged != null)
            {
                AudioLengthChanged(this, new AudioLengthEventArgs() { AudioLength = TotalTime });
            }
        }
    }
}
