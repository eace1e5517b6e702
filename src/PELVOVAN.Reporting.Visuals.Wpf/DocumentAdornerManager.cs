using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;

namespace PELVOVAN.Reporting.Visuals.Wpf
{
    /// <summary>
    /// Base of the text-control adorner managers: creates the report overlays over
    /// <see cref="AdornerParent"/>, in its adorner layer, and removes them again. Subclasses give
    /// the visible part of the document, in AdornerParent coordinates.
    /// </summary>
    internal abstract class DocumentAdornerManager : IDisposable
    {
        private UIElement adornerParent;

        /// <summary>
        /// Area of the document that is visible in the control.
        /// </summary>
        public abstract Rect VisibleDocumentRect { get; }

        /// <summary>
        /// The element whose adorner layer holds the overlays.
        /// </summary>
        protected UIElement AdornerParent
        {
            get { return adornerParent; }
            set { adornerParent = value; }
        }

        /// <summary>
        /// A control that is not (yet) inside an AdornerDecorator has no adorner layer; no overlay
        /// can be shown then, which is logged here. Callers check the layer for null themselves.
        /// </summary>
        public static void ValidateAdornerLayer(AdornerLayer adornerLayer)
        {
            if (adornerLayer == null)
            {
                PELVOVANContainer.CurrentLog.Warn("No adorner layer found: the text control is not inside an AdornerDecorator (yet), adorners are not shown.");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && adornerParent != null)
            {
                RemoveAll();
            }
        }

        protected AnchorAdorner InitAnchorAdorner(Rect[] rects, AnchorInfo anchorInfo, int fontSize)
        {
            return Add(new AnchorAdorner(AdornerParent, rects, anchorInfo, fontSize));
        }

        protected SelectAdorner InitSelectAndSayAdorner(Rect[] rects, int index, double fontSize)
        {
            return Add(new SelectAndSayAdorner(AdornerParent, rects, index, fontSize));
        }

        protected PlaybackAdorner InitPlaybackAdorner(Rect rect, int qualifierIndex)
        {
            // One playback mark at a time: an existing one is moved.
            var existing = GetAdorners(typeof(PlaybackAdorner))?.OfType<PlaybackAdorner>().FirstOrDefault();
            if (existing != null)
            {
                existing.UpdateRange(rect, qualifierIndex);
                return existing;
            }

            return Add(new PlaybackAdorner(AdornerParent, rect, qualifierIndex));
        }

        protected HypothesisAdorner InitHypothesisAdorner(Rect rect, string text, Rect visibleRect)
        {
            // One hypothesis at a time.
            RemoveAdorners(typeof(HypothesisAdorner));
            return Add(new HypothesisAdorner(AdornerParent, rect, text, visibleRect));
        }

        /// <summary>
        /// Adorners of the given type (or a subtype) on AdornerParent; null when there is no layer
        /// or no adorner.
        /// </summary>
        protected Adorner[] GetAdorners(Type adornerType)
        {
            if (AdornerParent == null)
            {
                return null;
            }

            var layer = AdornerLayer.GetAdornerLayer(AdornerParent);
            var adorners = layer?.GetAdorners(AdornerParent);
            return adorners?.Where(adornerType.IsInstanceOfType).ToArray();
        }

        /// <summary>
        /// Removes the adorner from its layer and disposes it when it is disposable.
        /// </summary>
        protected void DisposeAdorner(PelvovanAdorner adorner)
        {
            var layer = AdornerLayer.GetAdornerLayer(AdornerParent);
            layer?.Remove(adorner);
            (adorner as IDisposable)?.Dispose();
        }

        private void RemoveAdorners(Type adornerType)
        {
            var adorners = GetAdorners(adornerType);
            if (adorners == null)
            {
                return;
            }

            foreach (var adorner in adorners.OfType<PelvovanAdorner>())
            {
                DisposeAdorner(adorner);
            }
        }

        private void RemoveAll()
        {
            RemoveAdorners(typeof(PelvovanAdorner));
        }

        private T Add<T>(T adorner) where T : PelvovanAdorner
        {
            var layer = AdornerLayer.GetAdornerLayer(AdornerParent);
            ValidateAdornerLayer(layer);
            if (layer == null)
            {
                (adorner as IDisposable)?.Dispose();
                return null;
            }

            layer.Add(adorner);
            return adorner;
        }
    }
}
