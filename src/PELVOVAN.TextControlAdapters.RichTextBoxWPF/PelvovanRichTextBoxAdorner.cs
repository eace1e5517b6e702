/*
 * Adorner base that finds the RichTextBox it decorates and gives derived adorners what they need
 * to draw over its text: the box itself, the offset from the box's origin to the adorner's own
 * coordinates, and the display scale for text. The box and the scale are resolved once, in the
 * constructor.
 */
using System.Diagnostics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Reporting.Visuals.Wpf;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class PelvovanRichTextBoxAdorner : PelvovanAdorner
    {
        private double pixelsPerDip;
        private RichTextBox rtb;

        public PelvovanRichTextBoxAdorner(UIElement parent) : base(parent)
        {
            if (parent is RichTextBox)
            {
                rtb = (RichTextBox)parent;                
            }
            else
            {
                DependencyObject dObj = (DependencyObject)parent;

                // Walks up the visual parents until it finds a RichTextBox; if the root is reached
                // first, rtb stays null and CalculateOffset throws later.
                do
                {
                    dObj = VisualTreeHelper.GetParent(dObj);
                }
                while (dObj != null && !(dObj is RichTextBox));

                rtb = (RichTextBox)dObj;
            }
            this.pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;            
        }

        protected RichTextBox RTB
        {
            get
            {
                return rtb;
            }
        }

        /// <summary>
        /// Maps the box's origin to screen coordinates and back into this adorner's space, giving
        /// the shift that moves character rectangles taken from the box into drawing coordinates.
        /// </summary>
        protected Vector CalculateOffset()
        {
            if (rtb == null) { throw new PELVOVANInternalErrorException(nameof(rtb)); }

            Stopwatch sw = Stopwatch.StartNew();
            Point ptLocationScreen = rtb.PointToScreen(new Point(0, 0));
            Point ptLocationThis = this.PointFromScreen(ptLocationScreen);
            sw.Stop();
            return new Vector(ptLocationThis.X, ptLocationThis.Y);
        }

        protected double PixelsPerDip
        {
            get
            {
                return this.pixelsPerDip;
            }
        }
    }
}
