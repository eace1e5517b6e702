using System.Collections.Generic;
using PELVOVAN.TextControlAdapters.WordOffice10;
using Xunit;
using Direction = PELVOVAN.TextControlAdapters.WordOffice10.SelectionAligner.AlignmentDirection;
using DocType = PELVOVAN.TextControlAdapters.WordOffice10.SelectionAligner.WordDocumentType;

namespace PELVOVAN.Tests.Wpf
{
    // SelectionAligner is plain string logic; nothing here loads a WPF or Word type.
    public class SelectionAlignerTests
    {
        private static int[] Align(string text, int start, int end, Direction direction)
        {
            var aligner = new SelectionAligner(start, end, text, new Dictionary<string, string>(), DocType.Regular);
            aligner.Align(direction);
            return new[] { aligner.SelectionStart, aligner.SelectionEnd };
        }

        [Fact]
        public void CellDelimitersBeforeTheSelectionShiftItAndBack()
        {
            // Two "\r\a" cell ends before "ef": one character less each in the HTML form.
            const string text = "ab\r\u0007cd\r\u0007ef";

            Assert.Equal(new[] { 6, 7 }, Align(text, 8, 9, Direction.XamlToHtml));
            Assert.Equal(new[] { 8, 9 }, Align(text, 6, 7, Direction.HtmlToXaml));
        }

        [Fact]
        public void PagerefFieldShiftsBySectionAndBookmarkLengthAndBack()
        {
            // The field " PAGEREF b1 " (14 characters with its begin and end marks) at offset 2
            // moves a selection on it into the HTML text, and the HTML offset maps back.
            const string text = "ab\u0013 PAGEREF b1 \u0015cd";

            Assert.Equal(new[] { 16, 17 }, Align(text, 2, 3, Direction.XamlToHtml));
            Assert.Equal(new[] { 2, 3 }, Align(text, 16, 17, Direction.HtmlToXaml));
            // A selection before any field or delimiter is left as it is.
            Assert.Equal(new[] { 0, 1 }, Align(text, 0, 1, Direction.XamlToHtml));
        }
    }
}
