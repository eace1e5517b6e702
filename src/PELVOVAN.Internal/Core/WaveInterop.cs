// The winmm wave-input interop of the NAudio package, which the package keeps internal: the
// recorder hands its own pinned buffers (see AudioBufferData) to the device.
namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Runtime.InteropServices;
    using NAudio;
    using NAudio.Wave;

    /// <summary>
    /// Called by the wave input for each message (see <see cref="WaveInterop.WaveMessage"/>);
    /// waveHeader points to the buffer the message is about.
    /// </summary>
    internal delegate void WaveCallback(IntPtr hWaveIn, int message, IntPtr dwInstance, IntPtr waveHeader, IntPtr dwReserved);

    internal static class WaveInterop
    {
        public enum WaveMessage
        {
            WaveInOpen = 0x3BE,
            WaveInClose = 0x3BF,
            WaveInData = 0x3C0,
            WaveOutOpen = 0x3BB,
            WaveOutClose = 0x3BC,
            WaveOutDone = 0x3BD,

            /// <summary>A buffer was handed back (the output devices' name for it).</summary>
            WaveDone = WaveOutDone,

            /// <summary>The device was closed.</summary>
            Close = WaveInClose,
        }

        public const int CallbackFunction = 0x00030000;

        [DllImport("winmm.dll")]
        public static extern MmResult waveInOpen(out IntPtr hWaveIn, IntPtr uDeviceID, WaveFormat lpFormat, WaveCallback dwCallback, IntPtr dwInstance, int dwFlags);

        [DllImport("winmm.dll")]
        public static extern MmResult waveInPrepareHeader(IntPtr hWaveIn, IntPtr lpWaveInHdr, int uSize);

        [DllImport("winmm.dll")]
        public static extern MmResult waveInAddBuffer(IntPtr hWaveIn, IntPtr pwh, int cbwh);

        [DllImport("winmm.dll")]
        public static extern MmResult waveInUnprepareHeader(IntPtr hWaveIn, IntPtr lpWaveInHdr, int uSize);

        [DllImport("winmm.dll")]
        public static extern MmResult waveInStart(IntPtr hWaveIn);

        [DllImport("winmm.dll")]
        public static extern MmResult waveInReset(IntPtr hWaveIn);

        [DllImport("winmm.dll")]
        public static extern MmResult waveInClose(IntPtr hWaveIn);
    }
}
