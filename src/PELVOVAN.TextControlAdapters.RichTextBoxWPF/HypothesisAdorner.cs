/*
 * Draws a hint string as an overlay next to a TextPointer in the adorned rich text box, in gray
 * Calibri on a translucent whitesmoke box. The constructor sets the style defaults, and each
 * property can replace them before rendering. OnRender measures the text and drops leading words
 * while it is wider than the box, then shifts it left if it would run past the right edge.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class HypothesisAdorner : PelvovanRichTextBoxAdorner
    {
        private TextPointer position;

        private string text;

        private double fontSize;

        private string fontType;

        private SolidColorBrush highlightColor;

        private SolidColorBrush fontColor;

        #region Properties and Constructor

        /// <summary>
        /// The defaults are set before Position and Text, so later setter calls override them, not
        /// the reverse.
        /// </summary>
        public HypothesisAdorner(UIElement adornedElement, TextPointer position, string text)
            : base(adornedElement)
        {
            FontSize = 12;

            FontType = "Calibri";

            SolidColorBrush whitesmoke = new SolidColorBrush(Colors.WhiteSmoke);

            whitesmoke.Opacity = 0.9;

            HighlightColor = whitesmoke;

            FontColor = Brushes.Gray;

            Position = position;

            Text = text;
        }

        public TextPointer Position
        {
            get => this.position;
            set => this.position = value;
        }

        public string Text
        {
            get => this.text;
            set => this.text = value;
        }

        public double FontSize
        {
            get => this.fontSize;
            set => this.fontSize = value;
        }

        public string FontType
        {
            get => this.fontType;
            set => this.fontType = value;
        }

        public SolidColorBrush HighlightColor
        {
            get => this.highlightColor;
            set => this.highlightColor = value;
        }

        public SolidColorBrush FontColor
        {
            get => this.fontColor;
            set => this.fontColor = value;
        }

        #endregion

        #region Override-Methods

        protected override void OnRender(DrawingContext drawingContext)
        {
            string textClone = (string)Text.Clone();

            // A null or empty Text draws nothing.
            if (string.IsNullOrEmpty(textClone))
            {
                // nothing to do
                return;
            }

            // Create the formatted text based on the properties set.
            FormattedText formattedText = new FormattedText(textClone, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontType), FontSize, FontColor, PixelsPerDip);

            // The rectangle of the character after Position gives the anchor; availableWidth is
            // the room from it to the box's right edge.
            Rect rect = Position.GetCharacterRect(LogicalDirection.Forward);
            double availableWidth = RTB.ActualWidth - rect.X;

            // Cut off word at beginning, so the popup can always been shown if the cursor is at the end
            while (formattedText.Width > RTB.ActualWidth)
            {
                // A text without spaces cannot be shortened, so a single long word is drawn at
                // full width.
                if (textClone.IndexOf(' ') < 0)
                {
                    break;
                }

                // Drops the leading word.
                textClone = textClone.Substring(textClone.IndexOf(' ') + 1);

                // Text ending in a space can become empty here; the loop then stops and keeps the
                // last measured text.
                if (string.IsNullOrEmpty(textClone))
                {
                    break;
                }

                // For example, "alpha beta gamma" becomes "...beta gamma" and then "...gamma"; the
                // "..." holds no space, so each pass removes one real word.
                textClone = "..." + textClone;
                formattedText = new FormattedText(textClone, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(FontType), FontSize, FontColor, PixelsPerDip);
            }

            // An empty rectangle from GetCharacterRect means no anchor location, so nothing is
            // drawn.
            if (!rect.IsEmpty)
            {
                Vector vector = this.CalculateOffset();

                rect.Offset(vector);

                Rect highlight = new Rect(rect.Location, new Size(formattedText.Width, formattedText.Height));

                if (!highlight.IsEmpty)
                {
                    Rect rectBackground;
                    Point startPoint;

                    // Check if word would cross the sourcecode margin and if so, change the position
                    if (formattedText.Width <= availableWidth)
                    {
                        startPoint = highlight.Location;
                    }
                    else
                    {
                        // For example, with availableWidth 50 and a text width of 120, the start
                        // moves 70 to the left so the right end lines up with the edge.
                        startPoint = new Point(highlight.Location.X - (formattedText.Width - availableWidth), highlight.Location.Y);
                    }

                    rectBackground = new Rect(startPoint, new Size(formattedText.Width, formattedText.Height));

                    // Draw the formatted text into the drawing context.
                    drawingContext.DrawRectangle(HighlightColor, null, rectBackground);
                    // The background box and the text share startPoint and size, so the box covers
                    // the text exactly.
                    drawingContext.DrawText(formattedText, startPoint);
                }
            }
        }

        #endregion
    }
}
