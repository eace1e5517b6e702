// Stand-in for DevExpress.Xpf.RichEdit.RichEditControl, DevExpress.XtraRichEdit.IRichEditControl /
// DocumentLayoutUnit and DevExpress.Office.Utils.Units (DevExpress RichEdit for WPF, not served):
// the members the code calls. It lays out nothing, so every layout rectangle is empty.
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentLayoutUnit
    {
        Document,
        Twip,
        Pixel
    }

    public interface IRichEditControl
    {
        Rectangle ViewBounds { get; }

        System.Drawing.Point GetContentOffset();
    }
}

namespace DevExpress.Office.Utils
{
    /// <summary>Unit conversions: a document unit is 1/300 inch, a twip 1/1440 inch.</summary>
    public static class Units
    {
        public static Rectangle DocumentsToPixels(this Rectangle rect, float dpiX, float dpiY)
        {
            return Scale(rect, dpiX / 300f, dpiY / 300f);
        }

        public static Rectangle TwipsToPixels(this Rectangle rect, float dpiX, float dpiY)
        {
            return Scale(rect, dpiX / 1440f, dpiY / 1440f);
        }

        private static Rectangle Scale(Rectangle rect, float fx, float fy)
        {
            return new Rectangle((int)(rect.X * fx), (int)(rect.Y * fy), (int)(rect.Width * fx), (int)(rect.Height * fy));
        }
    }
}

namespace DevExpress.Xpf.RichEdit
{
    public class RichEditView
    {
        public float ZoomFactor { get; set; } = 1f;
    }

    public class RichEditControl : Control, IRichEditControl
    {
        /// <summary>The full name of this assembly.</summary>
        public const string DLL = "DevExpress.Xpf.RichEdit.v19.2, Version=19.2.7.0, Culture=neutral, PublicKeyToken=null";

        public RichEditControl()
        {
            Document = new Document();
            ActiveView = new RichEditView();
            VerticalScrollBar = new ScrollBar();
            HorizontalScrollBar = new ScrollBar();
            VerticalRuler = new Border();
            HorizontalRuler = new Border();
            LayoutUnit = DocumentLayoutUnit.Pixel;
            DpiX = 96f;
            DpiY = 96f;
        }

        public Document Document { get; private set; }
        public bool ReadOnly { get; set; }
        public RichEditView ActiveView { get; private set; }
        public DocumentLayoutUnit LayoutUnit { get; set; }
        public float DpiX { get; private set; }
        public float DpiY { get; private set; }

        public Visibility VerticalScrollBarVisibility { get; set; }
        public Visibility HorizontalScrollBarVisibility { get; set; }
        public Visibility VerticalRulerVisibility { get; set; }
        public Visibility HorizontalRulerVisibility { get; set; }
        public ScrollBar VerticalScrollBar { get; private set; }
        public ScrollBar HorizontalScrollBar { get; private set; }
        public object VerticalRuler { get; private set; }
        public object HorizontalRuler { get; private set; }

        Rectangle IRichEditControl.ViewBounds
        {
            get { return new Rectangle(0, 0, (int)ActualWidth, (int)ActualHeight); }
        }

        System.Drawing.Point IRichEditControl.GetContentOffset()
        {
            return System.Drawing.Point.Empty;
        }

        /// <summary>Copies the selected text to the clipboard.</summary>
        public void Copy()
        {
            Clipboard.SetText(Document.GetText(Document.Selection));
        }

        /// <summary>Replaces the selection by the clipboard text.</summary>
        public void Paste()
        {
            if (!ReadOnly && Clipboard.ContainsText())
            {
                Document.Replace(Document.Selection, Clipboard.GetText());
            }
        }

        public Rectangle GetLayoutPhysicalBoundsFromPosition(DocumentPosition pos)
        {
            return Rectangle.Empty;
        }
    }
}
