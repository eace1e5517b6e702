using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using NAudio;
using NAudio.Wave.Compression;
using NAudio.Wave;
using NAudio.Wave;
using System;
using System.Linq;
using System.Text;

namespace PELVOVAN.Internal.Core.AudioStreams
{
    /// <summary>
    /// Converts between formats through ACM. In Read mode the base stream holds the source format
    /// and the output is the destination format. In Write mode it runs the other way, encoding
    /// written data into the base stream's format.
    /// </summary>
    class ConversionStreamAcm : ConversionStream
    {
        /// <summary>
        /// Whether the stream is readable using the decoder
        /// </summary>
        private readonly bool readable = false;

        /// <summary>
        /// Whether the stream is writeable using the encoder
        /// </summary>
        private readonly bool writeable = false;

        /// <summary>
        /// Source format to be used for conversion
        /// </summary>
        private readonly WaveFormat sourceCodingFormat;

        /// <summary>
        /// Destination format to be used for conversion
        /// </summary>
        private readonly WaveFormat destinationCodingFormat;

        /// <summary>
        /// ACM handle used internally for notifying buffers of availability.
        /// </summary>
        private AcmStreamSafeHandle acmStreamSafeHandle;

        /// <summary>
        /// Header used internally to hold the audio data and relay information to hgigher level
        /// functionag\lity.
        /// </summary>
        private AcmStreamHeader acmStreamHeader;

        /// <summary>
        /// Creates a new Acm based audio stream. This stream is translates from one coding format to
        /// another. 
        /// </summary>
        /// <param name="sourceStream">Source audio stream</param>
        /// <param name="destinationCodingFormat">Preferred coding format into which to convert the source audio stream</param>
        /// <param name="mode">Current stream mode - read/write/no op</param>
        public ConversionStreamAcm(IAudioStream sourceStream, WaveFormat destinationCodingFormat, AccessMode mode) : base(sourceStream, destinationCodingFormat)
        {
            if (mode == AccessMode.NoOp)
            {
                throw new NotSupportedException("Conversion stream cannot be in no access mode.");
            }

            if (mode == AccessMode.Write)
            {
                this.writeable = true;
                // In Write mode the caller's data is in destinationCodingFormat and gets encoded
                // to the base stream's format, so the roles of the two formats are swapped.
                this.sourceCodingFormat = destinationCodingFormat;
                this.destinationCodingFormat = sourceStream.Format;
            }
            else if (mode == AccessMode.Read)
            {
                this.readable = true;
                this.sourceCodingFormat = sourceStream.Format;
                this.destinationCodingFormat = destinationCodingFormat;
            }

            // This opens the codec stream now, so a missing codec fails at construction rather
            // than on the first I/O.
            instantiateStreamEngine();
        }

        /// <summary>
        /// Property indicating whether the dervied stream can be read.
        /// </summary>
        public override bool CanRead
        {
            get { return readable; }
        }

        /// <summary>
        /// Property indicating whether the dervied stream can be written.
        /// </summary>
        public override bool CanWrite
        {
            get { return writeable; }
        }

        /// <summary>
        /// Performs the actual read from this stream. Read decodes and writes to the buffer contained
        /// in the buffer.
        /// </summary>
        /// <param name="buffer">Buffer to store the read contents.</param>
        /// <param name="offset">Offset into the buffer to store the read contents.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <returns>Returns the number of bytes read from the stream.</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!readable)
            {
                throw new NotSupportedException("ConversionStreamAcm:Read operation is not supported");
            }

            ValidateStreamParams(buffer, offset, count);

            PELVOVANContainer.CurrentLog.Debug(string.Format("ConversionStreamAcm.Read. offset {0}, count {1}", offset, count));

            int sumOfBytesConverted = 0;
            int destinationOffset = offset;
            // This source byte budget is derived from the output size. For example, count 3200 at
            // 32000 B/s PCM with a 2000 B/s source gives 200 source bytes. The int product can
            // overflow for large counts.
            int sourceSize = (count * sourceCodingFormat.AverageBytesPerSecond / destinationCodingFormat.AverageBytesPerSecond);

