/*
 * A BinaryWriter subclass offering position access that flushes before seeking, NUL-terminated
 * strings in the writer's encoding or UTF-8, and GUIDs in Guid.ToByteArray order.
 */
using PELVOVAN.Common;
using System;
using System.Text;
using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
    class SapiResourcesBinaryWriter : BinaryWriter
    {
        public SapiResourcesBinaryWriter(Stream stream, Encoding enc) : base(stream, enc) { }

        public long Position
        {
            get { return BaseStream.Position; }
            set {
                Flush();
                BaseStream.Position = value;
            }
        }

        public void WriteStringUnicode(string v)
        {
            Write(v.ToCharArray());
            // The terminator is a 2-byte zero, which forms one NUL char when the writer uses
            // 2-byte chars.
            Write((short)0);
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
    }
}
