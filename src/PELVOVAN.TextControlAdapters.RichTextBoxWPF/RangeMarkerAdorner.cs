/*
 * Outlines a text range with bracket marks at both ends and an underline, in a colour chosen at
 * random on each render. OnRender snaps the start to an insertion position and writes it back into
 * StartPosition. If the range fits on one line, it draws a single underline. Otherwise it walks
 * insertion positions to find line wraps and underlines each visual line on its own.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class RangeMarkerAdorner : PelvovanRangeAdorner
    {
         #region public methods
        public RangeMarkerAdorner(UIElement owner, TextRange range)
            : base(owner, range.Start, range.End)
        {

        }
        internal AnchorInfo AnchorProperties { get; set; }
 #endregion public methods

        #region protected methods
         protected override void OnRender(DrawingContext drawingContext) 
         {
            // A new colour is picked on every render: red 0–254, green 128–254 and blue 255 minus
            // red. pen is the opaque 3-wide underline pen; pen2 is the thinner, slightly
            // transparent bracket pen.
            Random rnd = new Random();
            byte red   = (byte) rnd.Next(255);
            byte green = (byte)(rnd.Next(127) + 128);
            byte blue  = (byte)(255 - red);
            Pen pen    = new Pen(new SolidColorBrush(Color.FromArgb(255, red, green, blue)), 3);
            Pen pen2   = new Pen(new SolidColorBrush(Color.FromArgb(200, red, green, blue)), 1.5);
            Rect rectStart, rectEnd;

            // Initialize the start and end position
            StartPosition = StartPosition.GetInsertionPosition(LogicalDirection.Forward);
            // StartPosition was moved forward to an insertion position, so the start bracket sits
            // where a caret can stand; this change persists into later renders.
            rectStart = StartPosition.GetCharacterRect(LogicalDirection.Backward);
            rectEnd = EndPosition.GetCharacterRect(LogicalDirection.Backward);

            // Both end rectangles are shifted by the same CalculateOffset vector before any check
            // or drawing.
            Vector offset = CalculateOffset();
            rectStart.Offset(offset);
            rectEnd.Offset(offset);

            // Nothing at all is drawn if either end has no layout rectangle.
            if (!rectStart.IsEmpty && !rectEnd.IsEmpty)
            {
                // Each end gets a vertical bar with two 2-unit ticks pointing into the range,
                // giving a [ shape at the start and a ] shape at the end.
                drawingContext.DrawLine(pen2, rectStart.BottomLeft, rectStart.TopLeft);
                drawingContext.DrawLine(pen2, rectEnd.BottomRight, rectEnd.TopRight);
                drawingContext.DrawLine(pen2, rectStart.TopRight, new Point(rectStart.Right + 2,
                                                                            rectStart.Top));
                drawingContext.DrawLine(pen2, rectStart.BottomRight, new Point(rectStart.Right + 2,
                                                                               rectStart.Bottom));
                drawingContext.DrawLine(pen2, rectEnd.TopLeft, new Point(rectEnd.Left - 2,
                                                                         rectEnd.Top));
                drawingContext.DrawLine(pen2, rectEnd.BottomLeft, new Point(rectEnd.Left - 2,
                                                                            rectEnd.Bottom));
                
                // Bottoms are compared as truncated integers, so fractional differences on one
                // line don't count as a wrap. A lower end bottom means the range spans several
                // lines.
                if ((int)rectEnd.Bottom > (int)rectStart.Bottom)
                {
                    TextPointer nextPos = null;
                    TextPointer positer = StartPosition;
                    // Walks insertion positions while the walker is before EndPosition. rectStart
                    // always marks where the line currently being underlined begins.
                    while(positer.GetOffsetToPosition(EndPosition) > 0)
                    {
                        Rect rect = positer.GetCharacterRect(LogicalDirection.Forward);
                        rect.Offset(offset);
                        nextPos = positer.GetNextInsertionPosition(LogicalDirection.Forward);

                        // At the document end, the walker compares with itself, which forces the
                        // final branch below and ends the loop.
                        if (nextPos == null)
                            nextPos = positer;

                        Rect nextRect = nextPos.GetCharacterRect(LogicalDirection.Forward);
                        nextRect.Offset(offset);
                        // The next position lies on a lower line. The current line is underlined
                        // from its start to the current character, and the next line begins at
                        // nextRect.
                        if ((int)nextRect.Bottom > (int)rect.Bottom)
                        {
                            drawingContext.DrawLine(pen,
                                                    new Point(rectStart.Right, rectStart.Bottom),
                                                new Point(rect.Left, rectStart.Bottom));
                            rectStart = nextRect;
                        }
                        else
                        {
                            // Once the next position reaches EndPosition, the last underline runs
                            // to the end bracket at the last line's bottom, and the walk stops.
                            if (nextPos.GetOffsetToPosition(EndPosition) <= 0 || nextPos == positer)
                            {
                                drawingContext.DrawLine(pen,
                                                new Point(rectStart.Right, rectStart.Bottom),
                                                new Point(rectEnd.Left, rectStart.Bottom));
                                break; 
                            }
                        }
                        positer = nextPos;
                    }
                }
                else
                {
                    // Single-line case: one underline runs from the start bracket to the end
                    // bracket.
                    drawingContext.DrawLine(pen, rectStart.BottomRight, rectEnd.BottomLeft);
                }
            }
        }
        #endregion protected methods
    }
}