            bool isEOF = false;
            while (sourceSize > 0 && !isEOF)
            {
                // Get the number of available bytes to convert from the original stream
                int toConvertSize = Math.Min(sourceSize, acmStreamHeader.SourceBuffer.Length);
                // Initialize() does nothing on a byte array. Stale bytes beyond bytesRead remain
                // in the buffer, but only bytesRead are passed to the codec.
                acmStreamHeader.SourceBuffer.Initialize();
                int bytesRead = BaseStream.Read(acmStreamHeader.SourceBuffer, 0, toConvertSize);

                // Position and Length are this stream's own. EOF makes Convert flush whatever the
                // codec holds internally.
                isEOF = Position == Length;

                var converted = 0;
                var convertedSize = acmStreamHeader.Convert(
                    bytesRead,              // Bytes in 
                    out converted,  // Bytes converted
                    isEOF);         // All of the data supplied, offer as much as we can

                // If the codec produces more output than the caller's buffer holds, the read fails
                // instead of dropping data.
                if (destinationOffset + convertedSize > buffer.Length)
                {
                    throw new PELVOVANInternalErrorException(
                        "ConversionStreamAcm.Read has read more PCM data than can fit in the buffer provided.");
                }
                Array.Copy(acmStreamHeader.DestBuffer, 0, buffer, destinationOffset, convertedSize);
                destinationOffset += convertedSize;
                sumOfBytesConverted += convertedSize;
                // The loop stops when the budget reaches zero or at EOF. If the codec consumes 0
                // bytes before EOF, the loop spins.
                sourceSize -= converted;
            }

            PELVOVANContainer.CurrentLog.Debug(string.Format("ConversionStreamAcm.Read. Completed Reading, BytesRead {0}", sumOfBytesConverted));

            return sumOfBytesConverted;
        }

        /// <summary>
        /// Does the actual write of data into the stream after necessary processing.
        /// </summary>
        /// <param name="buffer">Buffer from which data must be written.</param>
        /// <param name="offset">Offset from where data must be written.</param>
        /// <param name="count">Count of bytes to write.</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!writeable)
            {
                throw new NotSupportedException("ConversionStream: Write is not supported. This is a readonly stream.");
            }

