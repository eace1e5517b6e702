extern alias SupportTool;
using System;
using System.IO;
using System.Text;
using Xunit;

namespace PELVOVAN.Tests.SupportTool
{
    using CsvWriter = SupportTool::CsvWriter;

    public class CsvWriterTests
    {
        private static string Write(Action<CsvWriter> write)
        {
            MemoryStream stream = new MemoryStream();
            using (CsvWriter writer = new CsvWriter(stream))
                write(writer);
            return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
        }

        [Fact]
        public void EveryFieldEndsWithACommaAndEachRowStartsOnANewLine()
        {
            string csv = Write(w =>
            {
                w.WriteStrings(new[] { "Name", "Size" });
                w.WriteObjects(new object[] { "a.txt", 12L, null, true });
            });
            Assert.Equal("\"Name\",\"Size\",\r\n\"a.txt\",12,,True,", csv.Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void DatesKeepTicksAndArraysAreJoined()
        {
            string csv = Write(w => w.WriteObjects(new object[] { new DateTime(2020, 1, 2, 3, 4, 5).AddTicks(7), new[] { "x", "y" }, new byte[] { 1, 2 } }));
            Assert.Equal("\r\n2020-01-02T03:04:05.0000007,x;y,\"1, 2\",", csv.Replace(Environment.NewLine, "\r\n"));
        }

        [Fact]
        public void StringsAreQuotedAndOtherTextOnlyWithACommaOrQuoteAfterItsFirstCharacter()
        {
            string csv = Write(w => w.WriteObjects(new object[] { "say \"hi\", then go", new CommaText("1,2"), new CommaText(",x") }));
            Assert.Equal("\r\n\"say 'hi', then go\",\"1,2\",,x,", csv.Replace(Environment.NewLine, "\r\n"));
        }

        private sealed class CommaText
        {
            private readonly string text;

            public CommaText(string text)
            {
                this.text = text;
            }

            public override string ToString()
            {
                return text;
            }
        }
    }
}
