/*
 * A BinaryReader subclass used by the acoustic model parser. It offers the same position access,
 * NUL-terminated and counted strings, GUID reads and fixed-count array reads as MyBinaryReader,
 * but has no Length, no 2-byte-count string and no padding checks. Position reads and sets the
 * underlying stream, so that property and FormatException both need a seekable stream.
 */
using PELVOVAN.Common;
using System;
using System.Text;
using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    class SapiResourcesBinaryReader : BinaryReader 
    {
        public SapiResourcesBinaryReader(Stream stream, Encoding enc) : base(stream, enc) { }


        public long Position
        {
            get { return BaseStream.Position; }
            set { BaseStream.Position = value; }
        }

        public StreamFormatException FormatException()
        {
            return new StreamFormatException(base.BaseStream);
        }


        /// <summary>
        /// Uses a 4-byte char count instead of BinaryReader's 7-bit encoded length.
        /// </summary>
        public override string ReadString()
        {
            int len = ReadInt32();
            return new string(ReadChars(len));
        }

        public string ReadStringUTF8(int count)
        {
            byte[] buf = ReadBytes(count);
            return System.Text.Encoding.UTF8.GetString(buf, 0, count);
        }

        /// <summary>
        /// Stops at the first zero byte, which is consumed but left out of the decoded text.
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
        /// Reads a NUL-terminated string in the reader's encoding. The terminator is consumed but
        /// not returned.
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
        /// Takes 16 raw bytes in Guid(byte[]) order, matching Guid.ToByteArray.
        /// </summary>
        public Guid ReadGuid()
        {
            return new Guid(ReadBytes(16));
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
        /// The acoustic model header uses this for its 12- and 32-value blocks.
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
