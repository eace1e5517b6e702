/*
 * Emulates a reporting control device with WPF controls. Callers register controls by item type,
 * and the reporting side drives them back through state changes and value updates.
 * ReportingStateChanged and SetControlItemValue run their work on the parent element's dispatcher
 * before touching controls or the group list. The audio position and length setters raise their
 * own events. RaiseReportingControlEvent passes user actions to subscribers and shows most
 * PELVOVAN errors in a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ReportingControlDevices.Helpers;
using PELVOVAN.Exceptions;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;

namespace ReportingControlDevices
{
    /// <summary>
    /// Simple cross platform reporting control emulator using WPF controls
    /// </summary>
    public class SimpleReportingControl : IReportingControl
    {
        #region Members

        /// <summary>
        /// This element's Dispatcher is the one that ReportingStateChanged and SetControlItemValue
        /// use to reach the UI thread.
        /// </summary>
        private readonly UIElement _parentControl;
        /// <summary>
        /// Holds a list for every ReportingControlItemTypes value, filled in by the constructor, so
        /// indexing by any enum value finds a list.
        /// </summary>
        private readonly Dictionary<ReportingControlItemTypes, List<Control>> _configuredControls;
        private readonly List<String> _reportingGroups;
        private long _audioPosition;
        /// <summary>
        /// Changed only through the AudioLength setter, which also raises AudioLengthChangedEvent.
        /// </summary>
        private long _audioLength;
        /// <summary>
        /// Stays empty until a "selected" item arrives for the group picker.
        /// </summary>
        private String _selectedReportingGroup;

        #endregion

       #region Events

        /// <summary>
        /// Raised on every AudioPosition assignment, with the new value in AudioEventArgs.Value.
        /// </summary>
        public event EventHandler<AudioEventArgs> AudioPositionChangedEvent;
        public event EventHandler<AudioEventArgs> AudioLengthChangedEvent;
        public event EventHandler<ReportingControlEventArgs> ReportingControlEvent;

        #endregion

        public SimpleReportingControl(UIElement parentControl)
        {
            _parentControl = parentControl;
            // configure a list of fielded controls for each ReportingControlItemTypes
            var ctrlItemTypeCount = Enum.GetValues(typeof (ReportingControlItemTypes)).Length;
            _configuredControls =
                new Dictionary<ReportingControlItemTypes, List<Control>>(ctrlItemTypeCount);
            // Each enum value gets its own empty list, so AddReportingControl and
            // ReportingStateChanged never hit a missing key.
            foreach (ReportingControlItemTypes ctrlItemType in Enum.GetValues(typeof (ReportingControlItemTypes)))
            {
                _configuredControls[ctrlItemType] = new List<Control>();
            }
            _reportingGroups = new List<String>();
            _selectedReportingGroup = String.Empty;
        }

        #region Attributes

        /// <summary>
        /// Returns the internal list itself, so callers see later "add" and "clear" updates, and
        /// any change a caller makes alters this control's state.
        /// </summary>
        public List<String> ReportingGroups
        {
            get { return _reportingGroups; }
        }

        public string SelectedReportingGroup
        {
            get { return _selectedReportingGroup; }
        }

        /// <summary>
        /// Write-only, and the setter discards the value, so audio level updates have no effect
        /// here.
        /// </summary>
        public int AudioLevel
        {
            set
            {
            }
        }

        public long AudioPosition
        {
            get { return _audioPosition; }
            // The event fires on every assignment, even when the value is unchanged.
            set 
            {
                _audioPosition = value;
                if (AudioPositionChangedEvent != null)
                {
                    AudioPositionChangedEvent(this, new AudioEventArgs(value));
                }
            }
        }

        public long AudioLength
        {
            get { return _audioLength; }
            set 
            {
                _audioLength = value;
                if (AudioLengthChangedEvent != null)
                {
                    AudioLengthChangedEvent(this, new AudioEventArgs(value));
                }
            }
        }

        #endregion

        /// <summary>
        /// Duplicates are not checked, so a control added twice is enabled or disabled twice.
        /// </summary>
        public void AddReportingControl(ReportingControlItemTypes controlType, Control control)
        {
            _configuredControls[controlType].Add(control);
        }

        /// <summary>
        /// Nothing happens when no handler is subscribed. Other PELVOVAN errors are shown in a message
        /// box, and exceptions that are not PELVOVAN errors propagate to the caller.
        /// </summary>
        public void RaiseReportingControlEvent(ReportingControlEventArgs reportingControlEventArgs)
        {
            if (ReportingControlEvent != null)
            {
                try
                {
                    ReportingControlEvent(this, reportingControlEventArgs);
                }
                catch (PELVOVANNotAllowedException ex)
                {
                    // A not-allowed error from the next or previous field button is swallowed
                    // without any message.
                    if ((reportingControlEventArgs.Source == ReportingControlItemTypes.NextFieldButton) ||
                        (reportingControlEventArgs.Source == ReportingControlItemTypes.PrevFieldButton))
                    {
                        // ignore as a workaround
                        // - capture mode support on client/report level (e.g. Q00003365)
                        // - special formats support (e.g. Q00003567)
                    }
                    else
                    {
                        string message = string.Format("PELVOVANNotAllowedException occurred; [Message={0}]", ex.Message);
                        // Only the WrongState reason is appended to the message; other reasons
                        // show just the exception message.
                        if (ex.Reason == NotAllowedReasons.WrongState)
                        {
                            message += string.Format(" ({0})", ex.Reason);
                        }
                        MessageBox.Show(message);
                    }
                }
                catch (PELVOVANException ex)
                {
                    string message = string.Format("Error occurred; [Message={0}]", ex.Message);
                    MessageBox.Show(message);
                }
            }         
        }

        /// <summary>
        /// Every registered control whose type is not in controlsToDisable is enabled, and the rest
        /// are disabled, so a type missing from the list is re-enabled even if it was disabled
        /// before.
        /// </summary>
        public void ReportingStateChanged(ReportingStates oldState, ReportingStates newState,
                                             List<ReportingControlItemTypes> controlsToDisable)
        {
            // Fields must be accessed from the UI thread
            _parentControl.InvokeIfRequired(() =>
                {
                    foreach (ReportingControlItemTypes reportingControlItemType in _configuredControls.Keys)
                    {
                        bool bEnabled = !controlsToDisable.Contains(reportingControlItemType);
                        foreach (Control control in _configuredControls[reportingControlItemType])
                        {
                            control.IsEnabled = bEnabled;
                        }
                    }
                });
        }

        public void SetControlItemValue(ReportingControlItemTypes controlType, KeyValuePair<string, dynamic> item)
        {
            // Fields must be accessed from the UI thread
            _parentControl.InvokeIfRequired(() =>
                {
                    if (controlType == ReportingControlItemTypes.ReportingGroupPicker)
                    {
                        // The switch runs once for each registered picker control. With no picker
                        // registered the group list is not changed, and with two registered an
                        // "add" appends the value twice.
                        foreach (Control control in _configuredControls[controlType])
                        {
                            switch (item.Key)
                            {
                                case "add":
                                    // item.Value is dynamic, so its conversion to string is
                                    // checked only at run time.
                                    _reportingGroups.Add(item.Value);
                                    break;
                                case "clear":
                                    _reportingGroups.Clear();
                                    break;
                                case "selected":
                                    _selectedReportingGroup = item.Value;
                                    break;
                            }
                        }
                    }
                    else if (controlType == ReportingControlItemTypes.AudioLevelMeter)
                    {
                        // The AudioLevel setter ignores its value, so this assignment changes
                        // nothing.
                        AudioLevel = item.Value;
                    }
                    else if (controlType == ReportingControlItemTypes.AudioPositionIndicator)
                    {
                        // Keys other than "position" and "length" are ignored; each recognized key
                        // goes through a setter that raises its event.
                        switch (item.Key)
                        {
                            case "position":
                                AudioPosition = item.Value;
                                break;
                            case "length":
                                AudioLength = item.Value;
                                break;
                        }
                    }
                });
        }
    }

    /// <summary>
    /// Carries one audio value, a position or a length, to AudioPositionChangedEvent and
    /// AudioLengthChangedEvent subscribers.
    /// </summary>
    public class AudioEventArgs : EventArgs
    {
        public AudioEventArgs(long value)
        {
            Value = value;
        }

        public long Value { get; set; }
    }
}
