/*
 * Keeps a WPF overlay window lined up over a native window and draws adorners on it for playback
 * ranges, anchors and hypothesis text. The constructor and UpdatePosition size the window from the
 * native window's screen rectangle, scaled by TransformMatrix from device pixels to WPF units.
 * OnCoverWindowLoaded must run before any adorner work, because it sets the extended style and
 * fetches the adorner layer of AudioFocusIndicator; until then every adorner method finds m_aLayer
 * null and does nothing. Screen coordinates passed in are converted with PointFromScreen, and
 * OnCoverWindowClosing removes and disposes whatever adorners remain.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.ComponentModel;
using PELVOVAN.Reporting.Visuals.Wpf;
using System.Windows.Media;
using log4net;
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Common.Exceptions;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Linq;

namespace PELVOVAN.TextControlAdapters.WordOffice10
{
    /// <summary>
    /// Interaction logic for Cover Window.xaml
    /// </summary>
    internal sealed partial class CoverWindow : Window, INotifyPropertyChanged
    {
        #region Member Variables

        /// <summary>
        /// Handle of the native window whose screen rectangle the overlay copies; it is assigned in
        /// the constructor and read with .Value afterwards.
        /// </summary>
        private readonly System.IntPtr? m_nativeWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Handle set as the WPF owner of this window in the constructor.
        /// </summary>
        private readonly System.IntPtr m_mainWindowHandle = IntPtr.Zero;
        /// <summary>
        /// This window's own handle, captured in OnCoverWindowLoaded once it exists and used for
        /// the extended style calls.
        /// </summary>
        private System.IntPtr m_windowHandle = IntPtr.Zero;
        /// <summary>
        /// Adorner layer above AudioFocusIndicator; it stays null until OnCoverWindowLoaded, so
        /// each adorner method checks it first.
        /// </summary>
        private AdornerLayer m_aLayer;
        private SolidColorBrush m_borCol;
        /// <summary>
        /// Zoom as a percentage, used by AddAnchorAdorner to scale the anchor handle size; it is 0
        /// until set.
        /// </summary>
        private double m_zoom;

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        public CoverWindow(IntPtr nativewindowHandle, IntPtr mainWindowHandle)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(
                "CONSTRUCTOR ({0},{1})", nativewindowHandle.ToString("X8"), mainWindowHandle.ToString("X8")));
            this.InitializeComponent();
            this.m_nativeWindowHandle = nativewindowHandle;
            this.m_mainWindowHandle = mainWindowHandle;
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // Setting Owner through WindowInteropHelper lets a native handle own this WPF window;
            // the helper itself is not kept.
            WindowInteropHelper helper = new WindowInteropHelper(this) { Owner = this.m_mainWindowHandle };

            // The window has no presentation source yet, so TransformMatrix yields identity and
            // these bounds are in raw device pixels; OnCoverWindowLoaded calls UpdatePosition
            // again once the real transform exists.
            Rect r = GetWindowPosition(this.m_nativeWindowHandle.Value);
            this.Left = r.X;
            this.Top = r.Y;
            this.Width = r.Width;
            this.Height = r.Height;

            // Makes this instance the binding source for its own properties, such as BorCol.
            this.DataContext = this;
            
        }

        #endregion

        #region Public Properties

        public double Zoom
        {
            get => m_zoom;

            set
            {
                m_zoom = value;
            }
        }

        /// <summary>
        /// Device-to-WPF-units matrix of the window's composition target, or identity when the
        /// window has no presentation source.
        /// </summary>
        public Matrix TransformMatrix
        {
            get
            {
                Matrix rc = Matrix.Identity;
                PresentationSource source = PresentationSource.FromVisual(this);
                if (source != null && source.CompositionTarget != null)
                {
                    rc = source.CompositionTarget.TransformFromDevice;
                    if (!rc.IsIdentity)
                    {
                        // For a uniform scale the determinant equals M11 squared: at 144 DPI M11 =
                        // M22 = 96/144 ≈ 0.667 and both sides are ≈ 0.444, while a scale of 1 in x
                        // and 0.5 in y gives 0.5 against 1 and throws. The comparison is exact.
                        double denom = rc.M11 * rc.M22 - rc.M12 * rc.M21;
                        double numer = rc.M11 * rc.M11;
                        if (denom != numer)
                        {
                            throw new PELVOVANInternalErrorException(
                                @"Dpi support only allows uniform dpi in x and y (RT. 524082)");
                        }
                    }
                }

                return rc;
            }
        }

        public SolidColorBrush BorCol
        {
            get => m_borCol;

            set
            {
                // The notification is raised under the name "BorderColor", not "BorCol", so only
                // listeners for that name are refreshed.
                m_borCol = value; OnPropertyChanged(@"BorderColor");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Update Window Position according to main window derived from the underlying native window handle.
        /// </summary>
        public void UpdatePosition()
        {
            // GetWindowPosition logs native failures itself and returns a zero rectangle, so this
            // catch only sees exceptions raised while computing or applying the bounds; those are
            // logged as warnings.
            try
            {
                Rect r = this.GetWindowPosition(this.m_nativeWindowHandle.Value);
                this.Left = r.X;
                this.Top = r.Y;
                this.Width = r.Width;
                this.Height = r.Height;
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Warn(
                    "Unable to get word window position. Is it still there?", x);
            }
        }

        /// <summary>
        /// Removes only AnchorAdorner instances whose AnchorProperties.Id equals parent; unlike
        /// ClearAnchorAdorners it does not dispose them.
        /// </summary>
        public void RemoveAnchorAdorner(Guid parent)
        {
            PELVOVANContainer.CurrentLog.Debug("RemoveAnchorAdorner");
            if (this.m_aLayer != null)
            {
                Adorner[] adorners = this.m_aLayer.GetAdorners(this.AudioFocusIndicator);
                if (adorners != null)
                {
                    // GetAdorners returns an array, so removing from the layer inside the loop
                    // does not disturb the iteration.
                    foreach (Adorner theAdorner in adorners)
                    {
                        if (theAdorner is AnchorAdorner && (theAdorner as AnchorAdorner).AnchorProperties.Id == parent)
                        {
                            this.m_aLayer.Remove(theAdorner);
                        }
                    }
                }
            }

        }

        public void ClearAnchorAdorners()
        {
            PELVOVANContainer.CurrentLog.Debug("ClearAnchorAdorners");
            try
            {
                if (this.m_aLayer != null)
                {
                    Adorner[] adorners = this.m_aLayer.GetAdorners(this.AudioFocusIndicator);
                    if (adorners != null)
                    {
                        // Every AnchorAdorner on AudioFocusIndicator is removed and disposed while
                        // other adorner types stay; any exception is logged, not thrown.
                        foreach (AnchorAdorner theAdorner in adorners.OfType<AnchorAdorner>())
                        {
                            this.m_aLayer.Remove(theAdorner);
                            theAdorner.Dispose();
                        }
                    }
                }
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Warn("Caught exception clearing adorners!", x);
            }
        }

        public void UpdatePlaybackAdorner(Rect range, int qualifierIndex)
        {
            // A zero width or height is rejected and logged before any dispatching.
            if (range.Height == 0 || range.Width == 0)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format("Refusing to update playback adorner that is too small {0}", range));
                return;
            }

            // Playback Adorner must be associated with the Visual containing its range (RT 452998).
            this.InvokeIfRequired(() =>
            {
                if (this.m_aLayer != null)
                {
                    // Rect.Transform scales the size by TransformMatrix, then the location is
                    // replaced by PointFromScreen of the original screen point; at 144 DPI a 300
                    // by 30 pixel range becomes 200 by 20 units at the window-relative point.
                    Rect r = range; var f = r.Location;
                    r.Transform(this.TransformMatrix); r.Location = this.PointFromScreen(f);
                    Adorner[] adorners = this.m_aLayer.GetAdorners(this.AudioFocusIndicator);
                    PlaybackAdorner playbackAdorner;
                    if (adorners != null)
                    {
                        // Only one playback adorner is kept: an existing one is moved to the new
                        // range and the method returns.
                        if ((playbackAdorner = adorners.FirstOrDefault(a => a is PlaybackAdorner) as PlaybackAdorner) != null)
                        {
                            playbackAdorner.UpdateRange(r, qualifierIndex);
                            return;
                        }
                    }
                    playbackAdorner = this.CreatePlaybackAdornerObject(this.AudioFocusIndicator, r, qualifierIndex);
                    // If adding fails, the new adorner is removed, disposed and the exception
                    // rethrown, so the layer keeps no half-added adorner.
                    try
                    {
                        this.m_aLayer.Add(playbackAdorner);
                    }
                    catch
                    {
                        this.m_aLayer.Remove(playbackAdorner);
                        playbackAdorner.Dispose();
                        playbackAdorner = null;
                        throw;
                    }
                }
            });
        }

        /// <summary>
        /// Returns null for a zero-size range, so callers must allow for null; construction
        /// failures are rethrown.
        /// </summary>
        public PlaybackAdorner CreatePlaybackAdornerObject(UIElement parent, Rect range, int qualifierIndex)
        {
            if (range.Height == 0 || range.Width == 0)
            {
                PELVOVANContainer.CurrentLog.Warn(string.Format("Refusing to create playback adorner that is too small {0}", range));
                return null;
            }
            PlaybackAdorner rc = null;
            try
            {
                rc = new PlaybackAdorner(parent, range, qualifierIndex);
            }
            catch (Exception)
            {
                if (rc != null)
                {
                    rc.Dispose();
                    rc = null;
                }
                throw;
            }
            return rc;
        }

        public void DisplayHypothesis(System.Windows.Point location, string hypothesis, double fontSize, string fontType)
        {
            PELVOVANContainer.CurrentLog.Debug("ShowHypothesis");
            if (this.m_aLayer != null)
            {
                try
                {
                    // If conversion fails, the screen coordinates are used unchanged.
                    location = this.PointFromScreen(location);
                }
                catch (Exception x)
                {
                    PELVOVANContainer.CurrentLog.Warn("Failed to convert coordinates: ", x);
                }
                // Earlier hypothesis adorners are removed first, so at most one is shown
                // afterwards.
                ClearHypothesisAdorners();
                double size = fontSize;
                FontSizeConverter converter = new FontSizeConverter();
                // The point size is converted to WPF units, so "12pt" becomes 16 (12 × 96 / 72);
                // if the converter returns null the raw fontSize is kept.
                string slizeString = string.Format(@"{0}pt", fontSize);
                object convertedSize = converter.ConvertFrom(slizeString);
                if (convertedSize != null) size = (double)convertedSize;
                // The adorner gets a zero-size rectangle at the converted point plus the window's
                // current bounds.
                HypothesisAdorner theOne = new HypothesisAdorner(this.AudioFocusIndicator,
                        new Rect(location, new Size(0, 0)), hypothesis, new Rect(this.Left, this.Top, this.Width, this.Height))
                {
                    FontSize = size,
                    FontType = fontType
                };
                this.m_aLayer.Add(theOne);
            }
        }

        public void ClearHypothesis()
        {
            PELVOVANContainer.CurrentLog.Debug("ClearHypothesis");
            if (this.m_aLayer != null)
            {
                ClearHypothesisAdorners();
                // The layer refresh goes through InvokeIfRequired after the hypothesis adorners
                // are removed.
                this.InvokeIfRequired(() => { this.m_aLayer.Update(); });
            }
        }

        public void ClearPlaybackAdorner()
        {
            if (this.m_aLayer != null)
            {
                Adorner[] adorners = this.m_aLayer.GetAdorners(this.AudioFocusIndicator);
                if (adorners != null)
                {
                    // Every PlaybackAdorner is removed and disposed, then the layer is refreshed;
                    // the InvalidateVisual call runs even when the layer does not exist yet.
                    foreach (PlaybackAdorner theAdorner in adorners.OfType<PlaybackAdorner>())
                    {
                        this.m_aLayer.Remove(theAdorner);
                        theAdorner.Dispose();
                    }
                }

                this.InvokeIfRequired(() => this.m_aLayer.Update());
            }
            this.InvokeIfRequired(() => this.InvalidateVisual());
        }

        public void ShowBorder(Color c)
        {
            Color theCol = c;
            // The brush is created and assigned inside InvokeIfRequired, and the setter raises the
            // change notification.
            this.InvokeIfRequired(() =>
                this.BorCol = new SolidColorBrush(theCol)
            );
        }

        public void HideBorder()
        {
            // A brush created without a color replaces the border brush.
            this.InvokeIfRequired(() =>
                this.BorCol = new SolidColorBrush()
            );
        }

        #endregion

        #region Internal Methods

        internal void AddAnchorAdorner(Rect[] ranges, AnchorInfo anchorInfo)
        {
            PELVOVANContainer.CurrentLog.Debug("AddAnchorAdorner");
            if (this.m_aLayer != null)
            {
                // Each range's location is converted in place from screen to window coordinates,
                // so the caller's array is modified.
                for (int i = 0; i < ranges.Length; i++)
                {
                    Point point = ranges[i].Location;
                    ranges[i].Location = this.PointFromScreen(point);
                }
                // Handle size scales with Zoom: 11 at 100, 16 at 150 (16.5 truncated by the cast),
                // and 0 while Zoom is still 0.
                short ManipulationSize = (short)(11 * (Zoom / 100));
                AnchorAdorner theOne = this.CreateAnchorAdornerObject(this.AudioFocusIndicator, ranges, anchorInfo, ManipulationSize);

                // On a failed Add the adorner is removed, disposed and the exception rethrown.
                try
                {
                    this.m_aLayer.Add(theOne);
                }
                catch
                {
                    this.m_aLayer.Remove(theOne);
                    theOne.Dispose();
                    theOne = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Wraps the AnchorAdorner constructor; construction failures are rethrown to the caller.
        /// </summary>
        internal AnchorAdorner CreateAnchorAdornerObject(UIElement parent, Rect[] ranges, AnchorInfo anchorInfo, Int32 manipulationBoundarySize)
        {
            AnchorAdorner rc = null;
            try
            {
                rc = new AnchorAdorner(parent, ranges, anchorInfo, manipulationBoundarySize);
            }
            catch (Exception)
            {
                if (rc != null)
                {
                    rc.Dispose();
                    rc = null;
                }
                throw;
            }
            return rc;
        }

        #endregion

        #region Adorner Helpers

        /// <summary>
        /// Callers must have checked m_aLayer for null; hypothesis adorners are removed but not
        /// disposed.
        /// </summary>
        private void ClearHypothesisAdorners()
        {
            Adorner[] adorners = this.m_aLayer.GetAdorners(this.AudioFocusIndicator);
            if (adorners != null)
            {
                foreach (HypothesisAdorner theOne in adorners.OfType<HypothesisAdorner>())
                {
                    this.m_aLayer.Remove(theOne);
                }
            }
        }

        #endregion

        #region Event Handlers

        private void OnCoverWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Repositions now that the presentation source exists, so TransformMatrix reflects the
            // real DPI scale.
            UpdatePosition();
            PELVOVANContainer.CurrentLog.Debug("OnPayloadWindowLoaded");

            WindowInteropHelper helper = new WindowInteropHelper(this);

            // The handle only exists once the window's source is created, which is why this runs
            // on load rather than in the constructor.
            m_windowHandle = helper.Handle;

            // Reads the extended style with index -20, treating a zero result as failure; the last
            // error is read immediately after the call so nothing else can overwrite it.
            int exStyle = NativeMethods.GetWindowLong(m_windowHandle, -20);
            int lastErr = Marshal.GetLastWin32Error();
            if (exStyle == 0)
            {
                string err = string.Format(@"GetWindowLong({0}), err = {1}", m_windowHandle.ToString("X8"), lastErr);
                throw new PELVOVANInternalErrorException(err);
            }

            // Adds bit 0x80 to the style value before writing it back.
            exStyle |= (0x00000080);

            try
            {
                int setLongResult = NativeMethods.SetWindowLongPtr(m_windowHandle, -20, new IntPtr(exStyle));
                // A nonzero result is logged as an error and an exception as a warning; loading
                // continues in both cases.
                if (setLongResult != 0)
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("SetWindowLongPtr() failed error {0}", setLongResult));
                }
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Warn("Caught exception setting eXtended Styles!", x);
            }

            // From here on m_aLayer is non-null and the adorner methods take effect; the layer is
            // passed to ValidateAdornerLayer.
            this.m_aLayer = AdornerLayer.GetAdornerLayer(this.AudioFocusIndicator);
            DocumentAdornerManager.ValidateAdornerLayer(this.m_aLayer);
        }

        private void OnCoverWindowClosing(object sender, CancelEventArgs e)
        {
            PELVOVANContainer.CurrentLog.Debug("OnPayloadWindowClosing");

            if (this.m_aLayer != null)
            {
                // Any adorners still on AudioFocusIndicator are removed and those implementing
                // IDisposable are disposed; a null array is replaced by an empty sequence.
                foreach (var adorner in this.m_aLayer.GetAdorners(AudioFocusIndicator) ?? Enumerable.Empty<Adorner>())
                {
                    this.m_aLayer.Remove(adorner);
                    (adorner as IDisposable)?.Dispose();
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Raises PropertyChanged only when a handler is subscribed.
        /// </summary>
        private void OnPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Transform Helpers

        /// <summary>
        /// Inverts a copy of GetTransformToDevice's matrix; Matrix.Invert throws when the matrix
        /// cannot be inverted.
        /// </summary>
        private Matrix GetTransformFromDevice()
        {
            Matrix transformToDevice = GetTransformToDevice();
            Matrix transformFromDevice = transformToDevice;
            transformFromDevice.Invert();
            return transformFromDevice;
        }

        /// <summary>
        /// Returns TransformMatrix unchanged, i.e. the composition target's device-to-WPF matrix.
        /// </summary>
        private Matrix GetTransformToDevice()
        {
            Matrix transform = TransformMatrix;
            return transform;
        }

        #endregion

        #region Native Methods

        /// <summary>
        /// Both corner and size are transformed as vectors, so any translation in the matrix is
        /// ignored; at 144 DPI a screen rectangle from (300,150) to (1500,900) gives X 200, Y 100,
        /// Width 800, Height 500.
        /// </summary>
        private Rect GetWindowPosition(System.IntPtr proxyWindowHandle)
        {
            RECT screenRect = GetNativeWindowPosition(proxyWindowHandle);
            Matrix transformFromDevice = GetTransformToDevice();
            Vector testUpperLeft = new Vector(screenRect.Left, screenRect.Top);
            testUpperLeft = transformFromDevice.Transform(testUpperLeft);
            Vector testLowerRight = new Vector(
                screenRect.Right - screenRect.Left, screenRect.Bottom - screenRect.Top);
            testLowerRight = transformFromDevice.Transform(testLowerRight);
            return new Rect { X = testUpperLeft.X, Y = testUpperLeft.Y, Width = testLowerRight.X, Height = testLowerRight.Y };
        }

        /// <summary>
        /// Returns a zero RECT when the handle is not a window; the exception raised when
        /// GetWindowRect fails is caught by this method's own catch and logged, so callers never
        /// see it.
        /// </summary>
        private RECT GetNativeWindowPosition(System.IntPtr word)
        {
            RECT rect = new RECT();
            try
            {
                if (NativeMethods.IsWindow(word) == true)
                {
                    // so we start out by getting the rect for the word window which is really dumb.
                    bool winRectResult = NativeMethods.GetWindowRect(
                        new HandleRef(null, word), out rect);
                    // The last error is read right after GetWindowRect, before another call can
                    // change it.
                    int lastErr = Marshal.GetLastWin32Error();
                    if (winRectResult == false)
                    {
                        throw new PELVOVANInternalErrorException(string.Format(
                            "Couldn't get rect for HWND {0} err = {1} \"{2}\"",
                            word.ToString("X8"),
                            lastErr, new System.ComponentModel.Win32Exception(lastErr).Message));
                    }
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Warn(string.Format(
                        "Invalid window handle {0} trying to retrieve its coordinates",
                        word.ToString("X8")));
                }
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Warn("Caught exception getting window rectangle", x);
            }
            return rect;
        }
        #endregion
    }
}