            writeCore(buffer, offset, count, false);
        }

        /// <summary>
        /// Does the actual write of data into the stream after necessary processing.
        /// </summary>
        /// <param name="buffer">Buffer from which data must be written.</param>
        /// <param name="offset">Offset from where data must be written.</param>
        /// <param name="count">Count of bytes to write.</param>
        public override void WriteFinal(byte[] buffer, int offset, int count)
        {
            if (!writeable)
            {
                throw new NotSupportedException("ConversionStream: Write is not supported. This is a readonly stream.");
            }

            writeCore(buffer, offset, count, true);
        }

        /// <summary>
        /// Dispose this instance and release all unmanaged and managed resources.
        /// Implementers need to OVERRIDE this method and add more resource cleanup code if necessary
        /// but user code needs to call Dispose() on the object.
        /// </summary>
        /// <param name="disposing">Indicates if Dispose() have been called or it is being called from the runtime</param>
        protected override void Dispose(bool disposing)
        {
            releaseStreamEngine();
            // The codec is released even on finalizer paths, and the base class is always told the
            // call came from Dispose.
            base.Dispose(true);
        }

        /// <summary>
        /// Internal core function to encode and store the provided data into the base audio stream.
        /// </summary>
        /// <param name="buffer">Data to write into the stream.</param>
        /// <param name="offset">Offset from which data is being written.</param>
        /// <param name="count">Count of bytes to write.</param>
        /// <param name="pad">Should pad to the block size? Used for the last write to dump the internal buffer.</param>
        private void writeCore(byte[] buffer, int offset, int count, bool pad)
        {
            ValidateStreamParams(buffer, offset, count);

            int todo = count;
            int srcOffset = offset;

            while (todo > 0)
            {
                acmStreamHeader.SourceBuffer.Initialize();
                // The buffer is zeroed so that any padding past the copied data feeds silence to
                // the encoder.
                Array.Clear(acmStreamHeader.SourceBuffer, 0, acmStreamHeader.SourceBuffer.Length);
                int toConvert = Math.Min(todo, acmStreamHeader.SourceBuffer.Length);
                Array.Copy(buffer, srcOffset, acmStreamHeader.SourceBuffer, 0, toConvert);

                // Padding
                int blockAlignedSize = (destinationCodingFormat.BlockAlign * sourceCodingFormat.AverageBytesPerSecond) /
                    destinationCodingFormat.AverageBytesPerSecond;
                bool isLastChunk = pad && todo <= acmStreamHeader.SourceBuffer.Length;
                if (isLastChunk)
                {
                    // Padding uses this last chunk's size to round the input up to a
                    // whole output block. It is capped at the buffer size.
                    if (toConvert % blockAlignedSize > 0)
                    {
                        int bytesToAdd = blockAlignedSize - (toConvert % blockAlignedSize);
                        PELVOVANContainer.CurrentLog.Debug(
                            string.Format("ConversionStreamAcm.Write: Padding. Adding {0} bytes", bytesToAdd));
                        toConvert = toConvert + bytesToAdd;
                        toConvert = Math.Min(toConvert, acmStreamHeader.SourceBuffer.Length);
                    }
                }

                int converted = 0;
                int destinationBytesConverted = acmStreamHeader.Convert(
                    toConvert,              // Bytes in 
                    out converted,  // Bytes converted
                    isLastChunk);

                if (converted == 0)
                {
                    throw new PELVOVANInternalErrorException(
                        "ConversionStreamAcm.Write: The codec consumed no input bytes.");
                }

                if (converted != toConvert)
                {
                    PELVOVANContainer.CurrentLog.Warn(
                        string.Format("ConversionStreamAcm.Write: Wrote {0} bytes, but converted {1}", count, converted));
                }

                // The loop advances only by what the codec actually consumed, and any leftover is
                // fed again on the next pass.
                srcOffset += converted;
                todo -= converted;

                // Only whole output blocks may reach the base stream. On a final write the partial
                // tail is dropped; otherwise a partial block is an error.
                if (destinationBytesConverted % destinationCodingFormat.BlockAlign > 0)
                {
                    if (pad)
                    {
                        destinationBytesConverted -= destinationBytesConverted % destinationCodingFormat.BlockAlign;
                        PELVOVANContainer.CurrentLog.Warn("ConversionStreamAcm.Write: Stripped extra bytes out of output for block align.");
                    }
                    else
                    {
                        throw new PELVOVANInternalErrorException(
                            "Input buffer size needs to be a multiple of the target blockalign. For VoiceID 1.2.x it is 200 bytes");
                    }
                }

                BaseStream.Write(acmStreamHeader.DestBuffer, 0, destinationBytesConverted);
            }

            // A final write releases and reopens the codec, so the next segment starts with no
            // encoder state carried over.
            if (pad)
            {
                releaseStreamEngine();
                instantiateStreamEngine();
            }
        }

        /// <summary>
        /// Internal construction function for the ACM Stream.
        /// </summary>
        private void instantiateStreamEngine()
        {
            IntPtr handle = IntPtr.Zero;
            MmResult streamOpen = MmResult.AcmNotPossible;
            // If no driver can handle the pair on the first try, the bundled driver is registered
            // and the open is tried once more. Any other result ends the loop.
            for (int tryCount = 0; tryCount < 2 && streamOpen == MmResult.AcmNotPossible; tryCount++)   // Try twice, adding the local driver if it fails the first time
            {
                streamOpen = AcmInterop.acmStreamOpen(out handle, IntPtr.Zero, sourceCodingFormat, destinationCodingFormat, null, IntPtr.Zero, IntPtr.Zero, AcmStreamOpenFlags.NonRealTime);
                if (streamOpen == MmResult.AcmNotPossible)  // If the driver is not found, try adding the local driver, the retry acmStreamOpen
                {
                    AcmDriver.AddLocalDriver(CommonConfiguration.SpeexAcmDriverPath);
                }
            }

            MmException.Try(streamOpen, "acmStreamOpen");
            this.acmStreamSafeHandle = new AcmStreamSafeHandle(handle);
           

            try
            {
                // The source buffer holds 80 ms of input. At 32000 B/s that is 2560 bytes, and
                // acmStreamSize picks the matching output size.
                int sourceBufferSize = (80 * sourceCodingFormat.AverageBytesPerSecond) / 1000;
                int destBufferSize;

                var msRes = AcmInterop.acmStreamSize(acmStreamSafeHandle.Handle, sourceBufferSize, out destBufferSize, AcmStreamSizeFlags.Source);
                MmException.Try(msRes, "acmStreamSize");
                acmStreamHeader = new AcmStreamHeader(acmStreamSafeHandle.Handle, sourceBufferSize, destBufferSize);
            }
            catch (Exception)
            {
                // The handle is closed if the header setup fails, so no open codec stream leaks
                // from the constructor.
                releaseStreamEngine();
                throw;
            }
        }

        /// <summary>
        /// Releases the ACM stream header and handle.
        /// </summary>
        private void releaseStreamEngine()
        {
            if (acmStreamHeader != null)
            {
                acmStreamHeader.Dispose();
                acmStreamHeader = null;
            }
            // This runs on every release, including after a final write and during Dispose, so the
            // handle may be closed more than once.
            acmStreamSafeHandle.Close();
        }
    }
}
