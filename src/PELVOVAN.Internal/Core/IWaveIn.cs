namespace PELVOVAN.Internal.Core
{
    using System;
    using NAudio.Wave;

    /// <summary>
    /// A wave input that fills the recorder's buffers (pinned <see cref="WaveHeader"/>s) and
    /// reports each through the callback given to Open.
    /// </summary>
    internal interface IWaveIn : IDisposable
    {
        void Open(int deviceId, WaveFormat format, WaveCallback callback, int bufferSize);

        /// <summary>Hands a buffer to the input (preparing it first).</summary>
        void AddBuffer(IntPtr header);

        void UnprepareBuffer(IntPtr header);

        void Start();

        /// <summary>Stops input and hands every pending buffer back, marked done.</summary>
        void Reset();
    }
}
