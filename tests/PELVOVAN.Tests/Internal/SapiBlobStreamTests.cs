using System;
using System.IO;
using System.Text;
using PELVOVAN.Internal.Common.SapiBlobs;
using Xunit;

namespace PELVOVAN.Tests.Internal
{
    public class SapiBlobStreamTests
    {
        [Fact]
        public void WriterAndReaderRoundTripStringsGuidsAndPadding()
        {
            var guid = Guid.NewGuid();
            var stream = new MemoryStream();
            var writer = new MyBinaryWriter(stream, Encoding.Unicode);
            writer.WriteStringUnicode("Befund");
            writer.WriteLenStringUnicode("Lunge");
            writer.WriteStringUTF8("Größe");
            writer.Write(guid);
            writer.WriteMod4Pad(writer.Position);
            writer.Write(new uint[] { 7, 8 });
            writer.Flush();

            stream.Position = 0;
            var reader = new MyBinaryReader(stream, Encoding.Unicode);
            Assert.Equal("Befund", reader.ReadStringUnicode());
            Assert.Equal("Lunge", reader.ReadString());
            Assert.Equal("Größe", reader.ReadStringUTF8());
            Assert.Equal(guid, reader.ReadGuid());
            reader.ReadMod4Pad(reader.Position);
            Assert.Equal(0, reader.Position % 4);
            Assert.Equal(new uint[] { 7, 8 }, reader.ReadUInt32(2));
            Assert.Equal(stream.Length, reader.Position);
        }

        [Fact]
        public void NonZeroPaddingIsAFormatError()
        {
            var reader = new MyBinaryReader(new MemoryStream(new byte[] { 1, 2, 3, 4 }), Encoding.Unicode);
            reader.ReadByte();
            Assert.Throws<StreamFormatException>(() => reader.ReadMod4Pad(reader.Position));
        }
    }
}
