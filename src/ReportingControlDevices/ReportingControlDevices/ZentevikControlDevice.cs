/*
 * Connects a SpeechMike device to the PELVOVAN reporting interface. Button presses come in through
 * the SpeechMikeCtrl event, are mapped to ReportingControlEventArgs, logged, and raised on
 * ReportingControlEvent. If a handler rejects a button because the session is stopping, the event
 * is kept and ReportingStateChanged replays it once the state reaches SessionIdle.
 * ReportingStateChanged also drives the device's record and playback indicators.
 * SetControlItemValue only records the audio position and length that the insert/overwrite button
 * uses to build a range. Handler errors are logged through the LoggingFactory logger and shown in
 * a native message box owned by the main window.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Common.Infrastructure;
using PELVOVAN;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
using ReportingControlEventArgs = PELVOVAN.Reporting.ReportingControlEventArgs;

namespace ReportingControlDevices
{
    /// <summary>
    /// Contains logic to interact with Zentevik speechmike device.
    /// </summary>
    public sealed class ZentevikControlDevice : IReportingControl, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set to null once disposed or after a failed constructor, and Dispose(bool) and IsPresent
        /// check for that.
        /// </summary>
        private SpeechMikeCtrl _ctrl;
        /// <summary>
        /// Holds a button event that was rejected in SessionStopping state, so it can be replayed
        /// once the state returns to SessionIdle.
        /// </summary>
        private ReportingControlEventArgs _delayedEvent;

        #endregion
        #region Events

        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        #endregion

        #region Constructors

        public ZentevikControlDevice()
        {
            try
            {
                _ctrl = new SpeechMikeCtrl();
                _ctrl.SpMikeButtonEvent += CtrlSpMikeButtonEvent;
                // The constructor explicitly turns toggle mode off; it can be changed later
                // through the PlayAndRecordToggleModeOn property.
                _ctrl.PlayAndRecordToggleModeOn = false;
            }
            catch (Exception e) // e.g. RavemError.NoDeviceFound
            {
                // free native resources
                if (_ctrl != null)
                {
                    // The half-built wrapper is disposed here because the finalizer will not run
                    // for this object.
                    _ctrl.Dispose();
                    _ctrl = null;
                }
                // Suppressing finalization stops the finalizer from running Dispose(false) on an
                // object whose constructor failed.
                GC.SuppressFinalize(this);

                // Callers receive a plain Exception that carries only the original message, not
                // the original exception type.
                throw new Exception(e.Message);
            }
        }

        ~ZentevikControlDevice()
        {
            try
            {
                // Any exception from cleanup is swallowed, because the finalizer has nowhere to
                // report it.
                Dispose(false);
            }
            catch
            {
                // nothing to be done here
            }
        }

        #endregion

        #region Properties

        public bool IsPresent
        {
            // Returns false once the wrapper has been released, and otherwise asks the device
            // wrapper whether at least one device is connected.
            get { return _ctrl != null && _ctrl.NumberOfDevices > 0; }
        }

        /// <summary>
        /// Passes reads and writes straight to the device wrapper, so it needs _ctrl to be
        /// non-null, which is no longer true after Dispose.
        /// </summary>
        public bool PlayAndRecordToggleModeOn
        {
            get { return _ctrl.PlayAndRecordToggleModeOn; }
            set { _ctrl.PlayAndRecordToggleModeOn = value; }
        }

        /// <summary>
        /// Stored only so that the insert/overwrite button can use it as the start of the range it
        /// sends.
        /// </summary>
        public long AudioPosition { get; set; }

        public long AudioLength { get; set; }

        /// <summary>
        /// Write-only and discarded, because the device has no level display here.
        /// </summary>
        public int AudioLevel
        {
            set { }
        }

        public int AudioQuality
        {
            set { }
        }

        #endregion

        #region Public methods

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after an explicit Dispose stops the finalizer from
            // repeating the cleanup.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only audio position indicator items are used, and items for every other control type are
        /// ignored.
        /// </summary>
        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, dynamic> item)
        {
            if (controlType == ReportingControlItemTypes.AudioPositionIndicator)
            {
                switch (item.Key)
                {
                    case "position":
                        // item.Value is dynamic, so the cast to long is resolved at run time from
                        // whatever the sender put there.
                        AudioPosition = (long)item.Value;
                        break;
                    case "length":
                        AudioLength = (long)item.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Check Zentevik Speech Control Device name
        /// </summary>
        public bool AreZentevikDevicesCompliant(ref string details)
        {
            // Delegates to the device wrapper, which fills details through the ref argument.
            return _ctrl.AreZentevikDevicesCompliant(ref details);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// itemsToDisable is not used, because the device has no controls that can be enabled or
        /// disabled.
        /// </summary>
        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState,
                                          List<ReportingControlItemTypes> itemsToDisable)
        {
            // The device indicators follow the reporting state: recording lights only in
            // SessionRecording, and playback only in SessionPlaying.
            _ctrl.RecordingIndicator = newState == ReportingStates.SessionRecording;
            _ctrl.PlaybackIndicator = newState == ReportingStates.SessionPlaying;

            // The delayed event is replayed only on the SessionStopping to SessionIdle transition.
            // It is posted instead of raised inline, so it runs after this state change handler
            // has returned.
            if ((_delayedEvent != null) && (oldState == ReportingStates.SessionStopping) &&
                (newState == ReportingStates.SessionIdle))
            {
                // Post the event from the device to the main thread's message loop
                Dispatcher.CurrentDispatcher.BeginInvoke(
                new Action<ReportingControlEventArgs>(
                    delayedEvent =>
                        {
                            // Dispatcher.CurrentDispatcher belongs to the thread calling
                            // ReportingStateChanged, so the replay is queued on that thread's
                            // dispatcher and runs after this method returns.
                            try
                            {
                                // An invalid-state error during replay is ignored and not stored
                                // again, so a delayed event is tried at most once.
                                ReportingControlEvent(this, delayedEvent);
                            }
                            catch (PELVOVANInvalidStateException)
                            {
                            }
                            catch (PELVOVANRemoteConnectionException ex)
                            {
                                // Each replay error is logged, and then the main window is
                                // activated so the native error box appears in front of it.
                                string message = string.Format(
                                    "Cannot connect to FER server; [Message={0}]", ex.Message);
                                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                                logging.WriteLine(message);

                                Application.Current.MainWindow.Activate();
                                NativeMethods.MessageBox(new WindowInteropHelper(
                                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
                            }
                            catch (PELVOVANNotAllowedException ex)
                            {
                                string message = string.Format(
                                    "PELVOVANNotAllowedException occurred; [Message={0}]", ex.Message);
                                // As in the button handler, only the WrongState reason is added to
                                // the message text.
                                if (ex.Reason == NotAllowedReasons.WrongState)
                                {
                                    message += string.Format(" ({0})", ex.Reason);
                                }
                                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                                logging.WriteLine(message);

                                Application.Current.MainWindow.Activate();
                                NativeMethods.MessageBox(new WindowInteropHelper(
                                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
                            }
                            catch (PELVOVANInvalidDictationPositionException ex)
                            {
                                string message = string.Format(
                                    "Invalid cursor position for dictation; [Message={0}]", ex.Message);
                                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                                logging.WriteLine(message);

                                Application.Current.MainWindow.Activate();
                                NativeMethods.MessageBox(new WindowInteropHelper(
                                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
                            }
                            catch (PELVOVANException ex)
                            {
                                string message = string.Format(
                                    "An unexpected error occurred; [Message={0}]", ex.Message);
                                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                                logging.WriteLine(message);

                                Application.Current.MainWindow.Activate();
                                NativeMethods.MessageBox(new WindowInteropHelper(
                                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
                            }
                        }), _delayedEvent);
                // The pending event was already passed to BeginInvoke as an argument, so clearing
                // the field here does not affect the queued replay.
                _delayedEvent = null;
            }
        }
        
        #endregion

        #region Private methods
        /// <summary>
        /// Cleanup releases all the resources that were acquired to support ReportingDevice.
        /// </summary>
        /// <param name="disposing">True if called from Dispose method, otherwise False if invoked from destructor method.</param>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        private void Dispose(bool disposing)
        {
            // The null check makes repeated calls, whether from Dispose or the finalizer, do
            // nothing after the first.
            if (_ctrl == null)
            {
              return;  
            }

            // The disposing flag is not checked, so both Dispose and the finalizer release the
            // device wrapper the same way.
            try
            {
                _ctrl.Dispose();
            }
            catch (Exception e)
            {
                // A failed release is logged and not rethrown, so Dispose never throws because of
                // the device wrapper.
                const string strErr = "Disposing ZentevikControlDevice failed. Reason=";
               
                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                logging.WriteLine(strErr + e.Message);
            }
            finally
            {
                // Set to null in finally so the wrapper is treated as released even if its Dispose
                // threw.
                _ctrl = null;
            }

        }

        /// <summary>
        /// Maps SpeechMike button codes to reporting control events. F3 maps to the previous field and F1 to
        /// the next field. Unlisted codes are logged and dropped.
        /// </summary>
        private void CtrlSpMikeButtonEvent(object sender, SpMikeButtonEventArgs e)
        {
            // The default case returns before the try block, so every path that reaches the try
            // block has assigned this variable.
            ReportingControlEventArgs reportingControlEventArgs;
            switch (e.EventId)
            {
                case SpMikeEventId.Record:
                    // Only the Record and Play buttons carry ToggleButtonPressed as Value; the
                    // other buttons send only a Source.
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.RecordButton,
                        Value = ReportingControlItemStates.ToggleButtonPressed
                    };
                    break;
                case SpMikeEventId.Play:
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.PlayButton,
                        Value = ReportingControlItemStates.ToggleButtonPressed
                    };
                    break;
                case SpMikeEventId.FastForward:
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.FastForwardButton
                    };
                    break;
                case SpMikeEventId.FastRewind:
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.RewindButton
                    };
                    break;
                // The F3 device button maps to the previous-field action, and F1 maps to the
                // next-field action.
                case SpMikeEventId.F3:
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.PrevFieldButton
                    };
                    break;
                case SpMikeEventId.F1:
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.NextFieldButton
                    };
                    break;
                case SpMikeEventId.Stop:
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.StopButton
                    };
                    break;
                case SpMikeEventId.InsOvr:
                {
                    // The range runs from the last reported position to the reported length. For
                    // example, position 3000 and length 10000 give Start 3000 and End 10000.
                    var range = new Range
                    {
                        Start = AudioPosition,
                        End = AudioLength
                    };
                    reportingControlEventArgs = new ReportingControlEventArgs
                    {
                        Source = ReportingControlItemTypes.CutFromToButton,
                        Value = range
                    };
                    break;
                }
                // Unrecognized button codes are logged with their id and dropped, so no event is
                // raised for them.
                default:
                    CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                    logging.WriteLine(string.Format(
                        "CtrlOnSpMikeButtonEvent: case SpMikeEventId: unknown event received; [e.EventId={0}]",
                        e.EventId));
                    return;
            }

            try
            {
                // Each mapped button is logged by its Source before it is raised, whatever the
                // handler does with it next.
                string text = string.Format("Event raised by SpeechMike device; [args={0}]",reportingControlEventArgs.Source.ToString());
                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                logging.WriteLine(text);

                ReportingControlEvent(this, reportingControlEventArgs);
            }
            catch (PELVOVANInvalidStateException ex)
            {
                // if we are in SessionStopping state, save event and try it after PELVOVAN switches back to SessionIdle state
                if (ex.State == ReportingStates.SessionStopping)
                {
                    // Only the latest rejected button is kept, so a second press during
                    // SessionStopping replaces the first, and ReportingStateChanged replays it on
                    // the move to SessionIdle.
                    _delayedEvent = reportingControlEventArgs;
                }
                else
                {
                    // Invalid-state rejections in any other state are logged and the button press
                    // is dropped.
                    CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                    logging.WriteLine("Button event has been ignored because of invalid state.");
                }
            }
            catch (PELVOVANRemoteConnectionException ex)
            {
                // Connection errors are logged, and then a modal error box is shown over the
                // activated main window.
                string message = string.Format("Cannot connect to FER server; [Message={0}]", ex.Message);
                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                logging.WriteLine(message);

                Application.Current.MainWindow.Activate();
                NativeMethods.MessageBox(new WindowInteropHelper(
                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
            }
            catch (PELVOVANNotAllowedException ex)
            {
                // A not-allowed error from the next or previous field button is silently ignored,
                // with no log line or message box.
                if ((reportingControlEventArgs.Source == ReportingControlItemTypes.NextFieldButton) || 
                    (reportingControlEventArgs.Source == ReportingControlItemTypes.PrevFieldButton))
                {
                    // ignore as a workaround
                    // - capture mode support on client/report level (e.g. Q00003365)
                    // - special formats support (e.g. Q00003567)
                }
                else
                {
                    // Only the WrongState reason is appended to the message text.
                    string message = string.Format("PELVOVANNotAllowedException occurred; [Message={0}]", ex.Message);
                    if (ex.Reason == NotAllowedReasons.WrongState)
                    {
                        message += string.Format(" ({0})", ex.Reason);
                    }
                    CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                    logging.WriteLine(message);

                    Application.Current.MainWindow.Activate();
                    NativeMethods.MessageBox(new WindowInteropHelper(
                        Application.Current.MainWindow).Handle, message, 
                        "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
                }
            }
            catch (PELVOVANInvalidDictationPositionException ex)
            {
                // Rejected dictation positions are reported the same way: a log line followed by
                // an error box over the main window.
                string message = string.Format("Invalid cursor position for dictation; [Message={0}]", ex.Message);
                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                logging.WriteLine(message);

                Application.Current.MainWindow.Activate();
                NativeMethods.MessageBox(new WindowInteropHelper(
                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
            }
            catch (PELVOVANException ex)
            {
                // This catch handles any remaining PELVOVANException; exceptions of other types
                // are not caught here.
                string message = string.Format("An unexpected error occurred; [Message={0}]", ex.Message);
                CommonLogging logging = LoggingFactory.GetLogger(Guid.Empty);
                logging.WriteLine(message);

                Application.Current.MainWindow.Activate();
                NativeMethods.MessageBox(new WindowInteropHelper(
                    Application.Current.MainWindow).Handle, message, "PELVOVAN control device integration", NativeMethods.MB_ICONERROR);
            }
        }

        #endregion
    }
}
