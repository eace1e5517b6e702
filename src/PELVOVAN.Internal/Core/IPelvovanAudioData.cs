using System;
using NAudio.Wave;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Audio data in one format that can be read, cut and extended in place.
    /// </summary>
    internal interface IPelvovanAudioData
    {
        /// <summary>The length of the audio, in bytes.</summary>
        long Length { get; }

        TimeSpan TotalTime { get; }

        WaveFormat Format { get; }

        byte[] ToArray();

        byte[] GetRange(int start, int length);

        void Insert(byte[] data, int at);

        void Remove(int start, int length);

        void Remove(TimeSpan start, TimeSpan length);

        void Clear();
    }
}
