using PELVOVAN.Internal.Common.RichText;
using Xunit;

namespace PELVOVAN.Tests.Common
{
    public class RtfParserTests
    {
        [Fact]
        public void PlainTextKeepsVisibleTextAndDropsDestinations()
        {
            const string rtf = @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\*\generator Test;}\f0 Befund:\tab Lunge\par frei\'e4\u8364? ok}";

            Assert.Equal("Befund:\tLunge\rfrei\u00e4\u20ac ok", new RtfParser(rtf).PlainText);
        }

        [Fact]
        public void FieldResultsHiddenTextAndRowsFollowTheSwitches()
        {
            const string rtf = @"{\rtf1{\field{\*\fldinst PAGE}{\fldrslt 3}} a{\v hidden} b\cell c\row}";

            Assert.Equal("3 a b\tc\v", new RtfParser(rtf).PlainText);
            Assert.Equal(" a b\tc", new RtfParser(rtf) { ShowFieldResults = false, ShowTableRowDelimiter = false }.PlainText);
        }

        [Fact]
        public void TextWithoutRtfHeaderIsPlainText()
        {
            var parser = new RtfParser("just text");

            Assert.True(parser.IsPlainText);
            Assert.Equal("just text", parser.PlainText);
        }
    }
}
