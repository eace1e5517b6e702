/*
 * Extends BinaryReader with several additions: stream position and length access, string formats
 * BinaryReader lacks, GUID reads, fixed-count array reads, and checking of 4-byte alignment
 * padding. Position and Length go straight to the underlying stream, so the stream must be
 * seekable. Format errors are built through FormatException, which records the stream position at
 * the moment of failure.
 */
using PELVOVAN.Common;
using System;
using System.Text;
using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    class MyBinaryReader : BinaryReader 
    {
        public MyBinaryReader(Stream stream, Encoding enc) : base(stream, enc) { }


        public long Position
        {
            get { return BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public long Length
        {
            get { return BaseStream.Length; }
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so callers write "throw
        /// reader.FormatException()". The message carries the position at the moment of the call.
        /// </summary>
        public StreamFormatException FormatException()
        {
            return new StreamFormatException(base.BaseStream);
        }


        /// <summary>
        /// Replaces BinaryReader's 7-bit encoded length prefix with a plain 4-byte int count of
        /// chars. For example, a prefix of 3 yields the next three chars in the reader's encoding.
        /// </summary>
        public override string ReadString()
        {
            int len = ReadInt32();
            return new string(ReadChars(len));
        }
        /// <summary>
        /// Same as ReadString, but with a 2-byte unsigned count.
        /// </summary>
        public string ReadString2()
        {
            ushort len = ReadUInt16();
            return new string(ReadChars(len));
        }

        public string ReadStringUTF8(int count)
        {
            byte[] buf = ReadBytes(count);
            return System.Text.Encoding.UTF8.GetString(buf, 0, count);
        }

        /// <summary>
        /// Reads bytes up to and including a zero byte and decodes the bytes before it as UTF-8.
        /// The zero is consumed but not returned.
        /// </summary>
        public string ReadStringUTF8()
        {
            byte[] buf = new byte[10000];
            int off = 0;
            while (true) {
                buf[off] = ReadByte();
                if (buf[off] == 0)
                    break;
                off++;
            }
            return System.Text.Encoding.UTF8.GetString(buf, 0, off);
        }

        /// <summary>
        /// Reads chars in the reader's encoding up to a NUL char, which is consumed but not
        /// returned. With UTF-16, "ab" plus its terminator uses 6 bytes.
        /// </summary>
        public string ReadStringUnicode()
        {
            char[] buf = new char[10000];
            int off = 0;
            while (true) {
                buf[off] = ReadChar();
                if (buf[off] == 0)
                break;
                off++;
            }
            return new string(buf, 0, off);
        }

        public string ReadStringChars(int count)
        {
            return new string(base.ReadChars(count));
        }

        /// <summary>
        /// Takes 16 raw bytes in Guid(byte[]) order, which is the order Guid.ToByteArray writes, so
        /// GUIDs round-trip with the writers.
        /// </summary>
        public Guid ReadGuid()
        {
            return new Guid(ReadBytes(16));
        }


        /// <summary>
        /// Consumes zero bytes from pos up to the next multiple of 4, throwing FormatException on
        /// any nonzero byte. For example, pos 13 leaves remainder 1, so 3 bytes are read. With
        /// noPadding true, an already aligned pos reads a full 4 bytes.
        /// </summary>
        public void ReadMod4Pad(long pos, bool noPadding=false)
        {
            pos = pos % 4;
            if ((noPadding || pos != 0) && pos < 4)
            do
            {
                if (ReadByte() != 0)
                    throw FormatException();
                pos++;
            } while (pos < 4);
        }

        public ushort[] ReadUInt16(int count)
        {
            ushort[] v = new ushort[count];
            for (int i = 0; i < count; i++)
                v[i] = ReadUInt16();
            return v;
        }

        public int[] ReadInt32(int count)
        {
            int[] v = new int[count];
            for (int i = 0; i < count; i++)
                v[i] = ReadInt32();
            return v;
        }

        /// <summary>
        /// Reads count values in order; a count of 0 returns an empty array.
        /// </summary>
        public uint[] ReadUInt32(int count)
        {
            uint[] v = new uint[count];
            for (int i = 0; i < count; i++)
                v[i] = ReadUInt32();
            return v;
        }

        public long[] ReadInt64(int count)
        {
            long[] v = new long[count];
            for (int i = 0; i < count; i++)
                v[i] = ReadInt64();
            return v;
        }

        public ulong[] ReadUInt64(int count)
        {
            ulong[] v = new ulong[count];
            for (int i = 0; i < count; i++)
                v[i] = ReadUInt64();
            return v;
        }
    }
}
