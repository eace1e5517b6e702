// The WAVEHDR structure of the NAudio package, which the package keeps internal: the recording
// buffers of AudioBufferData hand it to the wave input themselves.
namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Runtime.InteropServices;
    using NAudio.Wave;

    [StructLayout(LayoutKind.Sequential)]
    internal sealed class WaveHeader
    {
        public IntPtr dataBuffer;
        public int bufferLength;
        public int bytesRecorded;
        public IntPtr userData;
        public WaveHeaderFlags flags;
        public int loops;
        public IntPtr next;
        public IntPtr reserved;
    }
}
