using System;
using System.Windows;
using System.Windows.Media;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    /// <summary>
    /// Marks the text that is being played back: a blue underline below the range, or, with
    /// verbose playback highlighting configured, a coloured rectangle over it whose colour
    /// follows the qualifier index.
    /// </summary>
    internal class PlaybackAdorner : PelvovanAdorner, IDisposable
    {
        private static readonly Color[] QualifierColors =
        {
            Color.FromArgb(96, 10, 10, 255),
            Color.FromArgb(96, 0, 160, 0),
            Color.FromArgb(96, 255, 140, 0),
            Color.FromArgb(96, 200, 0, 200)
        };

        private Rect range;
        private int qualifierIndex;

        public PlaybackAdorner(UIElement adornedElement, Rect range, int qualifierIndex)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            this.range = range;
            this.qualifierIndex = qualifierIndex;
        }

        public Rect Range => range;

        /// <summary>
        /// Moves the mark to a new range and repaints it.
        /// </summary>
        public void UpdateRange(Rect newRange, int newQualifierIndex)
        {
            range = newRange;
            qualifierIndex = newQualifierIndex;
            InvalidateVisual();
        }

        public void Dispose()
        {
            range = Rect.Empty;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (range.IsEmpty)
            {
                return;
            }

            if (PELVOVAN.Internal.Common.Configuration.Reporting.VerbosePlaybackHighlighting)
            {
                var color = QualifierColors[Math.Abs(qualifierIndex) % QualifierColors.Length];
                drawingContext.DrawRectangle(new SolidColorBrush(color), null, range);
                return;
            }

            // The underline is the bottom sixth of the range, at least two units high.
            var height = Math.Max(2.0, range.Height / 6.0);
            var underline = new Rect(range.Left, range.Bottom - height, range.Width, height);
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(250, 10, 10, 255)), null, underline);
        }
    }
}
