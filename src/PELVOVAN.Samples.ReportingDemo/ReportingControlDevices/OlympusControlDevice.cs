/*
 * Connects the device control held in _ctrl to the IReportingControl contract used by the
 * reporting engine. Button events from the control become ReportingControlEventArgs and are queued
 * on the WPF dispatcher, where RaiseReportingControlEvent passes them to ReportingControlEvent
 * subscribers. When a subscriber rejects a press with an invalid-state exception while the session
 * is stopping, the press is parked in _delayedEvent. ReportingStateChanged replays it once the
 * engine reaches SessionIdle, and the same method also drives the record and playback lights.
 * ButtonConstant separately maps interop button, function and event enums to display names and
 * back.
 */
using interop.OlyAudCom;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ReportingControlDevices
{
    public class OlympusControlDevice : IReportingControl, IDisposable
    {
        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;
        private OlympusCtrl _ctrl;
        /// <summary>
        /// Holds at most one parked press. RaiseReportingControlEvent writes it, and
        /// ReportingStateChanged consumes and clears it.
        /// </summary>
        private ReportingControlEventArgs _delayedEvent;
        /// <summary>
        /// These are set only through SetControlItemValue, and nothing in this class reads them.
        /// </summary>
        public long AudioPosition { get; set; }
        public long AudioLength { get; set; }

        public OlympusControlDevice()
        {
            try
            {
                // If creating the control or subscribing to it fails, the catch disposes any
                // half-built control and throws a new Exception that carries the original message.
                _ctrl = new OlympusCtrl();
                _ctrl.OlympusButtonEvent += CtrlOlympusButtonEvent;
                _ctrl.PlayAndRecordToggleModeOn = false;
            }
            catch(Exception e)
            {
                if(_ctrl != null)
                {
                    _ctrl.Dispose();
                    _ctrl = null;
                }
                // Tells the runtime not to finalize this instance, whose construction did not
                // complete.
                GC.SuppressFinalize(this);
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Sets each light from the new state alone: recording lights only in SessionRecording,
        /// playback only in SessionPlaying, and any other state turns both off.
        /// </summary>
        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState, List<ReportingControlItemTypes> itemsToDisable)
        {
            _ctrl.RecordingIndicator = newState == ReportingStates.SessionRecording;
            _ctrl.PlaybackIndicator = newState == ReportingStates.SessionPlaying;
            // A button press that arrived while the session was stopping is replayed once the
            // engine moves from SessionStopping to SessionIdle. Any other transition keeps it
            // waiting.
            if(_delayedEvent != null)
            {
                if(oldState == ReportingStates.SessionStopping && newState == ReportingStates.SessionIdle)
                {
                    Dispatcher dispatcher = Application.Current.Dispatcher;
                    // The pending args are passed as the BeginInvoke argument instead of being
                    // read from the field inside the lambda, because the field is cleared below
                    // before the queued delegate runs.
                    dispatcher.BeginInvoke((Action<ReportingControlEventArgs>)(delayedEvent =>
                    {
                        try
                        {
                            // A replayed press that is rejected again for an invalid state is
                            // dropped silently here and not parked again, so each parked press is
                            // retried at most once.
                            ReportingControlEvent(this, delayedEvent);
                        }
                        catch(PELVOVAN.Exceptions.PELVOVANInvalidStateException) { }
                        catch(PELVOVAN.Exceptions.PELVOVANRemoteConnectionException ex)
                        {
                            var message = "Cannot connect to FER server: " + ex.Message;
                            Trace.WriteLine(message);
                            MessageBox.Show(message);
                        }
                        catch(Exception ex)
                        {
                            var message = "Error occurred: " + ex.Message;
                            Trace.WriteLine(message);
                            System.Windows.Forms.MessageBox.Show(message);
                        }
                    }), _delayedEvent);
                    // The field is cleared here and not inside the queued delegate, so a second
                    // Stopping-to-Idle change before the dispatcher runs cannot queue the same
                    // press twice.
                    _delayedEvent = null;
                }
            }
        }

        /// <summary>
        /// Only "position" and "length" on the audio position indicator are kept; other keys and control types
        /// are ignored. The value must be a boxed long, or the cast throws.
        /// </summary>
        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, object> item)
        {
            if(controlType == ReportingControlItemTypes.AudioPositionIndicator)
            {
                if(item.Key == "position")
                {
                    // The unboxing cast needs an exact boxed long. For example, a boxed int 1500
                    // throws InvalidCastException even though 1500 fits in a long.
                    this.AudioPosition = (long)item.Value;
                }
                else if(item.Key == "length")
                {
                    this.AudioLength = (long)item.Value;
                }
            }
        }

        public void Dispose()
        {
            // A second call does nothing because _ctrl is already null. A failing control Dispose
            // is only traced, and the finally block still drops the reference.
            if(_ctrl != null)
            {
                try
                {
                    _ctrl.Dispose();
                }
                catch(Exception ex)
                {
                    Trace.WriteLine("Disposing OlympusControlDevice failed. Reason=" + ex.Message);
                }
                finally
                {
                    _ctrl = null;
                }
            }
        }

        private void CtrlOlympusButtonEvent(object sender, OlympusButtonEventArgs e)
        {
            ReportingControlEventArgs args = null;
            // Only Play, Record, Stop, FastRewind and FastForward produce args. Any other EventId
            // returns before anything is queued.
            switch(e.EventId)
            {
            case OlympusEventId.Play:
                // Play and Record are sent as ToggleButtonPressed. Stop, rewind and fast-forward leave
                // Value unset.
                args = new ReportingControlEventArgs()
                {
                    Source = ReportingControlItemTypes.PlayButton,
                    Value = ReportingControlItemStates.ToggleButtonPressed
                };
                break;
            case OlympusEventId.Record:
                args = new ReportingControlEventArgs()
                {
                    Source = ReportingControlItemTypes.RecordButton,
                    Value = ReportingControlItemStates.ToggleButtonPressed
                };
                break;
            case OlympusEventId.Stop:
                args = new ReportingControlEventArgs()
                {
                    Source = ReportingControlItemTypes.StopButton
                };
                break;
            case OlympusEventId.FastRewind:
                args = new ReportingControlEventArgs()
                {
                    Source = ReportingControlItemTypes.RewindButton
                };
                break;
            case OlympusEventId.FastForward:
                args = new ReportingControlEventArgs()
                {
                    Source = ReportingControlItemTypes.FastForwardButton
                };
                break;
            default:
                return;
            }
            // BeginInvoke queues the work, so this handler returns before subscribers run, and
            // they then run on the application's dispatcher thread. Application.Current must be
            // non-null at this point.
            Dispatcher dispatcher = Application.Current.Dispatcher;
            dispatcher.BeginInvoke(new Action(() =>
            {
                RaiseReportingControlEvent(args);
            }));
        }

        private void RaiseReportingControlEvent(ReportingControlEventArgs args)
        {
            string eventInfo = string.Format(
                "Event received by Olympus device; [args={0}]",
                args.Source.ToString());
            Trace.WriteLine(eventInfo);
            try
            {
                // Subscribers signal rejection by throwing. The catches below decide whether the
                // press is parked, logged or shown to the user.
                ReportingControlEvent(this, args);
            }
            catch(PELVOVAN.Exceptions.PELVOVANInvalidStateException ex)
            {
                // A press rejected while the session is stopping is stored rather than lost;
                // ReportingStateChanged replays it later. A newer rejected press replaces an older
                // one.
                if(ex.State == ReportingStates.SessionStopping)
                {
                    _delayedEvent = args;
                }
                else
                {
                    Trace.WriteLine(
                        "Button event has been ignored because of invalid state.");
                }
            }
            catch(PELVOVAN.Exceptions.PELVOVANRemoteConnectionException ex)
            {
                string message = string.Format(
                    "Cannot connect to FER server; [Message={0}]",
                    ex.Message);
                Trace.WriteLine(message);
                // Activating the main window first and passing its handle as the owner ties the
                // native message box to the application window.
                Application.Current.MainWindow.Activate();
                NativeMethods.MessageBox(
                    new System.Windows.Interop.WindowInteropHelper(
                        Application.Current.MainWindow).Handle,
                    message,
                    string.Empty,
                    262160);
            }
            catch(Exception ex)
            {
                // Any other failure, including one thrown by a subscriber, is reported through the
                // same native box, only with a different message text.
                string message = string.Format(
                    "An unexpected error occurred; [Message={0}]",
                    ex.Message);
                Trace.WriteLine(message);
                Application.Current.MainWindow.Activate();
                NativeMethods.MessageBox(
                    new System.Windows.Interop.WindowInteropHelper(
                        Application.Current.MainWindow).Handle,
                    message,
                    string.Empty,
                    262160);
            }
        }
    }

    /// <summary>
    /// Carries the raw event identifier that CtrlOlympusButtonEvent switches on.
    /// </summary>
    public class OlympusButtonEventArgs : EventArgs
    {
        public OlympusEventId EventId { get; set; }
    }
}

