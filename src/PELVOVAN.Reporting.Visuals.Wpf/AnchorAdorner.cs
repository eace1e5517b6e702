/*
 * Draws a fading, speech-bubble-shaped label next to a piece of adorned text, showing an anchor's
 * name over a yellowish gradient, and optionally tints every supplied rectangle. The constructors
 * read colours, the font and a highlight duration, then set Show to true, which starts a
 * System.Timers.Timer when the duration is positive. Each timer tick lowers the shared opacity and
 * asks the dispatcher to re-render. When opacity runs out, the adorner hides itself. Dispose stops
 * and releases the timer.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core;
using System;
using System.Globalization;
using System.Timers;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;


namespace PELVOVAN.Reporting.Visuals.Wpf
{
    internal class AnchorAdorner : PelvovanAdorner, IDisposable
    {
        /// <summary>
        /// Never empty: the first constructor wraps a single rectangle and the second rejects null
        /// or empty input. The last entry places the bubble, and every entry is tinted in Preset
        /// edit mode.
        /// </summary>
        private readonly Rect[] RenderArea;
        /// <summary>
        /// Stays null when VisibilityDuration is zero or negative, so the label then remains until
        /// Show is set to false.
        /// </summary>
        private readonly Timer fadeOutTimer;
        private readonly Color HighlightingColor;
        private readonly Color TextColor;
        private bool bShow;
        /// <summary>
        /// Read by OnRender on the UI thread and changed by timer ticks on a pool thread; it runs
        /// from 1 toward 0 in steps of 0.2.
        /// </summary>
        private double opacity;
        private double pixelsPerInch;
        private bool UpdateisPending;
        private int _FontSize;
        private string _FontType;
        private int visibilityDuration;

        internal AnchorAdorner(UIElement adornedElement, Rect renderArea, AnchorInfo anchorAnchor)
            : base(adornedElement)
        {
            Set_VisibilityDuration(TextControlAdapters.AnchorHighlightDurationMs);
            FontSize = 11;
            FontType = "Calibri";

            // Falls back to the named colour only when the conversion yields null.
            TextColor = (System.Windows.Media.Color?)ColorConverter.ConvertFromString(TextControlAdapters.AnchorTextColor) ?? System.Windows.Media.Colors.DarkOliveGreen;
            HighlightingColor = (System.Windows.Media.Color?)ColorConverter.ConvertFromString(TextControlAdapters.AnchorHighlightColor) ?? System.Windows.Media.Colors.Yellow;
            RenderArea = new[] { renderArea };
            AnchorProperties = anchorAnchor;

            if (VisibilityDuration > 0)
            {
                // The interval is a fifth of the duration, and each tick removes 0.2 opacity, so
                // the fade spans about the whole duration; for example, 1000 ms gives a 200 ms
                // tick.
                fadeOutTimer = new Timer(VisibilityDuration / 5d);
                fadeOutTimer.Elapsed += fadeOutTimer_Elapsed;
            }

            // Set last, once the timer exists, so the setter can start the fade and request the
            // first render.
            Show = true;
            pixelsPerInch = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        /// <summary>
        /// When complex formattting happens, we have to deal with multiple rectangles. The last is always the text item
        /// </summary>
        internal AnchorAdorner(UIElement adornedElement, Rect[] renderAreas, AnchorInfo anchorAnchor, int fontSize)
            : base(adornedElement)
        {
            Set_VisibilityDuration(TextControlAdapters.AnchorHighlightDurationMs);
            FontSize = fontSize;
            FontType = "Calibri";

            TextColor = (Color?)ColorConverter.ConvertFromString(TextControlAdapters.AnchorTextColor) ?? System.Windows.Media.Colors.DarkOliveGreen;
            HighlightingColor = (Color?)ColorConverter.ConvertFromString(TextControlAdapters.AnchorHighlightColor) ?? System.Windows.Media.Colors.Yellow;

            // Guarded here because OnRender indexes the final element.
            if (renderAreas == null || renderAreas.Length == 0)
            {
                throw new ArgumentException(a.v(-2036981511));
            }

            RenderArea = renderAreas;
            AnchorProperties = anchorAnchor;

            if (VisibilityDuration > 0)
            {
                fadeOutTimer = new Timer(VisibilityDuration / 5d);
                fadeOutTimer.Elapsed += fadeOutTimer_Elapsed;
            }

            Show = true;
            pixelsPerInch = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        public bool UpdatePending
        {
            get => UpdateisPending;
            set => UpdateisPending = value;
        }

        public int FontSize
        {
            get => _FontSize;
            set => _FontSize = value;
        }

        public string FontType
        {
            get => _FontType;
            set => _FontType = value;
        }

        public bool Show
        {
            get => bShow;
            set
            {
                bShow = value;

                // reset the opacity to 100%
                opacity = 1;

                // see if we have to stop fading-out (eg. if hiding within the fade-out)
                if (fadeOutTimer != null)
                {
                    if (bShow)
                    {
                        fadeOutTimer.Start();
                    }
                    else
                    {
                        fadeOutTimer.Stop();
                    }
                }

                // The setter also runs from timer ticks off the UI thread, so InvalidateVisual is
                // marshalled through the dispatcher in that case.
                if (Dispatcher.CheckAccess())
                {
                    InvalidateVisual();
                }
                else
                {
                    Dispatcher.Invoke(InvalidateVisual);
                }
            }
        }

        public int VisibilityDuration => visibilityDuration;

        private void Set_VisibilityDuration(int value)
        {
            visibilityDuration = value;
        }


        internal AnchorInfo AnchorProperties { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose pattern: http://msdn.microsoft.com/en-us/library/b1yfkh5e(VS.71).aspx
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && fadeOutTimer != null)
            {
                fadeOutTimer.Stop();
                fadeOutTimer.Elapsed -= fadeOutTimer_Elapsed;
                fadeOutTimer.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds all brushes and geometry on every call so the current opacity applies to the
        /// bubble, its border and its text.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!Show)
            {
                return;
            }

            var brushText = new SolidColorBrush(TextColor)
            {
                Opacity = opacity
            };

            var text = new FormattedText(
                AnchorProperties.Name,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontType),
                FontSize,
                brushText, pixelsPerInch)
            {
                TextAlignment = System.Windows.TextAlignment.Center
            };
            text.SetFontStyle(FontStyles.Italic);

            var startColor = HighlightingColor;
            // The gradient's end is the highlight darkened to 90% brightness, and the border is
            // darkened again; for example, B 1.0 gives 0.9, then 0.81.
            var hsbColor = HSBColor.FromColor(HighlightingColor);

            hsbColor.B = hsbColor.B * 0.9;
            var endColor = hsbColor.ToColor();

            hsbColor.B = hsbColor.B * 0.9;
            var borderColor = hsbColor.ToColor();

            var histogramGradient = new LinearGradientBrush(startColor, endColor, 90d)
            {
                Opacity = opacity
            };

            var borderBrush = new SolidColorBrush(borderColor)
            {
                Opacity = opacity
            };

            // The bubble attaches to the last rectangle, the text item when several are given.
            var rThisAnchor = RenderArea[RenderArea.Length - 1];

            // Inflate widens by 2 on each side and Offset moves the rectangle, so the left edge
            // ends at Right+2 and the top at Top-2; for example, Right 100, Top 50 and text width
            // 30 give x 102, y 48, width 34.
            var textRect = new Rect(rThisAnchor.Right, rThisAnchor.Top, text.Width, text.Height);
            textRect.Inflate(2, 0);
            textRect.Offset(4, -2);

            var borderPen = new Pen(borderBrush, 0.5);

            // The bottom-left corner has no radius because the bubble's tail sits there.
            var radius = new CornerRadius(4, 4, 4, 0);

            var chatBubble = new StreamGeometry();
            using (var context = chatBubble.Open())
            {
                var isStroked = borderPen != null;

                // The figure is closed and filled, so after the tail it returns to this start
                // point and the gradient fills the outline.
                context.BeginFigure(textRect.TopLeft + new Vector(0, radius.TopLeft), histogramGradient != null, true);

                context.ArcTo(new Point(textRect.TopLeft.X + radius.TopLeft, textRect.TopLeft.Y),
                    new Size(radius.TopLeft, radius.TopLeft),
                    90, false, SweepDirection.Clockwise,
                    isStroked, true);

                context.LineTo(textRect.TopRight - new Vector(radius.TopRight, 0), isStroked, true);

                context.ArcTo(
                    new Point(textRect.TopRight.X, textRect.TopRight.Y + radius.TopRight),
                    new Size(radius.TopRight, radius.TopRight),
                    90, false, SweepDirection.Clockwise,
                    isStroked, true);

                context.LineTo(textRect.BottomRight - new Vector(0, radius.BottomRight), isStroked, true);

                context.ArcTo(
                    new Point(textRect.BottomRight.X - radius.BottomRight, textRect.BottomRight.Y),
                    new Size(radius.BottomRight, radius.BottomRight),
                    90, false, SweepDirection.Clockwise,
                    isStroked, true);

                // Draws the tail as a small notch pointing down-left, 2 units past the rectangle's
                // corner, before returning to the corner.
                context.LineTo(textRect.BottomLeft + new Vector(4, 0), isStroked, true);
                context.LineTo(textRect.BottomLeft + new Vector(-2, 2), isStroked, true);
                context.LineTo(textRect.BottomLeft, isStroked, true);
            }

            drawingContext.DrawGeometry(histogramGradient, borderPen, chatBubble);

            var p = textRect.BottomLeft;

            // With centred alignment, FormattedText treats this x as the middle of the text, so
            // the label centres on the bubble.
            p = new Point(textRect.Left + (textRect.Width / 2), textRect.Top-1);

            drawingContext.DrawText(text, p);

            // Highlight all RenderAreas
            // but only, if we are in edit mode
            if (AnchorProperties.EditMode == EditModes.Preset)
            {
                // These tints use a fixed 0.2 opacity and do not follow the fade.
                foreach (var rect in RenderArea)
                {
                    var brush = new SolidColorBrush(HighlightingColor)
                    {
                        Opacity = 0.2
                    };

                    drawingContext.DrawRectangle(brush, null, rect);
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread because the timer has no synchronising object.
        /// </summary>
        private void fadeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            opacity -= 0.2;

            // see, if we have to stop
            if (opacity <= 0)
            {
                opacity = 1;
                Show = false;
            }

            // Always marshalled here, since this handler never runs on the UI thread.
            Dispatcher.Invoke(InvalidateVisual);
        }
    }
}
