/*
 * Draws a short italic note as an adorner. The text is shortened from the front until it fits the
 * width of a text area. It is then drawn on a translucent highlight box anchored at the top-left
 * of an html area. If the note is wider than the gap between the text area's right edge and the
 * html area's left edge, it is shifted left by the excess. The pixels-per-dip value used for
 * measuring is read once, in the constructor.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    internal class HypothesisAdorner : PelvovanAdorner
    {
        private readonly Rect hmtlArea;
        private readonly Rect textArea;
        private string text;
        private readonly double ppd;
        private double fontSize;
        private string fontType;
        private SolidColorBrush highlightColor;
        private SolidColorBrush fontColor;

        public HypothesisAdorner(UIElement sibling, Rect htmlArea, string text, Rect textArea) : base(sibling)
        {
            this.textArea = textArea;
            this.hmtlArea = htmlArea;
            FontSize = 12;
            FontType = "Segoe UI";
            var color = new SolidColorBrush(Colors.WhiteSmoke);
            color.Opacity = 0.9;
            HighlightColor = color;
            FontColor = Brushes.DarkBlue;
            Text = text;
            // This is read from this element's DPI during construction and stays fixed in the
            // readonly field afterwards.
            ppd = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        public string Text { set => text = value; }
        public double FontSize { get => fontSize; set => fontSize = value; }
        public string FontType { get => fontType; set => fontType = value; }
        public SolidColorBrush HighlightColor { get => highlightColor; set => highlightColor = value; }
        public SolidColorBrush FontColor { get => fontColor; set => fontColor = value; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var noteText = (string) this.text.Clone();
            if (string.IsNullOrEmpty(noteText))
                return;

            var formattedText = new FormattedText(this.text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(FontType), FontSize, FontColor, ppd);
            formattedText.TextAlignment = TextAlignment.Left;
            var noteTxt = formattedText;

            // Italic annotation
            noteTxt.SetFontStyle(FontStyles.Italic);

            // Align with edge of html
            var dx1 = Math.Abs(this.textArea.Right - this.hmtlArea.Left);

            // Fit within max width
            while (noteTxt.Width > this.textArea.Width)
            {
                // Each pass drops everything up to the first space and puts "..." in front. So
                // "alpha beta gamma" becomes "...beta gamma", then "gamma", which has no space
                // left, and the loop stops there even if the text is still too wide. The ellipsis
                // sticks to the first word, so it is dropped together with that word on the next
                // pass.
                noteText = noteText.Substring(noteText.IndexOf(' ') + 1);
                if ((string.IsNullOrEmpty(noteText) || !noteText.Contains(" ")) && noteTxt.Width > this.textArea.Width)
                    break;

                noteText = "..." + noteText;
                noteTxt = new FormattedText(noteText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(FontType), FontSize, FontColor, ppd);
            }

            // For example, with dx1 = 100 and a note 140 wide, X moves 40 to the left of the html
            // area's left edge, while Y stays at the area's top.
            var noteTxtLoc = noteTxt.Width <= dx1
                ? this.hmtlArea.Location
                : new Point(this.hmtlArea.Location.X - (noteTxt.Width - dx1), this.hmtlArea.Location.Y);

            // Draw hightlight area 
            var noteTxtRect = new Rect(noteTxtLoc, new Size(noteTxt.Width, noteTxt.Height));
            // The box is drawn first so that the text is painted over it.
            drawingContext.DrawRectangle(HighlightColor, null, noteTxtRect);

            // Draw text
            drawingContext.DrawText(noteTxt, noteTxtLoc);
        }
    }
}
