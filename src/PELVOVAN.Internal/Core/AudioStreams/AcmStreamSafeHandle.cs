namespace PELVOVAN.Internal.Core.AudioStreams
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using PELVOVAN.Internal.Common;
    using NAudio;
    using NAudio.Wave.Compression;

    using NAudio.Wave;
    using NAudio.Wave;

    /// <summary>
    /// AcmStreamHandle internal safe handle
    /// </summary>
    internal class AcmStreamSafeHandle : CriticalHandle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AcmStreamSafeHandle" /> class.
        /// </summary>
        /// <param name="handle">the value to set the handle to</param>
        public AcmStreamSafeHandle(IntPtr handle)
            : base(IntPtr.Zero)
        {
            // Don't AddRef here as we aren't using AddRef/ReleaseRef as part of this SafeHandle - we are simply waiting
            // for the wrapper to be finalized and then releasing our handle on the device.
            this.SetHandle(handle);
        }

        /// <summary>
        /// Gets or sets the ACM stream handle value
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return this.handle;
            }

            set
            {
                this.SetHandle(value);
            }
        }

        /// <summary>
        /// gets a value indicating if the handle is invalid
        /// </summary>
        public override bool IsInvalid
        {
            get
            {
                // Zero is the only value treated as invalid.
                return this.handle.Equals(IntPtr.Zero);
            }
        }

        /// <summary>
        /// Releases the handle
        /// </summary>
        /// <returns>true on success</returns>
        protected override bool ReleaseHandle()
        {
            // only try and stop/close if the app didn't already call Close
            if (!this.handle.Equals(IntPtr.Zero))
            {
                MmResult result = AcmInterop.acmStreamClose(this.handle, 0);
                if (result != MmResult.NoError)
                {
                    PELVOVANContainer.CurrentLog.Error($"Error closing ACM Stream handle: {result}");
                    // Returning false reports a failed release through the CriticalHandle
                    // mechanism, which does not retry it.
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }
    }
}
