using System;
using System.Collections.Generic;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Stream for storing and manipulating PCM audio data.
    /// The default audio format is 16kHz 16 bit MONO
    /// </summary>
    internal class PcmRecordingStream : IDisposable, IRecordingStream
    {
        private readonly WaveFormat _targetFormat;

        private readonly IPelvovanAudioData _audioStore;
        private int _position;

        /// <summary>
        /// The format of all incoming audio
        /// </summary>
        private readonly WaveFormat _incomingAudioFormat = new WaveFormat(16000, 16, 1);

        /// <summary>
        /// A temporary buffer that holds newly added data when "Write" is being used.
        /// </summary>
        private readonly List<byte> _recordedAudioCache = new List<byte>();

        #region Events

        public event EventHandler<AudioLevelEventArgs> AudioLevelChanged;
        public event EventHandler<AudioLengthEventArgs> AudioLengthChanged;
        public event EventHandler<AudioPositionEventArgs> AudioPositionChanged;

        #endregion

        #region Properties

        /// <summary>
        /// CurrentTime represents the seek position of the stream
        /// </summary>
        public TimeSpan CurrentTime
        {
            // Converts the byte position to ticks, at 10,000,000 ticks per second. At the default
            // 32,000 bytes per second, position 48,000 gives 1.5 s.
            get { return new TimeSpan((long)(10000000.0 * _position / _targetFormat.AverageBytesPerSecond)); }
            set
            {
                // The cast truncates, and the next line rounds down to a whole block. At 32,000
                // bytes per second, 10.03 ms gives 320.96, which becomes 320 bytes.
                int pos = (int)(value.TotalMilliseconds * _targetFormat.AverageBytesPerSecond / 1000);
                pos = pos - pos % _targetFormat.BlockAlign;

                // Negative times clamp to the start of the stream.
                pos = pos > 0 ? pos : 0;

                // Seeking exactly to the end is allowed. Only a position past Length throws.
                if (_audioStore.Length < pos)
                    throw new ArgumentOutOfRangeException(
                        string.Format(ResourcesDB.RecordingStream_CurrentTime_OutOfRange, pos, _audioStore.Length));

                _position = pos;

                if (AudioPositionChanged != null)
                    AudioPositionChanged(this, new AudioPositionEventArgs {
                        AudioPosition = TimeSpan.FromMilliseconds(1000.0 * _position / _targetFormat.AverageBytesPerSecond)
                    });
            }
        }

        /// <summary>
        /// TotalRecordTime provides the total recorded length of the current audio segment
        /// </summary>
        public TimeSpan TotalRecordedTime
        {
            get
            {
                return new TimeSpan((long)(10000000.0 * _audioStore.Length / _targetFormat.AverageBytesPerSecond));
            }
        }
        #endregion

        /// <summary>
        /// incoming audio format
        /// </summary>
        public WaveFormat IncomingAudioFormat
        {
            get { return _incomingAudioFormat; }
        }


        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public PcmRecordingStream()
        {
            // By default, target and incoming formats are the same. That gives 16-bit mono with a
            // 2-byte block and 32,000 bytes per second.
            _targetFormat = _incomingAudioFormat;
            var store = new WaveFormatStream();
            store.SetFormat(_targetFormat);
            _audioStore = store;
        }

        /// <summary>
        /// Copy constructor (WaveControl needs this).
        /// File is assumed to be already in our audio format.
        /// </summary>
        public PcmRecordingStream(IPelvovanAudioData audio) : this(audio, true)
        {
        }

        /// <summary>
        /// Special construct for inside WaveControl.
        /// Sets the format to be used.
        /// </summary>
        /// <param name="targetFormat"></param>
        protected PcmRecordingStream(WaveFormat targetFormat)
        {
            _targetFormat = targetFormat;
            var store = new WaveFormatStream();
            store.SetFormat(_targetFormat);
            _audioStore = store;
        }

        protected PcmRecordingStream(IPelvovanAudioData audio, bool shouldCheckFormat)
        {
            // Only the encoding is compared. All later timing uses the supplied store's own
            // format.
            if (shouldCheckFormat && audio.Format.Encoding != _incomingAudioFormat.Encoding)
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, new ArgumentException(ResourcesDB.OperationNotSupported_Message_Format));

            _targetFormat = audio.Format;
            // The supplied store is used directly, so changes here, including the clearing in
            // Dispose, reach the caller's object.
            _audioStore = audio;
        }
        #endregion


        /// <summary>
        /// Get the buffer with the recording (from the start) 
        /// </summary>
        /// <returns></returns>
        public byte[] GetBuffer()
        {
            byte[] buffer;

            lock (_audioStore)
            {
                buffer = _audioStore.ToArray();
            }

            return buffer;
        }

        /// <summary>
        /// Gets the recording added to the buffer by "Write"ing to the stream (no cleanup to bytes removed)
        /// </summary>
        /// <returns></returns>
        public byte[] GetNewlyRecordedBuffer()
        {
            byte[] buffer;

            lock (_audioStore)
            {
                // Copying and clearing under the insert lock means each inserted byte is returned
                // in exactly one call.
                buffer = _recordedAudioCache.ToArray();
                _recordedAudioCache.Clear();
            }

            return buffer;
        }

		#region Modifications

        /// <summary>
        /// Writes all bytes left in the (buffered) stream
        /// </summary>
        public virtual void Flush()
        {
        }

        /// <summary>
        /// Clears the stream and resets the position
        /// </summary>
        public void Clear()
        {
            lock (_audioStore)
            {
                _audioStore.Clear();
                _recordedAudioCache.Clear();
                _position = 0;
            }
        }

		#region Write

        /// <summary>
        /// Added data to the end of the audio stream.
        /// Make sure data is in incoming format defined in derived class (default - 16KHz 16 bit mono).
        /// </summary>
        /// <param name="buffer">The bytes to write</param>
        /// <param name="offset">The start index in the buffer</param>
        /// <param name="count">The number of bytes to write (must be multiple of incoming format block size)</param>
        public void Write(byte[] buffer, int offset, int count)
        {
            ProcessPcmBuffer(buffer, offset, count);

            if (AudioLevelChanged != null)
            {
                // Calculate audio level
                double level = AudioHelper.GetPcmAudioLevel(buffer, count);
                // Maps the level onto a scale with a floor of 0, and the int cast truncates. A
                // level of -20 gives 55.56, reported as 55. A level of -45 or lower gives 0.
                double normalizedLevel = Math.Max(0, 100 + (level * 2.222));
                PELVOVANContainer.CurrentLog.NaudioTraceActivity(string.Format("Pcm Level: {0}, Normalized Level: {1}", level, normalizedLevel), false);
                AudioLevelChanged(this, new AudioLevelEventArgs { AudioLevel = (int)normalizedLevel });
            }
        }
        #endregion

		#endregion

        #region Dispose

		/// <summary>
		/// Dispose method
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        #endregion

        #region CutFromTo

        /// <summary>
        /// Removes all recorded audio data between the two given times.
        /// </summary>
        /// <param name="fromMilliseconds">start time in milliseconds</param>
        /// <param name="toMilliseconds">end time in milliseconds</param>
        public virtual void CutFromTo(long fromMilliseconds, long toMilliseconds)
        {
            // Both cut bounds are rounded down to whole blocks, so a cut never splits a sample.
            int cutFrom = (int)((double)fromMilliseconds * (double)_targetFormat.AverageBytesPerSecond / 1000.0);
            cutFrom = cutFrom - (cutFrom%_targetFormat.BlockAlign);

            int cutTo = (int)((double)toMilliseconds * (double)_targetFormat.AverageBytesPerSecond / 1000.0);
            cutTo = cutTo - (cutTo%_targetFormat.BlockAlign);

            // do the cut
            _audioStore.Remove(cutFrom, (cutTo - cutFrom));

            // update dependencies
            if (AudioLengthChanged != null)
                AudioLengthChanged(this, new AudioLengthEventArgs { AudioLength = TotalRecordedTime });

            // The length event fires before the position is corrected. A cut ending at or before
            // the position shifts it back by the cut length. With the position at 5000 ms, cutting
            // 1000 to 2000 ms gives 4000 ms. A position at or before the cut start stays where it
            // is.
            if (toMilliseconds <= CurrentTime.TotalMilliseconds)
            {
                // time was cut before the position, recalculate and seek to new position
                long timeCut = toMilliseconds - fromMilliseconds;
                // Going through the setter rounds the position down to a block again and raises
                // AudioPositionChanged.
                CurrentTime = TimeSpan.FromMilliseconds(CurrentTime.TotalMilliseconds - timeCut);
            }
            else
            {
                // A position strictly inside the cut lands on the cut start.
                if (fromMilliseconds < CurrentTime.TotalMilliseconds && CurrentTime.TotalMilliseconds < toMilliseconds)
                {
                    // the current position was cut, move to cutting point
                    CurrentTime = TimeSpan.FromMilliseconds(fromMilliseconds);
                }
            }
        }

		#endregion

        #region Private methods

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">true if disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            lock (_audioStore)
            {
                // Dispose only empties the store. A store passed into the constructor is emptied
                // as well.
                _audioStore.Clear();
            }
        }

        /// <summary>
        /// Inserts bit in the audio stream.
        /// Make sure data is in our target format.
        /// </summary>
        /// <param name="buffer">The bytes to insert</param>
        /// <param name="offset">The start index in the buffer</param>
        /// <param name="count">The number of bytes to insert (should be modules of _incomingAudioFormat.BlockAlign)</param>
        protected virtual void ProcessPcmBuffer(byte[] buffer, int offset, int count)
        {
            //extract relevant part of buffer
            var buf1 = new List<byte>(buffer);
            // This throws if offset plus count runs past the end of the buffer.
            byte[] buf2 = buf1.GetRange(offset, count).ToArray();

            InsertAudio(buf2);
        }


        protected void InsertAudio(byte[] buffer)
        {
            // Audio is inserted at the current position, not appended, so a prior seek decides
            // where Write puts data.
            if (_position % _targetFormat.BlockAlign != 0)
            {
                PELVOVANContainer.CurrentLog.ErrorFormat("[Sam] Stream was not aligned correctly for target audio format!");
                throw new Exception(
                    "[Sam] Stream was not aligned correctly for target audio format - please check input audio device!");
            }

            // Only whole blocks may be inserted. With the default 2-byte block, an odd byte count
            // throws.
            if (buffer.Length % _targetFormat.BlockAlign != 0)
            {
                PELVOVANContainer.CurrentLog.ErrorFormat("[Sam] Data was not correct target format!");
                throw new Exception("[Sam] Data insert failed - please check input audio device!");
            }

            // The store doubles as the lock for the store, the newly-recorded cache and _position.
            lock (_audioStore)
            {
                try
                {
                    _audioStore.Insert(buffer, _position);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("[Sam] _audioStore was not long enough (Store size={0}, Position={1}). Failed to insert into store...", _audioStore.Length, _position), e);
                    throw;
                }

                // Every inserted byte is queued here, wherever it was inserted, until
                // GetNewlyRecordedBuffer takes it.
                _recordedAudioCache.AddRange(buffer);

                // Advancing past the inserted bytes keeps consecutive writes contiguous. At
                // position 3200, inserting 640 bytes moves it to 3840.
                _position += buffer.Length;
            }

            // update registered dependencies
            if (AudioLengthChanged != null)
                AudioLengthChanged(this, new AudioLengthEventArgs { AudioLength = TotalRecordedTime });

            // Events are raised after the lock is released, so handlers run without holding it.
            if (AudioPositionChanged != null)
                AudioPositionChanged(this, new AudioPositionEventArgs { AudioPosition = CurrentTime });
        }

        #endregion

        #region Internal classes

        /// <summary>
        /// This is a plain in-memory byte list with no locking of its own. Callers lock on the
        /// instance.
        /// </summary>
        private sealed class WaveFormatStream : IPelvovanAudioData
        {
            private WaveFormat _format;

            private readonly List<byte> _buffer = new List<byte>();

            public WaveFormatStream()
            {
            }

            public long Length
            {
                get { return _buffer.Count; }
            }

            public TimeSpan TotalTime
            {
                get { return new TimeSpan(10000000L * _buffer.Count / _format.AverageBytesPerSecond); }
            }

            public WaveFormat Format
            {
                get { return _format; }
            }

            public void SetFormat(WaveFormat format)
            {
                _format = format;
            }

            public byte[] ToArray()
            {
                return _buffer.ToArray();
            }

            public void Clear()
            {
                _buffer.Clear();
            }

            public void Remove(int index, int count)
            {
                _buffer.RemoveRange(index, count);
            }

            public void Remove(TimeSpan start, TimeSpan length)
            {
                int index = TimeToBlockAlignedBytes(start);
                Remove(index, Math.Min(TimeToBlockAlignedBytes(length), _buffer.Count - index));
            }

            public void Insert(byte[] data, int index)
            {
                _buffer.InsertRange(index, data);
            }

            private int TimeToBlockAlignedBytes(TimeSpan time)
            {
                long bytes = time.Ticks * _format.AverageBytesPerSecond / 10000000L;
                return (int)(bytes - (bytes % _format.BlockAlign));
            }

            /// <summary>
            /// Returns a copy of the requested part of the _buffer.
            /// </summary>
            /// <param name="offset">offset from where to start reading</param>
            /// <param name="count">number of requested bytes to be returned</param>
            /// <returns></returns>
            public byte[] GetRange(int offset, int count)
            {
                return _buffer.GetRange(offset, count).ToArray();
            }
        }
        #endregion
    }
}
