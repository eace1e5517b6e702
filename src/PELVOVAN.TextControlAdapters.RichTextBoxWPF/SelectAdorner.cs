/*
 * Base for adorners that highlight a text range and draw a small labelled tag at its end. Derived
 * classes call HighlightWithLineWrap and then DrawTag from OnRender, and both methods use
 * CalculateOffset to move character rectangles into adorner space. UpdatePending starts true, is
 * cleared through AdornerLayerUpdated and is raised again when the tag cannot be placed because
 * layout is not valid.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using PELVOVAN.Reporting.Visuals.Wpf;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class SelectAdorner : PelvovanRangeAdorner
    {
        private bool updatePending = true;
        private double fontSize;
        private string fontType;
        private SolidColorBrush highlightColor;
        private Brush fontColor;

        public SelectAdorner(UIElement parent, TextPointer start, TextPointer end)
            : base(parent, start, end)
        {
            this.FontSize = 12;
            // The font family name comes from resources; the size 12 and the colours set here are
            // only defaults that callers may replace.
            this.FontType = ResourceLoader.GetString("KalimatiFont");
            HighlightColor = new SolidColorBrush(Color.FromArgb(255, 160, 255, 160));
            FontColor = Brushes.Black;
        }

        public bool UpdatePending
        {
            get
            {
                return updatePending;
            }
            set
            {
                updatePending = value;
            }
        }

        public double FontSize
        {
            get
            {
                return this.fontSize;
            }
            set
            {
                this.fontSize = value;
            }
        }

        public string FontType
        {
            get
            {
                return this.fontType;
            }
            set
            {
                this.fontType = value;
            }
        }

        public SolidColorBrush HighlightColor
        {
            get
            {
                return highlightColor;
            }
            set
            {
                highlightColor = value;
            }
        }

        public Brush FontColor
        {
            get
            {
                return this.fontColor;
            }
            set
            {
                this.fontColor = value;
            }
        }

        public void AdornerLayerUpdated()
        {
            this.updatePending = false;
        }

        protected void HighlightWithLineWrap(DrawingContext dc, SolidColorBrush clrBrush)
        {
            // clrLightBrush is the same object as clrBrush, so the 0.4 opacity also applies to the
            // caller's brush and to the border pen drawn with it.
            SolidColorBrush clrLightBrush = clrBrush;
            clrLightBrush.Opacity = 0.4;
            Pen border = new Pen((Brush)clrBrush, 0.5);
            Rect rect = this.StartPosition.GetCharacterRect(LogicalDirection.Forward);
            Rect charRect = this.EndPosition.GetCharacterRect(LogicalDirection.Forward);

            // If either end has no character rectangle, nothing is drawn.
            if (rect.IsEmpty == false && charRect.IsEmpty == false)
            {
                Vector offset = CalculateOffset();
                rect.Offset(offset);
                charRect.Offset(offset);

                // Bottoms are compared as whole numbers: a start bottom of 20.6 and an end bottom
                // of 40.2 become 20 and 40, so the range is treated as wrapping over several
                // lines.
                if ((int)charRect.Bottom > (int)rect.Bottom)
                {
                    TextPointer cachedPointer;
                    // Walks each insertion position. rect collects the current line from its first
                    // character; whenever the next position sits lower, the line is closed at the
                    // current character and drawn, and a new line starts at the next position.
                    for (TextPointer pointer = this.StartPosition; pointer.GetOffsetToPosition(this.EndPosition) > 0; pointer = cachedPointer)
                    {
                        Rect currentRect = pointer.GetCharacterRect(LogicalDirection.Forward);
                        currentRect.Offset(offset);
                        cachedPointer = pointer.GetNextInsertionPosition(LogicalDirection.Forward);
                        if (cachedPointer == null)
                        {
                            cachedPointer = pointer;
                        }

                        Rect cachedRect = cachedPointer.GetCharacterRect(LogicalDirection.Forward);
                        cachedRect.Offset(offset);
                        if ((int)cachedRect.Bottom > (int)currentRect.Bottom)
                        {
                            rect.Union(currentRect);
                            dc.DrawRectangle((Brush)clrLightBrush, border, rect);
                            rect = cachedRect;
                        }
                        else if (cachedPointer.GetOffsetToPosition(this.EndPosition) <= 0)
                        {
                            // Once the next position reaches the end, the last line is stretched
                            // to the end character and drawing stops.
                            rect.Union(charRect);
                            dc.DrawRectangle((Brush)clrLightBrush, border, rect);
                            return;
                        }
                    }
                }
                else
                {
                    rect.Union(charRect);
                    dc.DrawRectangle((Brush)clrLightBrush, border, rect);
                }
            }            
        }
        
        protected void DrawTag(DrawingContext dc, SolidColorBrush clrBrush, FormattedText text)
        {
            Color clrLighter = clrBrush.Color;
            clrLighter.A = 180;            
            // The border colour halves each channel, so 160, 255, 160 becomes 80, 127, 80; the
            // fill runs from the full colour to the same colour at alpha 180.
            Color darker = Color.FromRgb((byte)(clrBrush.Color.R / 2), (byte)(clrBrush.Color.G / 2), (byte)(clrBrush.Color.B / 2));
            LinearGradientBrush HlBrush = new LinearGradientBrush(clrBrush.Color, clrLighter, 90);

            Rect rect = EndPosition.GetCharacterRect(LogicalDirection.Forward);
            // When the end has no rectangle because layout is not valid yet, the tag is skipped
            // and UpdatePending is set again; the highlight drawn before this call stays.
            if (rect.IsEmpty && !this.EndPosition.HasValidLayout)
            {
                updatePending = true;
                return;
            }

            // With a character height of 16, the tag grows by 8 on each side and then moves 4
            // right and 8 up; if that puts its top above 0, it is pushed back down to 0.
            rect.Inflate(rect.Height / 2, 0);
            rect.Offset(rect.Height / 4, -(rect.Height / 2));
            if (rect.Top < 0)
            {
                rect.Offset(0, Math.Abs(rect.Top));
            }


            RectangleGeometry rctGeom = new RectangleGeometry(rect);
            rctGeom.RadiusX = 3;
            rctGeom.RadiusY = 3;

            Pen border = new Pen((Brush)new SolidColorBrush(darker), 0.5);
            dc.DrawGeometry((Brush)HlBrush, border, (Geometry)rctGeom);

            Point margin = rect.BottomLeft;
            // The text is placed on the top edge at the tag's horizontal centre, and callers set
            // centred alignment so the label is centred on that point.
            margin = new Point(rect.Left + rect.Width / 2, rect.Top);

            dc.DrawText(text, margin);
        }
    }
}
