/*
 * Computes WPF rectangles for document positions and ranges in a DevExpress WPF rich edit control,
 * and uses them to create anchor, select, playback, hypothesis and state-indicator adorners
 * through base-class helpers. Physical layout bounds are converted from the control's layout unit
 * to pixels and shifted by the control's content offset. VisibleDocumentRect starts at that same
 * offset, so FitToVisibleDocument can clip range rectangles against it. The adorner parent is the
 * control itself. Its LayoutUpdated event replays an anchor list that was remembered by
 * HighlightAnchors, once, and then forgets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using DevExpress.Office.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.Xpf.RichEdit;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Reporting.Visuals.Wpf;
using AnchorAdorner = PELVOVAN.Reporting.Visuals.Wpf.AnchorAdorner;
using Color = System.Windows.Media.Color;
using Control = System.Windows.Controls.Control;
using Point = System.Drawing.Point;
using Rect = System.Windows.Rect;
using Rectangle = System.Drawing.Rectangle;
using RichEditControl = DevExpress.Xpf.RichEdit.RichEditControl;
using SelectAdorner = PELVOVAN.Reporting.Visuals.Wpf.SelectAdorner;
using Size = System.Windows.Size;
using StateIndicatorAdorner = PELVOVAN.Reporting.Visuals.Wpf.StateIndicatorAdorner;

namespace PELVOVAN.TextControlAdapters.DXRichEdit
{
    /// <summary>
    /// Manages anchor adorners using DXRichEdit library.
    /// </summary>
    internal class DxAdornerManager : DocumentAdornerManager
    {
        /// <summary>
        /// The control that every layout query, position lookup and adorner layer lookup in this
        /// class goes through.
        /// </summary>
        private readonly RichEditControl mRichEditControl;

        /// <summary>
        /// A copy of the anchors passed to HighlightAnchors with aRemember set. It stays null until
        /// then, and OnLayoutUpdated consumes it and sets it back to null.
        /// </summary>
        private List<DxRichEditAnchorInfo> mLastAnchorsHighlighted;

        public DxAdornerManager(RichEditControl aRichEditControl)
        {
            // Any failure, including a null control that makes the event subscription in
            // UpdateAdornerParent throw, is handed to NotifyConstructorFailed rather than rethrown
            // here.
            try
            {
                this.mRichEditControl = aRichEditControl;

                // Sets AdornerParent to the control and subscribes OnLayoutUpdated. The base class
                // is left without a parent until this runs.
                UpdateAdornerParent();
            }
            catch (Exception exc)
            {
                PELVOVANConstructorFailedException.NotifyConstructorFailed(this, exc);
            }
        }

        /// <summary>
        /// Area of documents which is visible in the <see cref="RichEditControl"/>.
        /// </summary>
        public override Rect VisibleDocumentRect
        {
            get
            {
                // Visible and Hidden both keep layout space in WPF, so a hidden scrollbar or ruler
                // still reduces the usable area. Only Collapsed leaves the width at zero.
                var verticalScrollbarWidth = 0;
                if (this.mRichEditControl.VerticalScrollBarVisibility == Visibility.Visible
                    || this.mRichEditControl.VerticalScrollBarVisibility == Visibility.Hidden)
                {
                    verticalScrollbarWidth = (int)this.mRichEditControl.VerticalScrollBar.ActualWidth;
                }

                var horizontalScrollbarheight = 0;
                if (this.mRichEditControl.HorizontalScrollBarVisibility == Visibility.Visible
                    || this.mRichEditControl.HorizontalScrollBarVisibility == Visibility.Hidden)
                {
                    horizontalScrollbarheight = (int)this.mRichEditControl.HorizontalScrollBar.ActualHeight;
                }

                int verticalRulerWidth = 0;
                if (this.mRichEditControl.VerticalRulerVisibility == Visibility.Visible
                    || this.mRichEditControl.VerticalRulerVisibility == Visibility.Hidden)
                {
                    verticalRulerWidth = (int)((FrameworkElement)this.mRichEditControl.VerticalRuler).ActualWidth;
                }

                int horizontalRulerheight = 0;
                if (this.mRichEditControl.HorizontalRulerVisibility == Visibility.Visible
                    || this.mRichEditControl.HorizontalRulerVisibility == Visibility.Hidden)
                {
                    horizontalRulerheight = (int)((FrameworkElement)this.mRichEditControl.HorizontalRuler).ActualHeight;
                }

                // The visible rect starts at the content offset, the same offset
                // PhysRectToPelvovanRect adds, so both use one coordinate space.
                Point controlPos = ((IRichEditControl)this.mRichEditControl).GetContentOffset();

                // Width and height stay zero until the view bounds are known in pixels below.
                var visibleDocRect = new Rect(controlPos.X, controlPos.Y, 0d, 0d);

                Rectangle viewBoundsRect = ((IRichEditControl)this.mRichEditControl).ViewBounds;

                // Document and Twip bounds are converted to pixels and then jump to the Pixel
                // case, so the size subtraction is written only once. Example: a view 800 wide
                // with a 20 px vertical ruler and a 17 px scrollbar gives a width of 763.
                switch (this.mRichEditControl.LayoutUnit)
                {
                    case DocumentLayoutUnit.Document:
                        viewBoundsRect = viewBoundsRect.DocumentsToPixels(
                            this.mRichEditControl.DpiX,
                            this.mRichEditControl.DpiY);

                        goto case DocumentLayoutUnit.Pixel;

                    case DocumentLayoutUnit.Twip:
                        viewBoundsRect = viewBoundsRect.TwipsToPixels(
                            this.mRichEditControl.DpiX,
                            this.mRichEditControl.DpiY);

                        goto case DocumentLayoutUnit.Pixel;

                    case DocumentLayoutUnit.Pixel:
                        // Math.Max keeps the size at zero instead of negative when the rulers and
                        // scrollbars are wider or taller than the view.
                        visibleDocRect.Width = Math.Max(
                            0,
                            (viewBoundsRect.Width - verticalRulerWidth - verticalScrollbarWidth));
                        visibleDocRect.Height = Math.Max(
                            0,
                            (viewBoundsRect.Height - horizontalRulerheight - horizontalScrollbarheight));

                        if (PELVOVANContainer.PlaybackPosTrace)
                        {
                            PELVOVANContainer.PlaybackPosTraceWriteComment(
                                "_visibleDocumentRect = " + visibleDocRect);
                        }

                        return visibleDocRect;
                }

                // Reached only for a LayoutUnit value that none of the cases handle.
                throw new PELVOVANExceptionBase($"Invalid {nameof(DocumentLayoutUnit)} value!", null, true);
            }
        }

        public AnchorAdorner InitAnchorAdorner(DxRichEditAnchorInfo aAnchorInfo)
        {
            // Yields one rectangle per visual line, or none when either end of the range has no
            // layout bounds, for example when it is not laid out.
            var rects = GetRangeRectMultiline(aAnchorInfo.Range);

            if (rects.Length == 0)
            {
                return null;
            }

            // Clipping can remove every rectangle when the anchor is fully scrolled out of view,
            // hence the second length check.
            this.FitToVisibleDocument(ref rects);

            AnchorAdorner adorner = null;

            if (rects.Length > 0)
            {
                // The height hint is the font size scaled by zoom, truncated to int. Example: 12 ×
                // 1.5 gives 18, and 12 × 1.3 = 15.6 gives 15.
                adorner = this.InitAnchorAdorner(
                    rects,
                    aAnchorInfo,
                    (int)(this.mRichEditControl.FontSize * this.mRichEditControl.ActiveView.ZoomFactor));
            }

            return adorner;
        }

        /// <summary>
        /// Initialize and display Select adorner.
        /// </summary>
        /// <param name="aDocRange"></param>
        /// <param name="aOriginLeft"></param>
        public SelectAdorner InitSelectAdorner(DocumentRange aDocRange, int aOriginLeft)
        {
            // Same flow as InitAnchorAdorner, except that the size hint here is passed as an
            // unrounded double.
            var rects = GetRangeRectMultiline(aDocRange);

            if (rects.Length == 0)
            {
                return null;
            }

            this.FitToVisibleDocument(ref rects);

            SelectAdorner adorner = null;

            if (rects.Length > 0)
            {
                adorner = InitSelectAndSayAdorner(
                    rects,
                    aOriginLeft,
                    this.mRichEditControl.FontSize * this.mRichEditControl.ActiveView.ZoomFactor);
            }

            return adorner;
        }

        /// <summary>
        /// Initialize and display Playback adorner.
        /// </summary>
        /// <param name="aDocRange"></param>
        public PlaybackAdorner InitPlaybackAdorner(DocumentRange aDocRange, int aOriginLeft)
        {
            // Uses one bounding rectangle rather than per-line rectangles. GetRangeRect returns
            // Rect.Empty when either end has no layout, and no adorner is made in that case.
            var playbackRect = GetRangeRect(aDocRange);

            if (PELVOVANContainer.PlaybackPosTrace)
            {
                PELVOVANContainer.PlaybackPosTraceWriteComment("InitPlaybackAdorner:" + playbackRect);
            }

            if (playbackRect.IsEmpty)
            {
                return null;
            }

            var adorner = InitPlaybackAdorner(playbackRect, aOriginLeft);

            return adorner;
        }

        /// <summary>
        /// Initialize and display Hypothesis adorner.
        /// Hypothesis adorner only displays a Say "caret" at the passed position.
        /// </summary>
        /// <param name="aPos"></param>
        /// <param name="aObject"></param>
        /// <param name="aLogFullPositionInfo"></param>
        public HypothesisAdorner InitHypothesisAdorner(DocumentPosition aPos, object aObject, ref StringBuilder aLogFullPositionInfo)
        {
            // aLogFullPositionInfo receives the physical and converted rectangles for the caller's
            // logging.
            var positionRect = GetPositionRect(aPos, ref aLogFullPositionInfo);

            if (!positionRect.IsEmpty)
            {
                // Stretches the caret rectangle from the position to the right edge of the visible
                // area. A position beyond that edge gets width 0. VisibleDocumentRect is
                // recomputed on each access.
                positionRect.Width = Math.Max(0, VisibleDocumentRect.Right - positionRect.Left);
                var adorner = InitHypothesisAdorner(positionRect, aObject as string, VisibleDocumentRect);
                return adorner;
            }

            return null;
        }

        /// <summary>
        /// Initialize and display State Indicator adorner.
        /// </summary>
        /// <param name="aColor">Adorner color.</param>
        /// <param name="aOpacity">Adorner opacity.</param>
        public StateIndicatorAdorner InitStateIndicatorAdorner(Color aColor, int aOpacity)
        {
            //Add state indicator adorner to adorner layer
            var adornerLayer = AdornerLayer.GetAdornerLayer(this.mRichEditControl);
            // The layout can be null when the control has no adorner decorator above it. Only a
            // non-null layer gets the new adorner.
            ValidateAdornerLayer(adornerLayer);

            if(adornerLayer == null) return null;

            var newAdorner = new StateIndicatorAdorner(this.mRichEditControl, aColor, aOpacity);

            adornerLayer.Add(newAdorner);

            return newAdorner;
        }

        /// <summary>
        /// Create and display <see cref="AnchorAdorner"/>s for each passed anchor.
        /// </summary>
        /// <param name="aToList"></param>
        /// <param name="aRemember"></param>
        public void HighlightAnchors(List<DxRichEditAnchorInfo> aToList, bool aRemember = false)
        {
            // Existing anchor adorners are always removed first, so the passed list replaces what
            // is shown rather than adding to it.
            RemoveAllAdorners(typeof(AnchorAdorner));

            // Document and selection access must run on the control's dispatcher thread, hence the
            // marshalled loop.
            this.mRichEditControl.InvokeIfRequired(() => {
                foreach (var anchorInfo in aToList)
                {
                    // Skips an anchor whose range fully contains the current selection, so the
                    // anchor under the caret or selection gets no adorner. Example: anchor 10..20
                    // with selection 12..15 is skipped, while selection 8..15 is not.
                    if ((this.mRichEditControl.Document.Selection.Start >= anchorInfo.Range.Start
                         && this.mRichEditControl.Document.Selection.Start <= anchorInfo.Range.End)
                        && this.mRichEditControl.Document.Selection.End <= anchorInfo.Range.End) continue;
                    this.InitAnchorAdorner(anchorInfo);
                }
            });

            if (aRemember)
            {
                // A copy is stored, so the Clear in OnLayoutUpdated does not empty the caller's
                // list.
                this.mLastAnchorsHighlighted = new List<DxRichEditAnchorInfo>(aToList);
            }
        }

        /// <summary>
        /// Remove all adorners of passed adorner type.
        /// </summary>
        /// <param name="aPelvovanAdornerType"></param>
        public void RemoveAllAdorners(Type aPelvovanAdornerType)
        {
            // Only PelvovanAdorner or its subtypes are accepted. Any other type throws
            // ArgumentException.
            if (!aPelvovanAdornerType.IsSubclassOf(typeof(PelvovanAdorner)) && aPelvovanAdornerType != typeof(PelvovanAdorner))
            {
                throw new ArgumentException(
                    $"Passed {nameof(aPelvovanAdornerType)} is invalid! Must be [sub-]type of {typeof(PelvovanAdorner)} but is {aPelvovanAdornerType}!");
            }

            // GetAdorners comes from the base class. Each adorner it returns is passed to
            // DisposeAdorner.
            var adorners = GetAdorners(aPelvovanAdornerType);

            if (adorners != null)
            {
                foreach (PelvovanAdorner adorner in adorners)
                {
                    DisposeAdorner(adorner);
                }
            }
        }

        /// <summary>
        /// Converts device-independant physical rectangle of DXRichEdit
        /// to our device-independant <see cref="Rect"/>.
        /// </summary>
        /// <param name="aPhysRect">DXRichEdit physical rectangle to convert.</param>
        /// <returns></returns>
        private Rect PhysRectToPelvovanRect(Rectangle aPhysRect)
        {
            // Forces a pending WPF layout pass before the content offset is read below, so the
            // offset matches the current layout.
            this.mRichEditControl.UpdateLayout();

            // Same unit conversion as VisibleDocumentRect. An empty physical rectangle stays empty
            // rather than becoming a zero-size rectangle at the content offset.
            switch (this.mRichEditControl.LayoutUnit)
            {
                case DocumentLayoutUnit.Document:
                    aPhysRect = aPhysRect.DocumentsToPixels(this.mRichEditControl.DpiX, this.mRichEditControl.DpiY);
                    goto case DocumentLayoutUnit.Pixel;
                case DocumentLayoutUnit.Twip:
                    aPhysRect = aPhysRect.TwipsToPixels(this.mRichEditControl.DpiX, this.mRichEditControl.DpiY);
                    goto case DocumentLayoutUnit.Pixel;
                case DocumentLayoutUnit.Pixel:
                    if (aPhysRect.IsEmpty)
                    {
                        return Rect.Empty;
                    }

                    var wpfRect = new Rect
                    {
                        Location = new System.Windows.Point(aPhysRect.Left, aPhysRect.Top),
                        Height = aPhysRect.Height,
                        Width = aPhysRect.Width
                    };

                    // Adding the content offset moves the rectangle into the same space as
                    // VisibleDocumentRect.
                    var offset = ((IRichEditControl)this.mRichEditControl).GetContentOffset();
                    wpfRect.X += offset.X;
                    wpfRect.Y += offset.Y;

                    return wpfRect;
            }

            throw new PELVOVANExceptionBase($"Invalid {nameof(DocumentLayoutUnit)} value!", null, true);
        }

        /// <summary>
        /// Get Rect for DocumentPosition in AdornerParent coords.
        /// </summary>
        /// <param name="aPos"></param>
        /// <param name="aLogFullPositionInfo"></param>
        public Rect GetPositionRect(DocumentPosition aPos, ref StringBuilder aLogFullPositionInfo)
        {
            var physRect = this.mRichEditControl.GetLayoutPhysicalBoundsFromPosition(aPos);
            var wpfRect = PhysRectToPelvovanRect(physRect);
            // This runs on every call, whether or not tracing is on. The caller's builder keeps
            // growing.
            aLogFullPositionInfo.Append($"physRect={physRect} wpfRect={wpfRect} ");

            if (PELVOVANContainer.PlaybackPosTrace)
            {
                PELVOVANContainer.PlaybackPosTraceWriteComment($"physRect={physRect} wpfRect={wpfRect}");
            }

            return wpfRect;
        }
        /// <summary>
        /// Get Rect for DocumentRange in AdornerParent coords.
        /// </summary>
        /// <param name="aRange"></param>
        public Rect GetRangeRect(DocumentRange aRange)
        {
            // The start and end details are logged into this local builder, which is thrown away
            // afterwards.
            var sb = new StringBuilder(string.Empty);
            var from = GetPositionRect(aRange.Start, ref sb);
            var to = GetPositionRect(aRange.End, ref sb);

            if (PELVOVANContainer.PlaybackPosTrace)
            {
                PELVOVANContainer.PlaybackPosTraceWriteComment($"{nameof(from)}={from} {nameof(to)}={to}");
            }

            if (from.IsEmpty || to.IsEmpty)
            {
                if (PELVOVANContainer.PlaybackPosTrace)
                {
                    PELVOVANContainer.PlaybackPosTraceWriteComment(
                        $"{nameof(from)} or {nameof(to)} is empty, return {nameof(Rect)}.{nameof(Rect.Empty)}");
                }

                return Rect.Empty;
            }

            //region between from and to
            var result = from;
            // The union spans from the start character's box to the end character's box, and is
            // used to detect whether the range wraps onto another line.
            result.Union(to);

            // A taller union means the end lies on a later line. Then only the start character's
            // box is used, moved right by half its width. Example: a start box at x=10, width 8
            // gives x=14.
            if (result.Height > from.Height)
            {
                result = from;

                result.X += 0.5 * from.Width; //BUGFIX[WORD][Say][RTL][#23]
            }
            else
            {
                //[from, to] -> [from)
                //Say
                result.Width -= to.Width;
            }

            if (PELVOVANContainer.PlaybackPosTrace)
            {
                PELVOVANContainer.PlaybackPosTraceWriteComment($"{nameof(result)}={result}");
            }

            return result;
        }

        /// <summary>
        /// Get Rect for each line in DocumentRange in AdornerParent coords.
        /// </summary>
        /// <param name="aRange"></param>
        public Rect[] GetRangeRectMultiline(DocumentRange aRange)
        {
            // Each position's bounds are the layout box of the character at that offset, in the
            // control's layout unit.
            var fromPhysRect = this.mRichEditControl.GetLayoutPhysicalBoundsFromPosition(aRange.Start);
            var toPhysRect = this.mRichEditControl.GetLayoutPhysicalBoundsFromPosition(aRange.End);

            if (fromPhysRect.IsEmpty || toPhysRect.IsEmpty)
            {
                return new Rect[0];
            }

            if (PELVOVANContainer.PlaybackPosTrace)
            {
                PELVOVANContainer.PlaybackPosTraceWriteComment($"{nameof(fromPhysRect)}={fromPhysRect} {nameof(toPhysRect)}={toPhysRect}");
            }

            // Start and end share a line. Zeroing the end width makes the union stop at the end
            // character's left edge, so the end character is excluded.
            if (fromPhysRect.Y == toPhysRect.Y)
            {
                toPhysRect.Width = 0;
                var boundRect = Rectangle.Union(fromPhysRect, toPhysRect);

                return new[] { PhysRectToPelvovanRect(boundRect) };
            }

            //Process multi-line.
            Rectangle refLineRect = fromPhysRect;
            // The most recent character box seen on that line. Its union with the first box gives
            // the line's extent.
            Rectangle lastCarLineBounds = fromPhysRect;
            var rects = new List<Rect>();

            // Walks every offset strictly between start and end, one layout query each, so the
            // cost grows with range length. The end character itself is never added to the last
            // line.
            for (var offsetInDoc = aRange.Start.ToInt() + 1; offsetInDoc < aRange.End.ToInt(); offsetInDoc++)
            {
                var pos = this.mRichEditControl.Document.CreatePosition(offsetInDoc);
                var currentPhysRect = this.mRichEditControl.GetLayoutPhysicalBoundsFromPosition(pos);

                // A larger Y means the character wrapped onto a new line. The finished line is
                // stored, and tracking restarts at this character.
                if (currentPhysRect.Y > refLineRect.Y)
                {
                    //new line, save rect of previous line
                    var bound = Rectangle.Union(refLineRect, lastCarLineBounds);
                    rects.Add(PhysRectToPelvovanRect(bound));
                    refLineRect = currentPhysRect;
                    lastCarLineBounds = currentPhysRect;
                }
                else
                {
                    lastCarLineBounds = currentPhysRect;
                }
            }

            //save last line
            var lastBound = Rectangle.Union(refLineRect, lastCarLineBounds);
            rects.Add(PhysRectToPelvovanRect(lastBound));

            return rects.ToArray();
        }

        /// <summary>
        /// Keep this synced to <see cref="DocumentLayoutAdapter.AdornerParent"/>.
        /// Must be called every time <see cref="DocumentLayoutAdapter.AdornerParent"/> is changed.
        /// </summary>
        public void UpdateAdornerParent()
        {
            // Detaching from the previous parent first prevents a double subscription when this is
            // called again.
            if (AdornerParent != null)
            {
                AdornerParent.LayoutUpdated -= OnLayoutUpdated;
            } 

            // Cast always yields the control here, because the field is typed RichEditControl.
            AdornerParent = Cast(this.mRichEditControl);

            AdornerParent.LayoutUpdated += OnLayoutUpdated;
        }

        protected override void Dispose(bool disposing)
        {
            // Only the event link is undone here. Disposing the adorners themselves is left to the
            // base Dispose.
            if (disposing && this.AdornerParent != null)
            {
                this.AdornerParent.LayoutUpdated -= OnLayoutUpdated;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Rectangles fully inside the visible area are kept as they are, partly visible ones are
        /// cut to the overlap, and fully hidden ones are dropped, so the array may shrink to zero
        /// length. Order is preserved.
        /// </summary>
        protected void FitToVisibleDocument(ref Rect[] aRects)
        {
            var rectsList = new List<Rect>();

            for (var rectIndex = 0; rectIndex < aRects.Length; rectIndex++)
            {
                //We have to check if the element fits in the visible rect, otherwise we have to fit it
                if (!VisibleDocumentRect.Contains(aRects[rectIndex]))
                {
                    var intersectRect = VisibleDocumentRect;
                    intersectRect.Intersect(aRects[rectIndex]);
                    if (intersectRect.IsEmpty) continue;
                    rectsList.Add(intersectRect);
                }
                else
                {
                    rectsList.Add(aRects[rectIndex]);
                }
            }

            aRects = rectsList.ToArray();
        }

        /// <summary>
        /// Returns null for any control that is not a DevExpress WPF RichEditControl.
        /// </summary>
        private static UIElement Cast(Control aControl)
        {
            return aControl as RichEditControl;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Only the first layout update after a remembering HighlightAnchors call does
            // anything. Later updates return here until anchors are remembered again.
            if (this.mLastAnchorsHighlighted == null) return;
            // Passing no aRemember flag means the list is not stored again. That, plus the reset
            // below, makes the replay happen only once.
            HighlightAnchors(this.mLastAnchorsHighlighted);
            this.mLastAnchorsHighlighted.Clear();
            this.mLastAnchorsHighlighted = null;
        }
    }
}
