/*
 * Shows a labelled WPF overlay over a Word range. The constructor asks the Word window for the
 * range's screen rectangle in pixels and extends it by the label offset and by paragraph spacing.
 * It picks the owner as either a WPF window or the Word HWND, and keeps an inverted device
 * transform for converting pixels into WPF units. OnLoaded and every LocationChanged event query
 * Word again and move the window, so it stays over the range. DetachAndClose clears the owner and
 * closes the window, while Dispose releases only the held range.
 */
using log4net.Core;
using PELVOVAN.Internal.Common;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Microsoft.Office.Interop.Word;
using Application = Microsoft.Office.Interop.Word.Application;
using Window = System.Windows.Window;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
  /// <summary>
  /// Interaction logic for SelectionHighlightWindow.xaml.
  /// </summary>
  public sealed partial class SelectionHighlightWindow : Window, IDisposable
  {
    public SelectionHighlightWindow(int occurrence, Range highlightRange, Microsoft.Office.Interop.Word.Window activeWordWindow, IntPtr wordWindowHandle, Window visualRoot)
    {
      // Only the constructor takes this per-instance lock within this class.
      lock (_syncRoot)
      {
        InitializeComponent();

        _wordRange = highlightRange;
        // Non-positive occurrences show a no-break space instead of a number. Numbers are
        // formatted with the invariant culture.
        Label = occurrence > 0 ? occurrence.ToString(System.Globalization.CultureInfo.InvariantCulture) : "\xa0";
        // The window is its own data context, so XAML bindings can read Label.
        DataContext = this;
        _wordWindowHandle = wordWindowHandle;
        _wordWindow = activeWordWindow;

        if (visualRoot == null)
        {
          // Without a WPF owner, the native Word window becomes the owner. The setting stays on
          // this window after the helper goes out of scope.
          var wip = new WindowInteropHelper(this) { Owner = wordWindowHandle };
        }
        else
        {
          Owner = visualRoot;
        }

        LocationChanged += OnLocationChanged;

        int left, top, width, height;

        try
        {
          // If Word cannot report the rectangle, the constructor returns early, leaving the size,
          // position and transform fields unset.
          _wordWindow.GetPoint(out left, out top, out width, out height, highlightRange);
        }
        catch (Exception ex) // Out-of-memory, rpc down
        {
          PELVOVANContainer.CurrentLog.Error(
            string.Format("Document.Windows[1].GetPoint failed for Range(Start={0},End={1})", highlightRange.Start, highlightRange.End), ex);
          return;
        }

        var paragraphs = highlightRange.Paragraphs;
        var firstParagraph = paragraphs.First;
        var lastParagraph = paragraphs.Last;
        var application = highlightRange.Application;
        var firstParagraphRange = firstParagraph.Range;
        var lastParagraphRange = lastParagraph.Range;

        // wdFirstCharacterLineNumber returns line numbers, converted to float. They are compared
        // with a 0.1 tolerance below.
        var pageNumberWhereRangeStartOccurs = Convert.ToSingle(highlightRange[WdInformation.wdFirstCharacterLineNumber]);
        var pageNumberWhereFirstCharOfFirstParagraphOccurs = Convert.ToSingle(firstParagraphRange[WdInformation.wdFirstCharacterLineNumber]);
        var pageNumberWhereLastCharOfLastParagraphOccurs = Convert.ToSingle(lastParagraphRange.Characters.Last[WdInformation.wdFirstCharacterLineNumber]);

        // The first paragraph's spacing above is counted only when the range starts on that
        // paragraph's first line. The spacing is converted from points to pixels.
        var spaceBefore = Math.Abs(pageNumberWhereRangeStartOccurs - pageNumberWhereFirstCharOfFirstParagraphOccurs) < 0.1 ? application.PointsToPixels(firstParagraph.SpaceBefore) : 0;
        // The last paragraph's spacing below is counted only when the range starts on the same
        // line as the last paragraph's last character.
        var spaceAfter = Math.Abs(pageNumberWhereRangeStartOccurs - pageNumberWhereLastCharOfLastParagraphOccurs) < 0.1 ? application.PointsToPixels(lastParagraph.SpaceAfter) : 0;

        // The intermediate COM objects are released here. highlightRange itself is kept in
        // _wordRange and released in Dispose.
        System.Runtime.InteropServices.Marshal.ReleaseComObject(lastParagraphRange);
        lastParagraphRange = null;
        System.Runtime.InteropServices.Marshal.ReleaseComObject(firstParagraphRange);
        firstParagraphRange = null;
        System.Runtime.InteropServices.Marshal.ReleaseComObject(application);
        application = null;
        System.Runtime.InteropServices.Marshal.ReleaseComObject(lastParagraph);
        lastParagraph = null;
        System.Runtime.InteropServices.Marshal.ReleaseComObject(firstParagraph);
        firstParagraph = null;
        System.Runtime.InteropServices.Marshal.ReleaseComObject(paragraphs);
        paragraphs = null;

        // For example, if PointsToPixels returns 8, _spaceBefore is 10 - 8 = 2. The window then
        // starts 2 pixels above the range and is 2 pixels taller, minus any spacing after.
        _spaceBefore = LabelGridOffset.Value - spaceBefore;

        _uiTargetPoint = new Point(left, top - _spaceBefore);
        _uiDesiredSize = new Size(width + LabelGridOffset.Value, height + _spaceBefore - spaceAfter);

        // Take applicable user scaling into account.

        PresentationSource source = null;

        _matrixTransform = Matrix.Identity;

        if (visualRoot != null)
        {
          source = PresentationSource.FromVisual(visualRoot);
        }
        else
        {
          source = PresentationSource.FromVisual(this);
        }

        // At 150 percent scaling, TransformToDevice scales by 1.5 and its inverse by 1/1.5, so 300
        // device pixels become 200 WPF units. Without a source, the identity matrix is kept.
        if (source != null && source.CompositionTarget != null)
        {
          _matrixTransform = source.CompositionTarget.TransformToDevice;
          _matrixTransform.Invert(); // NOTE: Need to invert because we are converting from transformed to device-independent (WPF) value.
        }
        else
        {
          PELVOVANContainer.CurrentLog.Warn(
            "Could not derive transformation from PresentationSource::TransformToDevice. HighlightWindow caret upto the word range display may not be aligned for low dpi users. ");
        }

        var xforms = new Vector(_uiTargetPoint.X, _uiTargetPoint.Y);
        // The transformed point is not applied below: Left and Top take the raw pixel values until
        // OnLoaded moves the window through MoveHighlightTargetElement.
        xforms = _matrixTransform.Transform(xforms);

        var rasterizedsize = new Vector(_uiDesiredSize.Width, _uiDesiredSize.Height);
        // The converted size is stored and reused by every later move.
        rasterizedsize = _matrixTransform.Transform(rasterizedsize);

        _uiDesiredSize.Width = rasterizedsize.X;
        _uiDesiredSize.Height = rasterizedsize.Y;

        Left = _uiTargetPoint.X;
        Top = _uiTargetPoint.Y;

        Width = _uiDesiredSize.Width;
        Height = _uiDesiredSize.Height;
      }
    }

    /// <summary>
    /// Space added on top of RECT.
    /// </summary>
    public static GridLength LabelGridOffset
    {
      // A new value is returned on each read: 10 units added to the width and used in the top
      // offset.
      get { return new GridLength(10.0); }
    }

    public string Label
    {
      get;
      set;
    }

    /// <summary>
    /// Part of IDisposable implementation.
    /// </summary>
    public void Dispose()
    {
      // Releases only the range; the window still has to be closed through DetachAndClose.
      System.Runtime.InteropServices.Marshal.ReleaseComObject(_wordRange);
    }

    /// <summary>
    /// Detach from the parent HWND. Gracefully.
    /// </summary>
    public void DetachAndClose()
    {
      // When no WPF owner was set, the native owner was assigned through WindowInteropHelper, so
      // it is cleared the same way.
      if (Owner == null)
      {
        var windowInteropHelper = new WindowInteropHelper(this);
        windowInteropHelper.Owner = IntPtr.Zero;
      }
      else
      {
        Owner = null;
      }

      // The handler is removed before Hide and Close, so moves during closing do not query Word
      // again.
      LocationChanged -= OnLocationChanged;
      Hide();
      Close();
    }

    /// <summary>
    /// Position the highlight window based on the last known location.
    /// </summary>
    public void UpdatePosition()
    {
      // Before loading, the move is skipped; OnLoaded performs the first placement.
      if (IsLoaded == false)
        return;

      int left, top, width, height;

      try
      {
        _wordWindow.GetPoint(out left, out top, out width, out height, _wordRange);
      }
      catch (Exception ex) // Out-of-memory, rpc down
      {
        PELVOVANContainer.CurrentLog.Error(string.Format("Document.Windows[1].GetPoint failed for Range(Start={0},End={1})", _wordRange.Start, _wordRange.End), ex);
        return;
      }

      // Runs the move on the window's dispatcher and waits for it. The top is offset by
      // _spaceBefore truncated to an integer, and the size keeps the constructor's value.
      Dispatcher.Invoke(new Action(() => MoveHighlightTargetElement(left, top - (int)_spaceBefore)));
    }

    void MoveHighlightTargetElement(int left, int top)
    {
      try
      {
        // Translate from device pixels to device-independent units.
        var xforms = new Vector(left, top);
        xforms = _matrixTransform.Transform(xforms);

        Left = xforms.X;
        Top = xforms.Y;

        Width = _uiDesiredSize.Width;
        Height = _uiDesiredSize.Height;
      }
      catch (Exception ex)
      {
        PELVOVANContainer.CurrentLog.Warn("Got exceptin while calling SelectionHighlightWindow::UpdatePosition.", ex);
      }
    }

    void OnLoaded(object sender, RoutedEventArgs e)
    {
      try
      {
        // Places the window at the pixel point computed in the constructor, this time converted
        // through the stored transform.
        MoveHighlightTargetElement((int)_uiTargetPoint.X, (int)_uiTargetPoint.Y);
      }
      catch (Exception ex)
      {
        PELVOVANContainer.CurrentLog.Error(string.Format("HostMovement failed for HWND 0x{0} , message = {1}", _hWindowToParentTo.ToString("X8"), ex.Message), ex);
      }
    }

    void OnClosed(object sender, EventArgs e)
    {
    }

    void OnLocationChanged(object sender, EventArgs e)
    {
      // A move of the window triggers a fresh query of the range's position, so the window returns
      // to the range.
      UpdatePosition();
    }

    readonly Microsoft.Office.Interop.Word.Window _wordWindow;
    readonly double _spaceBefore;
    readonly Range _wordRange;
    readonly IntPtr _wordWindowHandle;
    readonly object _syncRoot = new object();
    readonly Size _uiDesiredSize;
    Point _uiTargetPoint;
    Matrix _matrixTransform;

    IntPtr _hWindowToParentTo = IntPtr.Zero;
  }
}
