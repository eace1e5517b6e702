namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Runtime.InteropServices;
    using NAudio;
    using NAudio.Wave;

    /// <summary>
    /// The wave input of a winmm recording device.
    /// </summary>
    internal sealed class WaveInWrapper : IWaveIn
    {
        private static readonly int HeaderSize = Marshal.SizeOf(typeof(WaveHeader));

        private IntPtr handle = IntPtr.Zero;

        /// <summary>
        /// Kept so the delegate handed to the device is not collected while it is open.
        /// </summary>
        private WaveCallback callback;

        public void Open(int deviceId, WaveFormat format, WaveCallback callback, int bufferSize)
        {
            this.callback = callback;
            MmException.Try(WaveInterop.waveInOpen(out this.handle, (IntPtr)deviceId, format, callback, IntPtr.Zero, WaveInterop.CallbackFunction), "waveInOpen");
        }

        public void AddBuffer(IntPtr header)
        {
            MmException.Try(WaveInterop.waveInPrepareHeader(this.handle, header, HeaderSize), "waveInPrepareHeader");
            MmException.Try(WaveInterop.waveInAddBuffer(this.handle, header, HeaderSize), "waveInAddBuffer");
        }

        public void UnprepareBuffer(IntPtr header)
        {
            MmException.Try(WaveInterop.waveInUnprepareHeader(this.handle, header, HeaderSize), "waveInUnprepareHeader");
        }

        public void Start()
        {
            MmException.Try(WaveInterop.waveInStart(this.handle), "waveInStart");
        }

        public void Reset()
        {
            MmException.Try(WaveInterop.waveInReset(this.handle), "waveInReset");
        }

        public void Dispose()
        {
            if (this.handle != IntPtr.Zero)
            {
                WaveInterop.waveInClose(this.handle);
                this.handle = IntPtr.Zero;
            }
        }
    }
}
