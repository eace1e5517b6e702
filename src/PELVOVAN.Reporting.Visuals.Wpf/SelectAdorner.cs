/*
 * Base for selection highlights. It holds either one rectangle or a set of rectangles, and offers
 * helpers that fill them with a translucent brush and draw a rounded tag at the right edge of
 * Position. Position is the single rectangle, or the last one in the set, and the tag is placed
 * relative to it. The default colors are a light green highlight and black text.
 */
using System.Windows;
using System.Windows.Media;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    internal class SelectAdorner : PelvovanAdorner
    {
        private double fontSize;
        private string fontType;
        private SolidColorBrush highlightColor;
        private Brush fontColor;

        private Rect[] rects;
        private Rect position;

        public SelectAdorner(UIElement sibling, Rect rect, double pixelPerDip) : base(sibling)
        {
            SetPosition(rect);
            FontSize = pixelPerDip;
            FontType = "Segoe UI";
            HighlightColor =
                new SolidColorBrush(Color.FromArgb(255,
                    160, 255, 160));
            FontColor = Brushes.Black;
        }

        /// <summary>
        /// At least one rectangle is needed, because an empty array fails when its last element is
        /// read for Position.
        /// </summary>
        public SelectAdorner(UIElement sibling, Rect[] rects, double pixelPerDip) : base(sibling)
        {
            this.rects = rects;
            FontSize = pixelPerDip;
            FontType = "Segoe UI";
            HighlightColor =
                new SolidColorBrush(Color.FromArgb(255,
                    160, 255, 160));
            FontColor = Brushes.Black;

            SetPosition(rects[rects.Length - 1]);
        }

        public double FontSize { get => fontSize; set => fontSize = value; }
        public string FontType { get => fontType; set => fontType = value; }
        public SolidColorBrush HighlightColor { get => highlightColor; set => highlightColor = value; }
        public Brush FontColor { get => fontColor; set => fontColor = value; }

        protected Rect Position => position;

        private void SetPosition(Rect position)
        {
            this.position = position;
        }

        protected void Highlight(DrawingContext drawingContext, SolidColorBrush color, int x, int y)
        {
            // Setting Opacity fades the caller's brush everywhere it is used and also affects
            // the pen below; a frozen brush throws.
            color.Opacity = 0.4;
            var pen = new Pen(color, 0.5);

            // With the single-rectangle constructor rects stays null, so only Position is filled.
            if (rects == null)
            {
                drawingContext.DrawRectangle(color, pen, Position);
                return;
            }
            foreach (var rect in rects)
                drawingContext.DrawRectangle(color, pen, rect);
        }

        protected void DrawTag(DrawingContext drawingContext, SolidColorBrush color, FormattedText label)
        {
            // Draw tag
            var tagFillColor = color.Color;
            tagFillColor.A = 180;
            // The border color halves each channel, so the default light green (160,255,160) gives
            // (80,127,80).
            var tagDrawColor = Color.FromRgb((byte)(color.Color.R / 2), (byte)(color.Color.G / 2),
                (byte)(color.Color.B / 2));

            var tagFill = new LinearGradientBrush(color.Color, tagFillColor, 90);
            // The tag is a square as tall as Position, centered on its right edge, then moved
            // right by a quarter of its height and up by half. For Position (10,20,100,16), the
            // rectangle (110,20,0,16) inflates to (102,20,16,16) and is offset to (106,12,16,16).
            var tagRect = new Rect(Position.X + Position.Width, Position.Y, 0, Position.Height);
            tagRect.Inflate(tagRect.Height / 2.0, 0);
            tagRect.Offset(tagRect.Height / 4.0, -tagRect.Height / 2.0);
            var tagArea = new RectangleGeometry(tagRect);
            tagArea.RadiusX = 3;
            tagArea.RadiusY = 3;
            var tagBorderPen = new Pen(new SolidColorBrush(tagDrawColor), 0.5);

            drawingContext.DrawGeometry(tagFill, tagBorderPen, tagArea);
            // Center tag text X
            var tagTextLoc = new Point(tagRect.Left + tagRect.Width / 2.0, tagRect.Top);
            drawingContext.DrawText(label, tagTextLoc);
        }
    }
}
