/*
 * Adorner that highlights one or more cell rectangles and draws a bold, centred tag beside them.
 * The tag reads "Select" for index 0 and the index number otherwise. The text is sized with the
 * DPI that is read once in the constructor.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;


namespace PELVOVAN.Reporting.Visuals.Wpf
{
    internal class SelectAndSayAdorner : SelectAdorner
    {
        private readonly string _words;
        private double _pixelsPerDip;
        public SelectAndSayAdorner(UIElement element, Rect cellBounds, int index, double fontSize) : 
            base(element, cellBounds, fontSize)
        {
            // Index 0 gives "Select"; any other index gives its digits, so index 3 shows "3" and
            // index -1 shows "-1".
            _words = index == 0 ? "Select" : index.ToString();
            // PixelsPerDip is read from this adorner once at construction and reused on every
            // render, so FormattedText is scaled for the display's DPI.
            _pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        public SelectAndSayAdorner(UIElement element, Rect[] cellBounds, int index, double fontSize) :
            base(element, cellBounds, fontSize)
        {
            _words = index == 0 ? "Select" : index.ToString();
            _pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Highlight(drawingContext, HighlightColor, -3, 0);

            FormattedText wordWord = new FormattedText(
                string.Concat(_words),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontType),
                FontSize,
                FontColor, _pixelsPerDip)
            { TextAlignment = TextAlignment.Center };

            wordWord.SetFontWeight(FontWeights.Bold);
            // The tag is drawn in the same HighlightColor as the highlight, and after it, so the
            // bold text sits on top of the highlight.
            DrawTag(drawingContext, HighlightColor, wordWord);
        }
    }
}
