/*
 * Extends BinaryWriter with the write-side counterparts of MyBinaryReader: position access,
 * null-terminated and length-prefixed strings, GUIDs, arrays and zero padding. AppLex saves
 * through it, so the saved bytes follow the layout MyBinaryReader parses.
 */
using PELVOVAN.Common;
using System;
using System.Text;
using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    class MyBinaryWriter : BinaryWriter
    {
        public MyBinaryWriter(Stream stream, Encoding enc) : base(stream, enc) { }

        public long Position
        {
            get
            {
                return BaseStream.Position;
            }
            // Flushes before moving, so pending output lands at the old position.
            set
            {
                Flush();
                BaseStream.Position = value;
            }
        }
        /// <summary>
        /// Writes the chars in the writer's encoding, then a 2-byte zero. With UTF-16 that is 2 *
        /// Length + 2 bytes.
        /// </summary>
        public void WriteStringUnicode(string v)
        {
            Write(v.ToCharArray());
            Write((short)0);
        }

        /// <summary>
        /// Pairs with MyBinaryReader.ReadString: a 4-byte char count and no terminator.
        /// </summary>
        public void WriteLenStringUnicode(string v)
        {
            Write(v.Length);
            Write(v.ToCharArray());
        }

        public void WriteStringUTF8(string v)
        {
            Write(Encoding.UTF8.GetBytes(v));
            Write((byte)0);
        }

        public void Write(Guid d)
        {
            Write(d.ToByteArray());
        }

        public void Write(uint[] v)
        {
            foreach (uint e in v)
                Write(e);
        }

        public void Write(long[] v)
        {
            foreach (long e in v)
                Write(e);
        }

        public void WritePad(int count)
        {
            for (int i = 0; i < count; i++)
                Write((byte)0);
        }

        /// <summary>
        /// Mirrors ReadMod4Pad: pos 13 writes 3 zeros, and noPadding with an aligned pos writes 4.
        /// </summary>
        public void WriteMod4Pad(long pos, bool noPadding=false)
        {
            pos = pos % 4;
            if (noPadding || pos != 0)
                while (pos < 4)
                {
                    Write((byte)0);
                    pos++;
                }
        }
    }
}
