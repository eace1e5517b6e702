namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Runtime.InteropServices;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using NAudio.Wave;

    /// <summary>
    /// Handles recording data buffers.
    /// </summary>
    internal sealed class AudioBufferData : IDisposable
    {
        /// <summary>
        /// header for each recording buffer.
        /// </summary>
        private readonly WaveHeader waveHeader;

        /// <summary>
        /// data buffers for audio data.
        /// </summary>
        private readonly byte[] buffer;

        /// <summary>
        /// Handle to the buffer.
        /// </summary>
        private GCHandle bufferGCHandle;

        /// <summary>
        /// Gets a handle to the buffer header.
        /// </summary>
        private GCHandle headerGCHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioBufferData"/> class.
        /// Creates a new AudioBufferData instance.
        /// </summary>
        /// <param name="bufferSize">Size of the waveform audio data buffer.</param>
        public AudioBufferData(int bufferSize)
        {
            this.buffer = new byte[bufferSize];

            // The buffer is pinned so the device can write into it at a fixed address until the
            // handle is freed.
            this.bufferGCHandle = GCHandle.Alloc(this.buffer, GCHandleType.Pinned);

            this.waveHeader = new WaveHeader();

            // The header is pinned too, because its address is handed to the device and is used to
            // find the buffer again when the callback arrives.
            this.headerGCHandle = GCHandle.Alloc(this.waveHeader, GCHandleType.Pinned);

            this.waveHeader.dataBuffer = this.bufferGCHandle.AddrOfPinnedObject();

            this.waveHeader.bufferLength = bufferSize;
            this.waveHeader.loops = 1;
            this.waveHeader.userData = IntPtr.Zero;
        }

        #region Destructor

        /// <summary>
        /// Releases unmanaged resources held by an instance of the <see cref="AudioBufferData" /> class.
        /// </summary>
        ~AudioBufferData()
        {
            // The finalizer releases both handles and then reports that the object was not
            // disposed.
            this.Dispose();
            PELVOVANObjectNotDisposedException.NotifyNotDisposed(this, null);
        }
        #endregion

        #region Public Properties

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the header of the recording buffer.
        /// </summary>
        /// <returns>returns the header of the audio buffer</returns>
        public IntPtr PointerToHeaderStructure()
        {
            return this.headerGCHandle.AddrOfPinnedObject();
        }

        /// <summary>
        /// Gets the audio buffer's data
        /// </summary>
        /// <returns>returns the the audio data buffer as an array of bytes.</returns>
        public byte[] Buffer
        {
            get
            {
                return this.buffer;
            }
        }

        /// <summary>
        /// Gets the number of bytes recorded in the last interval (MME callback)
        /// </summary>
        /// <returns>the number of bytes recorded in the last interval as an integer</returns>
        public int BytesRecorded()
        {
            return this.waveHeader.bytesRecorded;
        }

        /// <summary>
        /// Gets a value indicating if the buffer is done (ready to be recycled)
        /// </summary>
        /// <returns>a boolean value that reflects whether an audio buffer has played to completion and is ready to recicle</returns>
        public bool IsDone
        {
            get
            {
                // The device sets the Done flag when it has finished filling the buffer, or when
                // Reset returns it.
                return (this.waveHeader.flags & WaveHeaderFlags.Done) != 0;
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void CleanupMemory()
        {
        }

        /// <summary>
        /// Releases the resources used by the <see cref="AudioBufferData" /> class.
        /// </summary>
        public void Dispose()
        {
            // Release the handles pointing to the header and the buffer
            if (this.headerGCHandle.IsAllocated)
            {
                this.headerGCHandle.Free();
            }

            if (this.bufferGCHandle.IsAllocated)
            {
                this.bufferGCHandle.Free();
            }
            // Once both handles are freed, the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
