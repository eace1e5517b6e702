/*
 * Adds a start and an end text position to the rich text box adorner base, so derived adorners
 * know which span of text to draw over. The constructor stores both pointers as given, without
 * checking their order, and either can be replaced later through the properties.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using PELVOVAN.Reporting.Visuals.Wpf;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class PelvovanRangeAdorner : PelvovanRichTextBoxAdorner
    {
        private TextPointer startPosition;
        private TextPointer endPosition;

        public PelvovanRangeAdorner(UIElement parent, TextPointer start, TextPointer end)
            : base(parent)
        {
            StartPosition = start;
            EndPosition = end;
        }

        public TextPointer StartPosition
        {
            get
            {
                return startPosition;
            }
            set
            {
                startPosition = value;
            }
        }

        public TextPointer EndPosition
        {
            get
            {
                return endPosition;
            }
            set
            {
                endPosition = value;
            }
        }
    }
}
