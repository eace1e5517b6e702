namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Threading;
    using NAudio.Wave;

    /// <summary>
    /// A wave input that plays a wave file in as if it were spoken: each buffer handed in is
    /// filled from the file at the pace of the recording format, with silence once the file has
    /// ended.
    /// </summary>
    internal sealed class WaveInFromFile : IWaveIn
    {
        private static readonly int BytesRecordedOffset = (int)Marshal.OffsetOf(typeof(WaveHeader), "bytesRecorded");
        private static readonly int BufferLengthOffset = (int)Marshal.OffsetOf(typeof(WaveHeader), "bufferLength");
        private static readonly int DataBufferOffset = (int)Marshal.OffsetOf(typeof(WaveHeader), "dataBuffer");
        private static readonly int FlagsOffset = (int)Marshal.OffsetOf(typeof(WaveHeader), "flags");

        private readonly string fileName;
        private readonly Queue<IntPtr> buffers = new Queue<IntPtr>();
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private WaveStream source;
        private WaveFormat format;
        private WaveCallback callback;
        private Thread thread;

        public WaveInFromFile(string fileName)
        {
            this.fileName = fileName;
        }

        public void Open(int deviceId, WaveFormat format, WaveCallback callback, int bufferSize)
        {
            this.format = format;
            this.callback = callback;
            WaveStream reader = new WaveFileReader(this.fileName);
            this.source = reader.WaveFormat.Equals(format) ? reader : new WaveFormatConversionStream(format, reader);
        }

        public void AddBuffer(IntPtr header)
        {
            Marshal.WriteInt32(header, FlagsOffset, Marshal.ReadInt32(header, FlagsOffset) & ~(int)WaveHeaderFlags.Done);
            Marshal.WriteInt32(header, BytesRecordedOffset, 0);
            lock (this.buffers)
            {
                this.buffers.Enqueue(header);
            }
        }

        public void UnprepareBuffer(IntPtr header)
        {
        }

        public void Start()
        {
            this.stopEvent.Reset();
            this.thread = new Thread(this.Deliver) { IsBackground = true, Name = "PELVOVAN_WAVE_IN_FROM_FILE" };
            this.thread.Start();
        }

        public void Reset()
        {
            this.StopThread();
            while (true)
            {
                IntPtr header;
                lock (this.buffers)
                {
                    if (this.buffers.Count == 0)
                    {
                        return;
                    }

                    header = this.buffers.Dequeue();
                }

                this.Hand(header, 0);
            }
        }

        public void Dispose()
        {
            if (this.source != null)
            {
                this.Reset();
                this.source.Dispose();
                this.source = null;
                this.callback(IntPtr.Zero, (int)WaveInterop.WaveMessage.WaveInClose, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
        }

        private void StopThread()
        {
            this.stopEvent.Set();
            if (this.thread != null && this.thread != Thread.CurrentThread)
            {
                this.thread.Join();
            }

            this.thread = null;
        }

        /// <summary>
        /// Fills and hands back one buffer per buffer duration.
        /// </summary>
        private void Deliver()
        {
            while (true)
            {
                IntPtr header = IntPtr.Zero;
                lock (this.buffers)
                {
                    if (this.buffers.Count > 0)
                    {
                        header = this.buffers.Dequeue();
                    }
                }

                int length = header == IntPtr.Zero ? this.format.AverageBytesPerSecond / 10 : Marshal.ReadInt32(header, BufferLengthOffset);
                if (this.stopEvent.WaitOne(1000 * length / this.format.AverageBytesPerSecond))
                {
                    if (header != IntPtr.Zero)
                    {
                        lock (this.buffers)
                        {
                            this.buffers.Enqueue(header);
                        }
                    }

                    return;
                }

                if (header == IntPtr.Zero)
                {
                    continue;
                }

                byte[] data = new byte[length];
                int read = 0;
                while (read < length)
                {
                    int n = this.source.Read(data, read, length - read);
                    if (n <= 0)
                    {
                        break;
                    }

                    read += n;
                }

                // After the end of the file the rest of the buffer stays silent.
                Marshal.Copy(data, 0, Marshal.ReadIntPtr(header, DataBufferOffset), length);
                this.Hand(header, length);
            }
        }

        private void Hand(IntPtr header, int bytesRecorded)
        {
            Marshal.WriteInt32(header, BytesRecordedOffset, bytesRecorded);
            Marshal.WriteInt32(header, FlagsOffset, Marshal.ReadInt32(header, FlagsOffset) | (int)WaveHeaderFlags.Done);
            this.callback(IntPtr.Zero, (int)WaveInterop.WaveMessage.WaveInData, IntPtr.Zero, header, IntPtr.Zero);
        }
    }
}
