// The ACM (audio compression manager) interop of the NAudio package, which the package keeps
// internal: the conversion streams of this folder call it directly.
namespace PELVOVAN.Internal.Core.AudioStreams
{
    using System;
    using System.Runtime.InteropServices;
    using NAudio;
    using NAudio.Wave;
    using NAudio.Wave.Compression;

    [Flags]
    internal enum AcmStreamOpenFlags
    {
        Query = 0x00000001,
        Async = 0x00000002,
        NonRealTime = 0x00000004,
    }

    internal enum AcmStreamSizeFlags
    {
        Source = 0x00000000,
        Destination = 0x00000001,
    }

    [Flags]
    internal enum AcmStreamConvertFlags
    {
        BlockAlign = 0x00000004,
        Start = 0x00000010,
        End = 0x00000020,
    }

    /// <summary>
    /// ACMSTREAMHEADER (its driver-reserved tail included in the size).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 128)]
    internal class AcmStreamHeaderStruct
    {
        public int cbStruct;
        public int fdwStatus;
        public IntPtr userData;
        public IntPtr sourceBufferPointer;
        public int sourceBufferLength;
        public int sourceBufferLengthUsed;
        public IntPtr sourceUserData;
        public IntPtr destBufferPointer;
        public int destBufferLength;
        public int destBufferLengthUsed;
        public IntPtr destUserData;
    }

    internal static class AcmInterop
    {
        [DllImport("Msacm32.dll")]
        public static extern MmResult acmStreamOpen(
            out IntPtr hAcmStream,
            IntPtr hAcmDriver,
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(WaveFormatCustomMarshaler))] WaveFormat sourceFormat,
            [In, MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(WaveFormatCustomMarshaler))] WaveFormat destFormat,
            [In] WaveFilter waveFilter,
            IntPtr callback,
            IntPtr instance,
            AcmStreamOpenFlags openFlags);

        [DllImport("Msacm32.dll")]
        public static extern MmResult acmStreamClose(IntPtr hAcmStream, int closeFlags);

        [DllImport("Msacm32.dll")]
        public static extern MmResult acmStreamSize(IntPtr hAcmStream, int inputBufferSize, out int outputBufferSize, AcmStreamSizeFlags flags);

        [DllImport("Msacm32.dll")]
        public static extern MmResult acmStreamPrepareHeader(IntPtr hAcmStream, [In, Out] AcmStreamHeaderStruct streamHeader, int prepareFlags);

        [DllImport("Msacm32.dll")]
        public static extern MmResult acmStreamConvert(IntPtr hAcmStream, [In, Out] AcmStreamHeaderStruct streamHeader, AcmStreamConvertFlags streamConvertFlags);

        [DllImport("Msacm32.dll")]
        public static extern MmResult acmStreamUnprepareHeader(IntPtr hAcmStream, [In, Out] AcmStreamHeaderStruct streamHeader, int flags);
    }

    /// <summary>
    /// A source and a destination buffer, pinned, handed to the codec for one conversion at a time.
    /// </summary>
    internal sealed class AcmStreamHeader : IDisposable
    {
        private readonly AcmStreamHeaderStruct streamHeader = new AcmStreamHeaderStruct();
        private readonly byte[] sourceBuffer;
        private readonly byte[] destBuffer;
        private readonly IntPtr streamHandle;
        private GCHandle hSourceBuffer;
        private GCHandle hDestBuffer;
        private bool firstTime = true;

        public AcmStreamHeader(IntPtr streamHandle, int sourceBufferLength, int destBufferLength)
        {
            this.streamHandle = streamHandle;
            this.sourceBuffer = new byte[sourceBufferLength];
            this.hSourceBuffer = GCHandle.Alloc(this.sourceBuffer, GCHandleType.Pinned);
            this.destBuffer = new byte[destBufferLength];
            this.hDestBuffer = GCHandle.Alloc(this.destBuffer, GCHandleType.Pinned);
        }

        public byte[] SourceBuffer
        {
            get { return this.sourceBuffer; }
        }

        public byte[] DestBuffer
        {
            get { return this.destBuffer; }
        }

        /// <summary>
        /// Converts bytesToConvert bytes of the source buffer into the destination buffer and
        /// returns how many destination bytes were written; final makes the codec give out what it
        /// still holds.
        /// </summary>
        public int Convert(int bytesToConvert, out int sourceBytesConverted, bool final)
        {
            this.SetBuffers();
            MmException.Try(AcmInterop.acmStreamPrepareHeader(this.streamHandle, this.streamHeader, 0), "acmStreamPrepareHeader");
            try
            {
                this.streamHeader.sourceBufferLength = bytesToConvert;
                this.streamHeader.sourceBufferLengthUsed = bytesToConvert;
                AcmStreamConvertFlags flags = AcmStreamConvertFlags.BlockAlign;
                if (this.firstTime)
                {
                    flags |= AcmStreamConvertFlags.Start;
                }

                if (final)
                {
                    flags |= AcmStreamConvertFlags.End;
                }

                MmException.Try(AcmInterop.acmStreamConvert(this.streamHandle, this.streamHeader, flags), "acmStreamConvert");
                this.firstTime = false;
                sourceBytesConverted = this.streamHeader.sourceBufferLengthUsed;
            }
            finally
            {
                this.SetBuffers();
                MmException.Try(AcmInterop.acmStreamUnprepareHeader(this.streamHandle, this.streamHeader, 0), "acmStreamUnprepareHeader");
            }

            return this.streamHeader.destBufferLengthUsed;
        }

        public void Dispose()
        {
            if (this.hSourceBuffer.IsAllocated)
            {
                this.hSourceBuffer.Free();
            }

            if (this.hDestBuffer.IsAllocated)
            {
                this.hDestBuffer.Free();
            }
        }

        private void SetBuffers()
        {
            this.streamHeader.cbStruct = Marshal.SizeOf(this.streamHeader);
            this.streamHeader.sourceBufferLength = this.sourceBuffer.Length;
            this.streamHeader.sourceBufferPointer = this.hSourceBuffer.AddrOfPinnedObject();
            this.streamHeader.destBufferLength = this.destBuffer.Length;
            this.streamHeader.destBufferPointer = this.hDestBuffer.AddrOfPinnedObject();
        }
    }
}
