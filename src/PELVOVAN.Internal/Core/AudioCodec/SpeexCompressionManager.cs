namespace PELVOVAN.Internal.Core.AudioCodec
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using NAudio;
    using NAudio.Wave;
    using NAudio.Wave;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Configuration;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core.Exceptions;
    using PELVOVAN.Internal.Core.Helpers;

    /// <summary>
    /// Speex compression manager class to handle writing Speex compressed data to a memory buffer.
    /// </summary>
    internal sealed class SpeexCompressionManager
    {
        /// <summary>
        /// The SPEEX format specifics with default values.
        /// </summary>
        private static readonly SpeexFormatSpecificData SpeexFormatSpecifics = new SpeexFormatSpecificData
            {
                Version = 256, 
                FramesPerBlock = 2,
                Quality = 6,
                Mode = 0,
                VbrQuality = 0,
                Complexity = 3,
                Flags = 0
            };

        /// <summary>
        /// The static instance of SpeexCompressionManager
        /// </summary>
        private static SpeexCompressionManager instance = null;

        /// <summary>
        /// Prevents a default instance of the <see cref="SpeexCompressionManager" /> class from being created.
        /// </summary>
        private SpeexCompressionManager()
        {
        }

        /// <summary>
        /// Gets a singleton class instance of SpeexCompressionManager
        /// </summary>
        public static SpeexCompressionManager Instance
        {
            get
            {
                // Lazy creation without a lock. Two threads racing here could each build an
                // instance, but the class has no fields, so nothing depends on which one is used.
                if (instance == null)
                {
                    instance = new SpeexCompressionManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Gets the Speex as a native format.
        /// </summary>
        /// <remarks>
        /// Speex with Quality: 6, Bitrate: 20600.00 bps
        /// </remarks>
        public static WaveFormat SpeexWaveFormat
        {
            get
            {
                // A format description for 16 kHz, mono, 16 bits per sample. The extra-data length
                // is given twice, once as the size and once as the array length, to match the
                // helper's parameters.
                return WaveFormatFactory.CreateCustomFormat(WaveFormatEncoding.Extensible, 16000, 1, 2575, 103, 16, SpeexExtraData.Length, SpeexExtraData.Length, SpeexExtraData);
            }
        }

        /// <summary>
        /// Gets the speex Extra data needed when building a speex stream format.
        /// </summary>
        public static byte[] SpeexExtraData
        {
            get
            {
                var speexExtraData = new List<byte>();
                // The layout is a 2-byte field, a 4-byte field, a 16-byte GUID and the settings
                // structure. The check below requires 36 bytes in total.
                speexExtraData.AddRange(BitConverter.GetBytes((short)0));
                speexExtraData.AddRange(BitConverter.GetBytes((int)0));
                speexExtraData.AddRange(Guid.Parse(@"005b7c6d-126a-4fa4-b4fb-a510ce0063a4").ToByteArray());
                speexExtraData.AddRange(StructureConversionHelper.StructureToByteArray(SpeexFormatSpecifics));

                // If the structure packs to any other size, this throws rather than producing a
                // format the codec would misread.
                if (36 != speexExtraData.Count)
                {
                    throw new PELVOVANInternalErrorException("Invalid structure layout.");
                }

                return speexExtraData.ToArray();
            }
        }

        /// <summary>
        /// Gets the usable WaveFormat.
        /// </summary>
        public static WaveFormat UsableWaveFormat
        {
            get
            {
                // With Speex turned off in configuration, plain PCM is used instead.
                if (!PELVOVAN.Internal.Common.Configuration.Core.UseSpeex)
                {
                    return WaveFormatFactory.CreatePcmFormat();
                }

                return SpeexWaveFormat;
            }
        }

        /// <summary>
        /// Decode data from the client
        /// </summary>
        /// <param name="dataToDecode">Byte array that contains the speex-encoded audio data.</param>
        /// <param name="decodedData">The decoded data corresponding to the passed speex-encoded data as a byte array.</param>
        public void DecodeStreamData(byte[] dataToDecode, ref byte[] decodedData)
        {
            try
            {
                var decodedWaveFormat = WaveFormatFactory.CreatePcmFormat(); 
                WaveMemoryStream speexStream = null;

                try
                {
                    speexStream = new WaveMemoryStream(dataToDecode, SpeexWaveFormat);
                    // decodedData is cleared before conversion, so a failure leaves it null and
                    // not holding stale output.
                    decodedData = null;

                    using (var pcmStream = new WaveFormatConversionStream(decodedWaveFormat, speexStream))
                    {
                        // Setting this to null stops the finally block from disposing a stream
                        // that now belongs to the conversion stream.
                        speexStream = null; // Memory stream is closed when pcmStream is now owner of the memory.

                        decodedData = new byte[pcmStream.Length];
                        // The buffer is sized from the converted length, and a single Read fills
                        // it. The return value is not checked.
                        pcmStream.Read(decodedData, 0, decodedData.Length);
                    }
                }
                finally
                {
                    if (speexStream != null)
                    {
                        speexStream.Dispose();
                    }
                }
            }
            catch (MmException ex)
            {
                throw new AudioCompressionException(Resources.errorDecompressingData, ex);
            }
        }

        /// <summary>
        /// Down sample PCM stream data from its existing sampling rate to a requested sampling rate.
        /// </summary>
        /// <param name="pcmStreamData">The source data which is to be down sampled.</param>
        /// <param name="downSampledData">The resulting byte array.</param>
        /// <param name="downSampledWaveFormat">The wave format to down sample to.</param>
        public void DownSamplePCMStreamDataToFormat(byte[] pcmStreamData, ref byte[] downSampledData, WaveFormat downSampledWaveFormat)
        {
            try
            {
                // Only PCM targets are accepted. The source is always assumed to be the default
                // PCM format.
                if (!downSampledWaveFormat.Encoding.Equals(WaveFormatEncoding.Pcm))
                {
                    throw new PELVOVANInternalErrorException("This method should only be used with PCM wave formatted stream data.");
                }

                WaveMemoryStream waveMemoryStream = null;
                var sourceDataFormat = WaveFormatFactory.CreatePcmFormat(); 

                try
                {
                    waveMemoryStream = new WaveMemoryStream(pcmStreamData, sourceDataFormat);

                    downSampledData = null;
                    using (var downSamplingStream = new WaveFormatConversionStream(downSampledWaveFormat, waveMemoryStream))
                    {
                        waveMemoryStream = null; // Memory stream is closed when pcmStream is now owner of the memory.

                        downSampledData = new byte[downSamplingStream.Length];
                        downSamplingStream.Read(downSampledData, 0, downSampledData.Length);
                    }
                }
                finally
                {
                    if (waveMemoryStream != null)
                    {
                        waveMemoryStream.Dispose();
                    }
                }
            }
            catch (MmException ex)
            {
                throw new AudioCompressionException(Resources.errorDecompressingData, ex);
            }
        }

        /// <summary>
        /// Encode stream data.
        /// </summary>
        /// <param name="sourceDataFormat">The source data format.</param>
        /// <param name="sourceData">The source stream data to be encoded. Including resampling as needed to get to speex. </param>
        /// <param name="speexData">The output speex stream.</param>
        /// <returns>Number of bytes written in the stream.</returns>
        public int EncodeStreamData(WaveFormat sourceDataFormat, byte[] sourceData, ref byte[] speexData)
        {
            WaveStream sourceStream = null;
            try
            {
                // Resampling happens only when the sample rate differs. A source with the right
                // rate but a different channel count or bit depth goes straight to the Speex
                // conversion.
                if (sourceDataFormat.SampleRate != SpeexCompressionManager.SpeexWaveFormat.SampleRate)
                {
                    // Make the source stream the right sample rate and channel count
                    var fmtSampleRatePcm16bitSpeex = SpeexCompressionManager.SpeexWaveFormat;

                    // Shape of the PCM after resampling. At 16 kHz, mono, 16 bits, this gives
                    // 16000 × 1 × 2 = 32000 bytes per second and a block align of 2.
                    int intercomAverageBytesPerSecond = fmtSampleRatePcm16bitSpeex.Channels * fmtSampleRatePcm16bitSpeex.SampleRate * (fmtSampleRatePcm16bitSpeex.BitsPerSample / 8);
                    int intercomBlockAlign = fmtSampleRatePcm16bitSpeex.Channels * (fmtSampleRatePcm16bitSpeex.BitsPerSample / 8);

                    var resampleDecodedFormat = WaveFormat.CreateCustomFormat(
                        sourceDataFormat.Encoding,
                        fmtSampleRatePcm16bitSpeex.SampleRate,
                        fmtSampleRatePcm16bitSpeex.Channels,
                        intercomAverageBytesPerSecond,
                        intercomBlockAlign,
                        fmtSampleRatePcm16bitSpeex.BitsPerSample);

                    // The memory stream is handed to the resampler and stays open while it is read.
                    var pcmStream = new WaveMemoryStream(sourceData, sourceDataFormat);
                    sourceStream = new ResamplerDmoStream(pcmStream, resampleDecodedFormat);
                }
                else
                {
                    // Wave stream is now owned by the ResamplerDMOStream, it'll close it for us when it's done.
                    sourceStream = new WaveMemoryStream(sourceData, sourceDataFormat);
                }

                speexData = null;
                using (var speexStream = new WaveFormatConversionStream(SpeexCompressionManager.SpeexWaveFormat, sourceStream))
                {
                    // Source stream is now owned by the WaveFormatConversionStream, it'll close it for us when it's done.
                    sourceStream = null;

                    speexData = new byte[speexStream.Length];
                    // The value returned is what Read reports. It can be less than the buffer
                    // length, and callers should use it and not speexData.Length.
                    return speexStream.Read(speexData, 0, (int)speexStream.Length);
                }
            }
            catch (MmException ex)
            {
                throw new AudioCompressionException(Resources.cannotCompressData, ex);
            }
            finally
            {
                if (sourceStream != null)
                {
                    sourceStream.Dispose();
                }
            }
        }
    }
}
