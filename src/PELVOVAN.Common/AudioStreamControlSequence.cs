/*
 * Builds and checks a framed control message for audio streams, made of a fixed marker, one
 * AudioStreamFlags byte and a trailing XOR checksum byte. Create produces those bytes. The
 * byte-array constructor checks the marker and checksum before copying the input, and Flags reads
 * the byte right after the marker.
 */
using System;
using System.IO;

namespace PELVOVAN.Common
{
    public class AudioStreamControlSequence
    {
        private readonly byte[] _controlSequence;

        private static readonly byte[] Marker = new byte[]
        {
            66, 66, 66, 66, 189, 189, 189, 189, 0, 0, 0, 0, 0, 0
        };

        public AudioStreamControlSequence(AudioStreamFlags flags)
        {
            _controlSequence = Create(flags);
        }

        /// <summary>
        /// Throws unless the input begins with Marker and all of its bytes XOR to zero. An input
        /// shorter than Marker throws IndexOutOfRangeException.
        /// </summary>
        public AudioStreamControlSequence(byte[] sequence)
        {
            for (var i = 0; i < Marker.Length; i++)
            {
                if (sequence[i] != Marker[i])
                {
                    throw new Exception("marker validation: invalid control sequence");
                }
            }

            if (CalculateChecksum(sequence) > 0)
            {
                throw new Exception("checksum validation: invalid control sequence");
            }
            
            
            _controlSequence = new byte[sequence.Length];
            Array.Copy(sequence, _controlSequence, sequence.Length);
        }

        public AudioStreamFlags Flags => (AudioStreamFlags)_controlSequence[Marker.Length];

        public static byte[] Create(AudioStreamFlags flags)
        {
            using (var stream = new MemoryStream())
            {
                stream.Write(Marker, 0, Marker.Length);
                stream.WriteByte((byte)flags);
                // The checksum is the XOR of every byte written before it, so the XOR over the
                // whole result is zero; for example, 3, 5 and checksum 6 give 3^5^6 = 0.
                stream.WriteByte(CalculateChecksum(stream.ToArray()));

                return stream.ToArray();
            }
        }
        
        /// <summary>
        /// Returns the stored array itself, not a copy.
        /// </summary>
        public byte[] ToArray() => _controlSequence;
        
        private static byte CalculateChecksum(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Because this starts from data[0], an empty array throws IndexOutOfRangeException.
            var result = data[0];

            for (var i = 1; i < data.Length; i++)
            {
                result ^= data[i];
            }

            return result;
        }      
    }
}
