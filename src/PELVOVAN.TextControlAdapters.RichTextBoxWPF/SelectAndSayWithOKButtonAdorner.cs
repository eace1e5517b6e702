/*
 * Draws the same highlight and end tag as the numbered marker, but labels the tag with the
 * resource string under the key OK, in semibold, instead of a number.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class SelectAndSayWithOKButtonAdorner : SelectAdorner
    {
        public SelectAndSayWithOKButtonAdorner(UIElement parent, TextPointer start, TextPointer end)
            : base(parent, start, end)
        {            
        }

        protected override void OnRender(DrawingContext dc)
        {
            HighlightWithLineWrap(dc, this.HighlightColor);

            // The label text, font and colours are read on every render, so changes to FontType,
            // FontSize or FontColor appear the next time the adorner renders.
            FormattedText frmtxt = new FormattedText(ResourceLoader.GetString("OK"), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(this.FontType), this.FontSize, this.FontColor, this.PixelsPerDip);
            frmtxt.TextAlignment = System.Windows.TextAlignment.Center;
            frmtxt.SetFontWeight(FontWeights.SemiBold);

            DrawTag(dc, this.HighlightColor, frmtxt);
        }
    }
}
