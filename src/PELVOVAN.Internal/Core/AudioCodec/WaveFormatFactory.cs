namespace PELVOVAN.Internal.Core
{
    using System;
    using System.IO;
    using System.Linq;
    using NAudio.Wave;
    using PELVOVAN.Internal.Core.AudioCodec;

    /// <summary>
    /// The wave formats of the product and the WaveFormat members it used that the NAudio package
    /// does not have (they were additions of the renamed NAudio copy the code was written for).
    /// </summary>
    internal static class WaveFormatFactory
    {
        /// <summary>
        /// The PCM format of the product: 16000 Hz, 16 bits, mono.
        /// </summary>
        public static WaveFormat CreatePcmFormat()
        {
            return new WaveFormat(16000, 16, 1);
        }

        /// <summary>
        /// The Speex format of the product: Speex 16 is <see cref="SpeexCompressionManager.SpeexWaveFormat"/>
        /// (two frames of 51.5 bytes per 103-byte block, 2575 bytes per second); Speex 28 has one
        /// frame per 52-byte block, 2600 bytes per second, with the same extra data.
        /// </summary>
        public static WaveFormat CreatePelvovanSpeexFormat(bool speex28)
        {
            if (!speex28)
            {
                return SpeexCompressionManager.SpeexWaveFormat;
            }

            byte[] extraData = SpeexCompressionManager.SpeexExtraData;
            return CreateCustomFormat(WaveFormatEncoding.Extensible, 16000, 1, 2600, 52, 16, extraData.Length, extraData.Length, extraData);
        }

        /// <summary>
        /// A format with extra data: extraSize bytes of extraData (of extraDataLength bytes) follow
        /// the format fields.
        /// </summary>
        public static WaveFormat CreateCustomFormat(WaveFormatEncoding tag, int sampleRate, int channels, int averageBytesPerSecond, int blockAlign, int bitsPerSample, int extraSize, int extraDataLength, byte[] extraData)
        {
            if (extraSize > extraDataLength || extraDataLength > extraData.Length)
            {
                throw new ArgumentException("extraSize");
            }

            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(18 + extraSize);
                writer.Write((short)tag);
                writer.Write((short)channels);
                writer.Write(sampleRate);
                writer.Write(averageBytesPerSecond);
                writer.Write((short)blockAlign);
                writer.Write((short)bitsPerSample);
                writer.Write((short)extraSize);
                writer.Write(extraData, 0, extraSize);
                stream.Position = 0;
                return new WaveFormatExtraData(new BinaryReader(stream));
            }
        }

        /// <summary>
        /// The extra data of a format (the bytes that follow its fields); empty when it has none.
        /// </summary>
        public static byte[] ExtraData(this WaveFormat format)
        {
            WaveFormatExtraData withExtraData = format as WaveFormatExtraData;
            if (withExtraData == null)
            {
                return new byte[0];
            }

            return withExtraData.ExtraData.Take(format.ExtraSize).ToArray();
        }

        /// <summary>
        /// A copy of a format, with its extra data.
        /// </summary>
        public static WaveFormat Copy(this WaveFormat format)
        {
            if (!(format is WaveFormatExtraData))
            {
                return WaveFormat.CreateCustomFormat(format.Encoding, format.SampleRate, format.Channels, format.AverageBytesPerSecond, format.BlockAlign, format.BitsPerSample);
            }

            byte[] extraData = format.ExtraData();
            return CreateCustomFormat(format.Encoding, format.SampleRate, format.Channels, format.AverageBytesPerSecond, format.BlockAlign, format.BitsPerSample, extraData.Length, extraData.Length, extraData);
        }

        /// <summary>
        /// Reads a wave stream from where it stands to its end.
        /// </summary>
        public static byte[] ToArray(this WaveStream stream)
        {
            using (MemoryStream result = new MemoryStream())
            {
                byte[] buffer = new byte[Math.Max(stream.WaveFormat.AverageBytesPerSecond, 4096)];
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    result.Write(buffer, 0, read);
                }

                return result.ToArray();
            }
        }
    }
}
