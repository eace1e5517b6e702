/*
 * Draws a soft blue glow under one position inside a text range and moves that position through
 * the range step by step. The constructor or UpdateRange sets the range, the step and the starting
 * point. Each Progress call advances the point and requests a redraw, and OnRender paints the glow
 * under the point's current character rectangle.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class MovingAdorner : PelvovanRangeAdorner
    {
        #region private members
        private TextPointer movingPosition;
        private RadialGradientBrush brush;
        /// <summary>
        /// Step size in TextPointer symbol offsets for each Progress call. A positive step starts
        /// at StartPosition and walks forward; a zero or negative step starts at EndPosition.
        /// </summary>
        private int distance;
        #endregion private members
        #region public methods
        public MovingAdorner(UIElement owner, TextPointer start, TextPointer end, int dist)
            : base(owner, start, end)
        {
            distance = dist;
            movingPosition = distance > 0 ? StartPosition : EndPosition;
            brush = new RadialGradientBrush();
            // Centre and origin sit low (0.9), so the glow is strongest near the bottom of the
            // rectangle.
            brush.Center = new Point(0.5, 0.9);
            brush.GradientOrigin = new Point(0.5, 0.9);
            brush.RadiusX = 0.5;
            brush.RadiusY = 0.5;
            // Nearly opaque blue at the centre fades to fully transparent blue at the rim.
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(250, 10, 10, 255), 0.0));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(000, 10, 10, 255), 1.0));
        }
        public void UpdateRange(TextPointer start, TextPointer end, int dist)
        {
            StartPosition = start;
            EndPosition = end;
            distance = dist;
            movingPosition = distance > 0 ? StartPosition : EndPosition;
            InvalidateVisual();
        }
        public bool Progress()
        {
            // The position moves only if the new position stays strictly inside the range. With a
            // zero step, neither sign branch holds; leaving the document gives null. In both cases
            // the position stays and false is returned.
            TextPointer nextPos = movingPosition.GetPositionAtOffset(distance);
            if (nextPos != null && (distance > 0 && nextPos.CompareTo(EndPosition) < 0 || distance < 0 && nextPos.CompareTo(StartPosition) > 0))
            {
                movingPosition = nextPos;
                InvalidateVisual();
                return true;
            }
            return false;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect chrect = movingPosition.GetCharacterRect(LogicalDirection.Backward);
            if (!chrect.IsEmpty)
            {
                // The glow covers the lower third of the character box and reaches three heights
                // past each side. For a 15-high character at X=40, the rectangle is 5 high, starts
                // 10 below the character top and runs from X=-5 to X=85.
                double height = chrect.Size.Height / 3.0;
                Point offset = new Point(chrect.X, chrect.Y + chrect.Size.Height * 2.0 / 3.0);
                Size size = new Size(0.0, height);
                Rect r = new Rect(offset, size);
                r.Offset(CalculateOffset());
                r.Inflate(chrect.Height * 3.0, 0.0);
                // Draw the bottom line
                drawingContext.DrawRectangle(brush, null, r);
            }
        }
        #endregion public methods
    }
}
