/*
 * Adapts a SpeechMikeCtrl device to IReportingControl: the control's button events become
 * ReportingControlEventArgs raised through ReportingControlEvent, and reporting state changes
 * drive the device's record and playback indicators. Audio position and length arrive through
 * SetControlItemValue and are kept so that an InsOvr press can report them as a Range. If a
 * handler rejects a press with an invalid-state exception while the state is DocumentStart, the
 * press is held in _delayedEvent and replayed once the state moves from DocumentStart to
 * ReportingReady. The wrapped control is released through Dispose or the finalizer, after which
 * IsPresent reports false.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using PELVOVAN;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Samples.ReportingDemo;

namespace ReportingControlDevices
{
    public class ZentevikControlDevice : IReportingControl, IDisposable
    {
        /// <summary>
        /// Wrapped device control; it is null if construction failed or after disposal, and
        /// IsPresent and Dispose(bool) depend on that.
        /// </summary>
        private SpeechMikeCtrl _ctrl;
        /// <summary>
        /// The last press rejected during DocumentStart, waiting for ReportingStateChanged to
        /// replay it; only one is kept, so a later rejected press replaces an earlier one.
        /// </summary>
        private ReportingControlEventArgs _delayedEvent;

        #region Construction & Destruction

        public ZentevikControlDevice()
        {
            // A failure while creating or configuring the control disposes whatever was created
            // and suppresses the finalizer, since nothing remains to release. It then rethrows as
            // a plain Exception carrying only the original message.
            try
            {
                _ctrl = new SpeechMikeCtrl();
                _ctrl.SpMikeButtonEvent += new EventHandler<SpMikeButtonEventArgs>(CtrlSpMikeButtonEvent);
                _ctrl.PlayAndRecordToggleModeOn = false; // we'll be doing it ourselves
            }
            catch (Exception e)
            {
                if (_ctrl != null)
                {
                    _ctrl.Dispose();
                    _ctrl = null;
                }
                GC.SuppressFinalize(this);
                throw new Exception(e.Message);
            }
        }

        ~ZentevikControlDevice()
        {
            // Exceptions are swallowed because one escaping a finalizer would terminate the
            // process.
            try
            {
                Dispose(false);
            }
            catch
            {
                // nothing to be done here
            }
        }

        #endregion

        #region IReportingControl Members

        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        public bool IsPresent
        {
            get
            {
                // False when the control could not be created, has been disposed, or reports no
                // devices.
                return _ctrl != null && _ctrl.NumberOfDevices > 0;
            }
        }

        public bool PlayAndRecordToggleModeOn
        {
            get { return _ctrl.PlayAndRecordToggleModeOn; }
            set { _ctrl.PlayAndRecordToggleModeOn = value; }
        }

        /// <summary>
        /// Level and quality values are accepted and discarded.
        /// </summary>
        public int AudioLevel
        {
            set { }
        }

        public int AudioQuality
        {
            set { }
        }

        /// <summary>
        /// Set by SetControlItemValue and read when an InsOvr press builds its Range.
        /// </summary>
        public long AudioPosition { get; set; }
        public long AudioLength { get; set; }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        public void SetControlItemValue(PELVOVAN.Reporting.ReportingControlItemTypes controlType, KeyValuePair<string, object> item)
        {
            switch (controlType)
            {
                case ReportingControlItemTypes.AudioPosition:
                    switch (item.Key)
                    {
                        // These casts unbox, so the value must be a boxed long; a boxed int, for
                        // example, throws InvalidCastException. Other keys and other control types
                        // are ignored.
                        case "position": AudioPosition = (long)item.Value; break;
                        case "length": AudioLength = (long)item.Value; break;
                    }
                    break;
            }
        }

        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState, List<ReportingControlItemTypes> controlsToDisable)
        {
            // Entering Recording lights only the record indicator, Playing lights only the
            // playback one, and any other state clears both.
            _ctrl.RecordingIndicator = newState == ReportingStates.Recording;
            _ctrl.PlaybackIndicator = newState == ReportingStates.Playing;

            // Replay happens only on the DocumentStart to ReportingReady transition, and only if a
            // press was held back.
            if (_delayedEvent != null &&
                oldState == ReportingStates.DocumentStart &&
                newState == ReportingStates.ReportingReady)
            {
                // BeginInvoke queues the replay on the calling thread's dispatcher, so it runs
                // after this state-change notification returns rather than inside it.
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
                Action<ReportingControlEventArgs> invokeDelayedEvent =
                    delayedEvent =>
                    {
                        try
                        {
                            // A second invalid-state rejection is dropped here instead of being
                            // stored again, so a held-back press is replayed at most once.
                            ReportingControlEvent(this, delayedEvent);
                        }
                        catch (PELVOVANInvalidStateException)
                        {
                            // there is nothing to be done here - it's too late -- swallowing the exception
                        }
                        catch (PELVOVANRemoteConnectionException e)
                        {
                            var message = string.Format(
                                "Cannot connect to FER server; [Message={0}]",
                                e.Message);
                            System.Diagnostics.Trace.WriteLine(message);

                            // raise main window and show error message
                            Application.Current.MainWindow.Activate();
                            NativeMethods.MessageBox(
                                new WindowInteropHelper(Application.Current.MainWindow).Handle,
                                message,
                                string.Empty,
                                0x40010 /* MB_OK | MB_ICONERROR | MB_TOPMOST */);
                        }
                        catch (Exception e)
                        {
                            var message = string.Format(
                                "Error occurred; [Message={0}]",
                                e.Message);
                            System.Diagnostics.Trace.WriteLine(message);

                            // raise main window and show error message
                            Application.Current.MainWindow.Activate();
                            NativeMethods.MessageBox(
                                new WindowInteropHelper(Application.Current.MainWindow).Handle,
                                message,
                                string.Empty,
                                0x40010 /* MB_OK | MB_ICONERROR | MB_TOPMOST */);
                        }
                    };
                dispatcher.BeginInvoke(invokeDelayedEvent, _delayedEvent);
                // Clearing is safe because the pending args were passed to BeginInvoke as its
                // argument; it also stops a repeat replay on a later transition.
                _delayedEvent = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Once the field is null, repeated calls do nothing. The disposing flag is not
            // consulted, so Dispose and the finalizer release the control the same way.
            if (_ctrl == null)
                return;

            try
            {
                _ctrl.Dispose();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("Disposing ZentevikControlDevice failed. Reason=" + e.Message);
            }
            finally
            {
                // Cleared even when disposal throws, so IsPresent turns false and no second
                // attempt is made.
                _ctrl = null;
            }
        }

        /// <summary>
        /// Translates a device button press into ReportingControlEventArgs and raises it
        /// synchronously. Handler exceptions are caught here so they do not propagate back into the
        /// control's own event call.
        /// </summary>
        private void CtrlSpMikeButtonEvent(object sender, SpMikeButtonEventArgs e)
        {
            Logger.Log.InfoFormat("CtrlSpMikeButtonEvent started [e.EventId={0}]",
                e.EventId
                );

            ReportingControlEventArgs args;
            switch (e.EventId)
            {
                // Record and Play carry ReportingControlItemStates.Retracted as their value, while
                // FastForward, FastRewind and Stop below carry none.
                case SpMikeEventId.Record:
                    args = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.Record,
                        Value = ReportingControlItemStates.Retracted
                    };
                    break;
                case SpMikeEventId.Play:
                    args = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.Play,
                        Value = ReportingControlItemStates.Retracted
                    };
                    break;
                case SpMikeEventId.FastForward:
                    args = new ReportingControlEventArgs { Source = ReportingControlItemTypes.FastForward };
                    break;
                case SpMikeEventId.FastRewind:
                    args = new ReportingControlEventArgs { Source = ReportingControlItemTypes.FastRewind };
                    break;
                case SpMikeEventId.Stop:
                    args = new ReportingControlEventArgs { Source = ReportingControlItemTypes.Stop };
                    break;
                case SpMikeEventId.InsOvr:
                    // Reports the span from the last known position to the length; for example,
                    // position 1200 and length 5000 give Range { Start = 1200, End = 5000 }.
                    args = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.InsOvr,
                        Value = new Range { Start = AudioPosition, End = AudioLength }
                    };
                    break;
                default:
                    return; // ignoring other device's events
            }

            try
            {
                ReportingControlEvent(this, args);
            }
            catch (PELVOVANInvalidStateException ex)
            {
                // Only a rejection in DocumentStart is kept for replay; in any other state the
                // press is lost.
                if (ex.CurrentState == ReportingStates.DocumentStart)
                    _delayedEvent = args;
                else
                {
                    // there is nothing to be done here - it's too late -- swallowing the exception
                    System.Diagnostics.Trace.WriteLine("Button event has been ignored because of invalid state.");
                }
            }
            catch (PELVOVANRemoteConnectionException ex)
            {
                var message = string.Format(
                    "Cannot connect to FER server; [Message={0}]",
                    ex.Message);
                System.Diagnostics.Trace.WriteLine(message);

                // raise main window and show error message
                Application.Current.MainWindow.Activate();
                // The Win32 message box is modal over the activated main window, so this handler
                // blocks until the box is dismissed.
                NativeMethods.MessageBox(
                    new WindowInteropHelper(Application.Current.MainWindow).Handle,
                    message,
                    string.Empty,
                    0x40010 /* MB_OK | MB_ICONERROR | MB_TOPMOST */);
            }
            catch (Exception ex)
            {
                // Any other exception is traced and shown the same way instead of escaping into
                // the device control.
                var message = string.Format(
                    "An unexpected error occurred; [Message={0}]",
                    ex.Message);
                System.Diagnostics.Trace.WriteLine(message);

                // raise main window and show error message
                Application.Current.MainWindow.Activate();
                NativeMethods.MessageBox(
                    new WindowInteropHelper(Application.Current.MainWindow).Handle,
                    message,
                    string.Empty,
                    0x40010 /* MB_OK | MB_ICONERROR | MB_TOPMOST */);
            }
        }
    }
}
