using System.IO;
using System.Text;
using PELVOVAN.Internal.Common.SapiBlobs;
using Xunit;

namespace PELVOVAN.Tests.Common
{
    public class WordListBlobTests
    {
        private static MemoryStream Blob(int leadingInt, uint[] wordOffsets, params string[] words)
        {
            var stream = new MemoryStream();
            var writer = new SapiResourcesBinaryWriter(stream, Encoding.Unicode);
            writer.Write(leadingInt);
            writer.Write(words.Length);
            foreach (uint offset in wordOffsets)
            {
                writer.Write(offset);
            }

            for (int i = 0; i < 18 + words.Length; i++)
            {
                writer.Write(0);
            }

            foreach (string word in words)
            {
                writer.WriteStringUnicode(word);
            }

            writer.Flush();
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void FlatWordListIsReadFromItsBlob()
        {
            var list = new WordList(Blob(0, new uint[] { 0, 6, 11 }, "Lunge", "Herz"));

            Assert.Equal(2, list.GetNumWords());
            Assert.Equal(new[] { "Lunge", "Herz" }, list.GetWL());
        }

        [Fact]
        public void LeadingValueAndWordOffsetsAreChecked()
        {
            Assert.Throws<StreamFormatException>(() => new WordList(Blob(1, new uint[] { 0, 6, 11 }, "Lunge", "Herz")));
            Assert.Throws<StreamFormatException>(() => new WordList(Blob(0, new uint[] { 0, 5, 11 }, "Lunge", "Herz")));
        }
    }
}