/// <summary>
/// Gives two-way lookup between interop enum values and short display names for buttons, device
/// functions, and push and release events. The constructor fills all three dictionaries.
/// </summary>
public class ButtonConstant
{
    public ButtonConstant()
    {
        // Each display name is unique within its own dictionary, so the reverse lookups below can
        // match at most one entry for a given name.
        buttonEvents[oaButtonEvent.OA_EVENT_BUTTON_PUSH] = "ON";
        buttonEvents[oaButtonEvent.OA_EVENT_BUTTON_RELEASE] = "OFF";
        buttonIDs[oaButtonID.OA_BUTTONID_STOP] = "STOP";
        buttonIDs[oaButtonID.OA_BUTTONID_PLAY] = "PLAY";
        buttonIDs[oaButtonID.OA_BUTTONID_REW] = "REW";
        buttonIDs[oaButtonID.OA_BUTTONID_FF] = "FF";
        buttonIDs[oaButtonID.OA_BUTTONID_REC] = "REC";
        buttonIDs[oaButtonID.OA_BUTTONID_ERASE] = "ERASE";
        buttonIDs[oaButtonID.OA_BUTTONID_INDEX] = "INDEX";
        buttonIDs[oaButtonID.OA_BUTTONID_MENU] = "MENU";
        buttonIDs[oaButtonID.OA_BUTTONID_FOLDER] = "FOLDER";
        buttonIDs[oaButtonID.OA_BUTTONID_DISPLAY] = "DISPLAY";
        buttonIDs[oaButtonID.OA_BUTTONID_NEW] = "NEW";
        buttonIDs[oaButtonID.OA_BUTTONID_REV] = "REV";
        buttonIDs[oaButtonID.OA_BUTTONID_VOLUMEDOWN] = "VOL DOWN";
        buttonIDs[oaButtonID.OA_BUTTONID_VOLUMEUP] = "VOL UP";
        buttonIDs[oaButtonID.OA_BUTTONID_FUNC_A] = "FUNC A";
        buttonIDs[oaButtonID.OA_BUTTONID_FUNC_B] = "FUNC B";
        buttonIDs[oaButtonID.OA_BUTTONID_FS_REW] = "FS REW";
        buttonIDs[oaButtonID.OA_BUTTONID_FS_LISTEN] = "FS LISTEN";
        buttonIDs[oaButtonID.OA_BUTTONID_FS_FF] = "FS FF";
        buttonIDs[oaButtonID.OA_BUTTONID_FUNC_C] = "FUNC C";
        buttonIDs[oaButtonID.OA_BUTTONID_MOUSE_L] = "MOUSE L";
        buttonIDs[oaButtonID.OA_BUTTONID_MOUSE_R] = "MOUSE R";
        buttonIDs[oaButtonID.OA_BUTTONID_FUNC_D] = "FUNC D";
        buttonIDs[oaButtonID.OA_BUTTONID_FUNC_E] = "FUNC E";
        buttonIDs[oaButtonID.OA_BUTTONID_INSERT] = "INSERT";
        buttonIDs[oaButtonID.OA_BUTTONID_FS_TOP] = "FS TOP";
        functionIDs[oaFunctionID.OA_FUNCTIONID_DISABLE] = "Disable";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FOLDER] = "Folder";
        functionIDs[oaFunctionID.OA_FUNCTIONID_INDEX] = "Index";
        functionIDs[oaFunctionID.OA_FUNCTIONID_DISPLAY] = "Display";
        functionIDs[oaFunctionID.OA_FUNCTIONID_PRIORITY] = "Priority";
        functionIDs[oaFunctionID.OA_FUNCTIONID_RECORDINGMODE] = "Rec Mode";
        functionIDs[oaFunctionID.OA_FUNCTIONID_MICSENSE] = "Mic Sense";
        functionIDs[oaFunctionID.OA_FUNCTIONID_VCVA] = "VCVA";
        functionIDs[oaFunctionID.OA_FUNCTIONID_INSERT] = "InsertRec";
        functionIDs[oaFunctionID.OA_FUNCTIONID_REV] = "Rev";
        functionIDs[oaFunctionID.OA_FUNCTIONID_PLAY] = "Play";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FF] = "FF";
        functionIDs[oaFunctionID.OA_FUNCTIONID_REC] = "Rec";
        functionIDs[oaFunctionID.OA_FUNCTIONID_STOP] = "Stop";
        functionIDs[oaFunctionID.OA_FUNCTIONID_NEW] = "New";
        functionIDs[oaFunctionID.OA_FUNCTIONID_REW] = "Rew";
        functionIDs[oaFunctionID.OA_FUNCTIONID_VOLUMEDOWN] = "Volume Down";
        functionIDs[oaFunctionID.OA_FUNCTIONID_VOLUMEUP] = "Volume Up";
        functionIDs[oaFunctionID.OA_FUNCTIONID_MUTE] = "Mute";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FS_REW] = "FS Rew";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FS_LISTEN] = "FS Listen";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FS_FF] = "FS FF";
        functionIDs[oaFunctionID.OA_FUNCTIONID_MOUSE_L] = "Mouse L";
        functionIDs[oaFunctionID.OA_FUNCTIONID_MOUSE_R] = "Mouse R";
        functionIDs[oaFunctionID.OA_FUNCTIONID_MOUSE_WHEEL] = "Mouse Wheel";
        functionIDs[oaFunctionID.OA_FUNCTIONID_BARCODE] = "Barcode";
        functionIDs[oaFunctionID.OA_FUNCTIONID_APPLICATION] = "Application";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FUNC_A] = "Func A";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FUNC_B] = "Func B";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FUNC_C] = "Func C";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FUNC_D] = "Func D";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FUNC_E] = "Func E";
        functionIDs[oaFunctionID.OA_FUNCTIONID_FS_TOP] = "FS Top";

    }

    private Dictionary<oaButtonID, string> buttonIDs = new Dictionary<oaButtonID, string>();
    private Dictionary<oaFunctionID, string> functionIDs = new Dictionary<oaFunctionID, string>();
    private Dictionary<interop.OlyAudCom.oaButtonEvent, string> buttonEvents = new Dictionary<interop.OlyAudCom.oaButtonEvent, string>();

    /// <summary>
    /// Lookups by key use the indexer, so a value that the constructor did not map throws
    /// KeyNotFoundException.
    /// </summary>
    public string GetButtonName(oaButtonID id)
    {
        return buttonIDs[id];
    }

    /// <summary>
    /// Scans the pairs for the first name that matches exactly, with case counting. For example,
    /// "VOL UP" gives OA_BUTTONID_VOLUMEUP. With no match, FirstOrDefault yields a default pair, so
    /// "vol up" returns default(oaButtonID).
    /// </summary>
    public oaButtonID GetButtonID(string id)
    {
        var buttonID = buttonIDs.FirstOrDefault(x => x.Value == id).Key;
        return buttonID;
    }

    public string GetFunctionName(oaFunctionID id)
    {
        return functionIDs[id];
    }

    /// <summary>
    /// Uses the same scan for functions: "Rec Mode" gives OA_FUNCTIONID_RECORDINGMODE, and an
    /// unknown name gives default(oaFunctionID).
    /// </summary>
    public oaFunctionID GetFunctionID(string id)
    {
        return functionIDs.FirstOrDefault(x => x.Value == id).Key;
    }

    /// <summary>
    /// Only push and release are mapped, so any other oaButtonEvent throws KeyNotFoundException.
    /// </summary>
    public string GetEventName(interop.OlyAudCom.oaButtonEvent ev)
    {
        return buttonEvents[ev];
    }
}
