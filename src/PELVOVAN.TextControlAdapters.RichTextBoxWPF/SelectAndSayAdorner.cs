/*
 * Draws a numbered marker over a text range: first the line-wrapped highlight, then a tag at the
 * end of the range showing the constructor's number in bold.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Globalization;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class SelectAndSayAdorner : SelectAdorner
    {
        private int nNumber;

        public SelectAndSayAdorner(UIElement parent, TextPointer start, TextPointer end, int number)
            : base(parent, start, end)
        {
            this.nNumber = number;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // HighlightWithLineWrap changes the brush's opacity, but DrawTag reads only its Color,
            // so the tag colours are not affected.
            HighlightWithLineWrap(dc, this.HighlightColor); 

            FormattedText frmtxt = new FormattedText(this.nNumber.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, 
                    new Typeface(this.FontType), this.FontSize, this.FontColor, this.PixelsPerDip);
            frmtxt.TextAlignment = System.Windows.TextAlignment.Center;
            frmtxt.SetFontWeight(FontWeights.Bold);

            DrawTag(dc, this.HighlightColor, frmtxt);
        }
    }
}
