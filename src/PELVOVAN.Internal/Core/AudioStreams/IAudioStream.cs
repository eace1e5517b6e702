using System;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// A stream of audio in one format, positioned in bytes and in time.
    /// </summary>
    internal interface IAudioStream
    {
        WaveFormat Format { get; }

        /// <summary>The length of the audio, in bytes.</summary>
        long Length { get; }

        TimeSpan TotalTime { get; }

        /// <summary>The position in the audio, in bytes.</summary>
        long Position { get; }

        TimeSpan CurrentTime { get; }

        bool CanRead { get; }

        bool CanWrite { get; }

        int Read(byte[] buffer, int offset, int count);

        void Write(byte[] buffer, int offset, int count);

        /// <summary>Moves to the position (rounded to a block); returns the position reached.</summary>
        long SetPosition(long newPosition);

        /// <summary>Moves to the time; returns the time reached.</summary>
        TimeSpan SetCurrentTime(TimeSpan value);

        byte[] ToArray();
    }
}
