using PELVOVAN.Internal.Common;
using NAudio.Wave;
using System;
using System.Linq;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace PELVOVAN.Internal.Core.AudioStreams
{
    /// <summary>
    /// Purpose: Stream to convert normal PCM stream into IEEE floating point format.
    /// 
    /// Description: This stream will convert any arbitrary normal PCM stream into the
    /// equivalent floating poin stream with same sample rate as the original stream.
    /// This will be used in cases where the ACM codec is not available in the
    /// target machine (e.g. Win7)
    /// </summary>
    /// 
    class AudioConversionStreamFloat : ConversionStream
    {
        /// <summary>
        /// Create a new stream to convert the base stream into a float (equivalent) stream
        /// </summary>
        /// <param name="sourceStream">Base PCM16 stream</param>
        public AudioConversionStreamFloat(IAudioStream sourceStream, WaveFormat destinationFormat)
            : base(sourceStream, destinationFormat)
        {
            // Do some format checks to ensure we can handle it
            if (sourceStream.Format.Encoding != WaveFormatEncoding.Pcm)
            {
                // Every later step treats each source block as an 8-bit or 16-bit PCM sample, so
                // non-PCM input is rejected here.
                throw new NotSupportedException("AudioConversionStreamFloat: Can only convert from PCM formats.");
            }
            if (destinationFormat.Encoding != WaveFormatEncoding.IeeeFloat)
            {
                throw new NotSupportedException("AudioConversionStreamFloat: Only convert to IEEE floating point formats.");
            }
            // Equal rates keep the size arithmetic in Read a plain byte ratio with no resampling.
            if (sourceStream.Format.SampleRate != destinationFormat.SampleRate)
            {
                throw new NotSupportedException("AudioConversionStreamFloat: Sample rates must match.");
            }

            // Read takes only the first sample of each source block, so a multi-channel source is
            // refused rather than losing its other channels.
            if (sourceStream.Format.Channels != 1)
            {
                throw new NotSupportedException("AudioConversionStreamFloat: This stream can process only PCM 1 channel audio");
            }
        }

        /// <summary>
        /// Property indicating whether the dervied stream can be written.
        /// </summary>
        public override bool CanWrite
        {
            get { return false; }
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
            // This logs at Info on every Read, so it is written once per audio chunk.
            PELVOVANContainer.CurrentLog.Info(
                string.Format("AudioConversionStreamFloat.Read. Called with offset {0}, count {1}", offset, count));

            // Number of bytes to read from the source stream
            int sourceSize = (int)(((long)count * BaseStream.Format.AverageBytesPerSecond) / Format.AverageBytesPerSecond);
            // Read the integer array from the recognizer for correspondin
            byte[] sourceBuffer = new byte[sourceSize];
            // The source can return fewer bytes than asked, and only readBytes are converted. For
            // example, 16-bit mono to 32-bit float mono halves the request, so count 3200 asks for
            // 1600 source bytes.
            int readBytes = BaseStream.Read(sourceBuffer, 0, sourceSize);

            // Output goes in at the caller's offset, but the code does not check that offset plus
            // the converted size fits in buffer; Array.Copy throws if it does not.
            int destinationOffset = offset;
            int sumOfBytesConverted = 0;

            // Now to convert the input 8/16 bit PCM into floating pointe equivalent.
            // Read the number of values read from the base/source stream
            for (int readOffset = 0; readOffset < readBytes; readOffset += BaseStream.Format.BlockAlign)
            {
                // A trailing odd byte in readBytes would make this read past the data returned.
                // ToInt16 then reads stale zero bytes, or throws at the end of the array.
                short bits = BaseStream.Format.BitsPerSample == 8
                    ? (short)((sourceBuffer[readOffset] - 128) << 8)
                    : BitConverter.ToInt16(sourceBuffer, readOffset);

                // Performing the conversion to floating point equivalent
                float floatNum = (float)bits / (float)32767;

                // Get the bytes into the buffer
                byte[] soundData = BitConverter.GetBytes(floatNum);
                // Copy the return value into the destination buffer
                Array.Copy(soundData, 0, buffer, destinationOffset, soundData.Length);

                // Add the number of bytes to the offset.
                destinationOffset += soundData.Length;                

                // Each sample yields four bytes. A sample of 16384 becomes about 0.50002f, because
                // the divisor is 32767, not 32768. The value -32768 maps slightly below -1.0.
                sumOfBytesConverted += soundData.Length;

                //double the output
                if (Format.Channels == 2)
                {
                    // A stereo destination gets the same mono sample in both the left and right
                    // slots, so the output is twice the mono size.
                    Array.Copy(soundData, 0, buffer, destinationOffset, soundData.Length);
                    destinationOffset += soundData.Length;
                    sumOfBytesConverted += soundData.Length;
                }
            }

            // The result counts output bytes, not source bytes consumed. It is 0 when the source
            // is exhausted.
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
            // Writing is never possible through this stream, and WriteFinal routes here as well.
            throw new NotSupportedException("ConversionStream: Write is not supported. This is a readonly stream.");
        }

        /// <summary>
        /// Does the actual write of data into the stream after necessary processing.
        /// </summary>
        /// <param name="buffer">Buffer from which data must be written.</param>
        /// <param name="offset">Offset from where data must be written.</param>
        /// <param name="count">Count of bytes to write.</param>
        public override void WriteFinal(byte[] buffer, int offset, int count)
        {
            Write(buffer, offset, count);
        }
    }
}
